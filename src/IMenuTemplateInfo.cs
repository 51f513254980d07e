/*
 * Read-only view of one menu template variant: its id, aspect ratio, quality and template file
 * path.
 */
using System;
using ACMELib;

namespace Ellemex.MovieWizardLibrary
{
    public interface IMenuTemplateInfo
    {
        ACMELib._ACMEGUIDplusVariant GuidPlus
        {
            get;
        }

        TemplateAspectRatio AspectRatio
        {
            get;
        }

        TemplateQuality Quality
        {
            get;
        }

        String TemplateFile
        {
            get;
        }
    }
}
