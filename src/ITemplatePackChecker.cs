/*
 * Contract for reporting whether the template pack is available.
 */
#region Using Directives


#endregion

namespace Ellemex.MovieWizardLibrary
{
    public interface ITemplatePackChecker
    {
        TemplatePackAvailability Detect();
    }
}
