/*
 * Read-only description of one movie wizard template, keyed by label, with separate ids for its
 * 4:3 and 16:9 variants and the menu templates for 4:3 SD, 16:9 SD and 16:9 HD.
 */
using System;
using Ellemex.MovieWizardLibrary.Properties;
using ACMELib;

namespace Ellemex.MovieWizardLibrary
{
    public interface IMovieWizardTemplateInfo
    {
        string Name
        {
            get;
        }

        string Label
        {
            get;
        }

        string Category
        {
            get;
        }

        bool HasPanZoom
        {
            get;
        }

        bool HasIntroText
        {
            get;
        }

        bool HasOutroText
        {
            get;
        }

        string IntroText
        {
            get;
        }

        string OutroText
        {
            get;
        }

        /// <summary>
        /// As TemplateManagerAcme fills them, both durations are in ticks, converted from seconds.
        /// </summary>
        ulong IntroDuration
        {
            get;
        }

        ulong OutroDuration
        {
            get;
        }

        /// <summary>
        /// TemplateManagerAcme sets this to the template's order within its Category as counted
        /// during the scan.
        /// </summary>
        int Position
        {
            get;
        }

        String PreviewVideoFile
        {
            get;
        }

        String ThumbnailFile
        {
            get;
        }

        _ACMEGUIDplusVariant Guid4By3
        {
            get;
        }

        _ACMEGUIDplusVariant Guid16By9
        {
            get;
        }

        IMenuTemplateInfo MenuTemplateInfo4By3SD
        {
            get;
        }

        IMenuTemplateInfo MenuTemplateInfo16By9SD
        {
            get;
        }

        IMenuTemplateInfo MenuTemplateInfo16By9HD
        {
            get;
        }
    }
}
