/*
 * Outcome of a template pack check, as returned by ITemplatePackChecker.Detect.
 */
namespace Ellemex.MovieWizardLibrary
{
    #region Using Directives


    #endregion

    public enum TemplatePackAvailability
    {
        Unknown,
        Restricted,
        Missing,
        Complete
    }
}
