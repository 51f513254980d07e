// Stand-in for EllemexMovieWizard, the host's movie wizard: the types only. The host hands the
// movie wizard in.

namespace EllemexMovieWizard
{
    public interface INeMWTemplate
    {
    }

    public interface INeMovieWizard
    {
        INeMWTemplate LoadTemplate(string templateFile);
    }
}
