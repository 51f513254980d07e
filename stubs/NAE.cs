// Stand-in for NAE, the host's authoring engine: the types only. The host hands the project and
// the parser in.

namespace NAE
{
    public class AEProject
    {
    }

    public interface IAEParser
    {
        void ApplyTemplate(string templateFile, AEProject project);
    }
}
