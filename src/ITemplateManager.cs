/*
 * Contract for looking up movie wizard templates by label or id, loading a wizard template into an
 * INeMovieWizard, and applying a menu template to a project through a parser.
 */
#region Using Directives

using System.Collections.Generic;
using EllemexMovieWizard;
using NAE;
using Ellemex.MovieWizardLibrary.Properties;
using ACMELib;

#endregion

namespace Ellemex.MovieWizardLibrary
{
    public interface ITemplateManager
    {
        IMovieWizardTemplateInfo FallbackMovieWizardTemplateInfo
        {
            get;
        }

        System.Collections.IEnumerable MovieWizardTemplateInfos
        {
            get;
        }

        IMovieWizardTemplateInfo GetMovieWizardTemplateInfo(string templateLabel);

        INeMWTemplate LoadMovieWizardTemplate(_ACMEGUIDplusVariant templateId, INeMovieWizard movieWizard);

        void ApplyMenuTemplate(_ACMEGUIDplusVariant templateId, AEProject project, IAEParser parser);
    }
}
