/*
 * Settable implementation of IMovieWizardTemplateInfo. TemplateManagerAcme creates one for each
 * label and merges that label's variants into it. The first variant sets Label, Category and Name.
 * A 4:3 variant sets Guid4By3, the durations, the files, the text fields and the 4:3 SD menu. A
 * 16:9 variant sets Guid16By9 and both 16:9 menus.
 */
using ACMELib;

namespace Ellemex.MovieWizardLibrary
{
    internal class MovieWizardTemplateInfo : IMovieWizardTemplateInfo
    {
        #region IMovieWizardTemplateInfo Members

        public string Name
        {
            get;
            set;
        }

        public string Label
        {
            get;
            set;
        }

        public string Category
        {
            get;
            set;
        }

        public bool HasPanZoom
        {
            get;
            set;
        }

        public string IntroText
        {
            get;
            set;
        }

        public string OutroText
        {
            get;
            set;
        }

        public bool HasIntroText
        {
            get;
            set;
        }

        public bool HasOutroText
        {
            get;
            set;
        }

        public ulong IntroDuration
        {
            get;
            set;
        }

        public ulong OutroDuration
        {
            get;
            set;
        }

        /// <summary>
        /// One-based count of the labels in this template's category at the moment its 4:3 variant
        /// was read; it stays 0 for a label seen only in 16:9.
        /// </summary>
        public int Position
        {
            get;
            set;
        }

        public string PreviewVideoFile
        {
            get;
            set;
        }

        public string ThumbnailFile
        {
            get;
            set;
        }

        public _ACMEGUIDplusVariant Guid4By3
        {
            get;
            set;
        }

        public _ACMEGUIDplusVariant Guid16By9
        {
            get;
            set;
        }

        public IMenuTemplateInfo MenuTemplateInfo4By3SD
        {
            get;
            set;
        }

        public IMenuTemplateInfo MenuTemplateInfo16By9SD
        {
            get;
            set;
        }

        public IMenuTemplateInfo MenuTemplateInfo16By9HD
        {
            get;
            set;
        }

        #endregion
    }
}
