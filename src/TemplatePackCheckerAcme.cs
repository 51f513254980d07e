/*
 * Reports template pack availability by asking the ACME status interface about two packages, using
 * the first generation in AcmeSettings, and mapping their flag bits to TemplatePackAvailability.
 * Any exception yields Unknown.
 */
using System;
using System.Runtime.InteropServices;
using ACMELib;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace Ellemex.MovieWizardLibrary
{
    [Export(typeof(ITemplatePackChecker))]
    public class TemplatePackCheckerAcme : ITemplatePackChecker
    {
        /// <summary>
        /// Bit 0x04 of a package's flags is read as missing and bit 0x02 as restricted. The first
        /// package is checked before the second, and restricted is checked before missing within
        /// each, so flags of 0x04 for the first and 0x02 for the second give Missing.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public TemplatePackAvailability Detect()
        {
            bool bIsMissing;
            bool bIsMissingMH;
            bool bIsRestricted;
            bool bIsRestrictedMH;

            IACMEmaster acmeMaster = null;
            IACMEcontentStatus acmeStatusGuest = null;

            try
            {
                acmeMaster = new ACMEmasterClass();
                acmeMaster.SetGenerationAndVersion(AcmeSettings.setting[0].generation, AcmeSettings.setting[0].product);
                acmeStatusGuest = acmeMaster.GetContentStatusInterface();

                uint puiFlags = acmeStatusGuest.GetPackageStatus(0x4002);
                bIsMissing = ((puiFlags & 0x04) == 0x04);
                bIsRestricted = ((puiFlags & 0x02) == 0x02);

                uint puiFlagsMH = acmeStatusGuest.GetPackageStatus(0x8002);
                bIsMissingMH = ((puiFlagsMH & 0x04) == 0x04);
                bIsRestrictedMH = ((puiFlagsMH & 0x02) == 0x02);
            }
            catch (Exception ex)
            {
                Trace.TraceInformation(ex.ToString());
                return TemplatePackAvailability.Unknown;
            }
            finally
            {
                // Released on every path, including the Unknown return from the catch.
                if (acmeStatusGuest != null)
                {
                    Marshal.ReleaseComObject(acmeStatusGuest);
                    acmeStatusGuest = null;
                }
                if (acmeMaster != null)
                {
                    Marshal.ReleaseComObject(acmeMaster);
                    acmeMaster = null;
                }
            }

            // A package with both bits set, such as 0x06, reports Restricted.
            if (bIsRestricted)
            {
                return TemplatePackAvailability.Restricted;
            }
            else if (bIsMissing)
            {
                return TemplatePackAvailability.Missing;
            }
            else if (bIsRestrictedMH)
            {
                return TemplatePackAvailability.Restricted;
            }
            else if (bIsMissingMH)
            {
                return TemplatePackAvailability.Missing;
            }
            return TemplatePackAvailability.Complete;
        }
    }
}
