/*
 * Contract for a template scan that can run in the background, can be aborted, and announces its
 * end through events.
 */
#region Using Directives

using System;

#endregion

namespace Ellemex.MovieWizardLibrary
{
    public interface ITemplateScanner
    {
        bool IsAborting
        {
            get;
        }

        bool Scanned
        {
            get;
        }

        void AbortTemplateScan();

        void StartTemplateScan();

        void ScanTemplates();

        event EventHandler<EventArgs> TemplateScanFinished;

        event EventHandler<EventArgs> TemplatesScanned;
    }
}
