/*
 * Quality of a template; TemplateManagerAcme assigns only SD or HD to menu templates.
 */
#region Using Directives


#endregion

namespace Ellemex.MovieWizardLibrary
{
    public enum TemplateQuality
    {
        SD,
        HD,
        Smart3D
    }
}
