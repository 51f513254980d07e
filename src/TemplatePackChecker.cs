/*
 * Availability checker that returns Complete unconditionally without querying anything; unlike
 * TemplatePackCheckerAcme, it carries no Export attribute.
 */
#region Using Directives

using System.ComponentModel.Composition;
using ACMELib;
using Olymp.Sdk.Helper;
using Ellemex.MovieWizardLibrary;

#endregion

namespace Ellemex.MovieWizardLibrary
{
    public class TemplatePackChecker : ITemplatePackChecker
    {
        #region ITemplatePackChecker Members

        public TemplatePackAvailability Detect()
        {
            return TemplatePackAvailability.Complete;
        }

        #endregion
    }
}
