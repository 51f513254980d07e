/*
 * Lists the generation and product pairs passed to SetGenerationAndVersion: TemplateManagerAcme
 * scans once for each entry, while TemplatePackCheckerAcme uses only the first.
 */
#region Using Directives


#endregion

namespace Ellemex.MovieWizardLibrary
{
    internal struct AcmeGeneration
    {
        public ushort generation;
        public ushort product;

        public AcmeGeneration(ushort gen, ushort prod)
        {
            generation = gen;
            product = prod;
        }
    }

    internal struct AcmeSettings
    {
        public static AcmeGeneration[] setting = new AcmeGeneration[]
        {
            new AcmeGeneration(0x0F, 0x404),
            new AcmeGeneration(0x0C, 0x401),
            new AcmeGeneration(0x0B, 0x400)
        };
    }
}
