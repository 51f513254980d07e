/*
 * Settable implementation of IMenuTemplateInfo. TemplateManagerAcme fills one for each menu
 * variant and derives the aspect ratio and quality from the variant key bits.
 */
using ACMELib;
using System.ComponentModel.Composition;

namespace Ellemex.MovieWizardLibrary
{
    internal class MenuTemplateInfo : IMenuTemplateInfo
    {
        public _ACMEGUIDplusVariant GuidPlus
        {
            get;
            set;
        }

        public TemplateAspectRatio AspectRatio
        {
            get;
            set;
        }

        public TemplateQuality Quality
        {
            get;
            set;
        }

        public string TemplateFile
        {
            get;
            set;
        }
    }
}
