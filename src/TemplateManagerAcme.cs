/*
 * Scans installed templates through the ACME COM library and answers lookups from the maps it
 * builds. ScanTemplates runs once for each AcmeSettings entry. It first collects menu templates
 * into a two-level GUID map, then collects wizard templates, which link to those menus, into a
 * label map and an id-to-file map. The public lookups call ScanTemplatesWithWaitingUI first, so
 * they scan whenever no complete scan exists. The lock and the file count are static and shared by
 * every instance, while the maps and the abort flag belong to one instance. Events are raised with
 * a null sender on the scanning thread.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Windows;
using ACMELib;
using Ellemex.License;
using EllemexMovieWizard;
using Olymp.Sdk;
using Olymp.Sdk.Dialogs;
using Olymp.Sdk.Helper;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Globalization;
using Ellemex.Library.Extensions;
using NAE;
using System.Windows.Threading;

#endregion

namespace Ellemex.MovieWizardLibrary
{
    [Export(typeof(ITemplateScanner))]
    [Export(typeof(ITemplateManager))]
    public class TemplateManagerAcme : ITemplateManager, ITemplateScanner
    {
        #region ITemplateScanner Members

        /// <summary>
        /// Raised at least once in every ScanTemplates call: on the skip, abort and success paths,
        /// and once for each generation that throws.
        /// </summary>
        public event EventHandler<EventArgs> TemplateScanFinished;

        /// <summary>
        /// Copying the delegate to a local first means a handler removed on another thread between
        /// the null check and the call cannot cause a NullReferenceException.
        /// </summary>
        private void RaiseTemplateScanFinished()
        {
            EventHandler<EventArgs> handler = TemplateScanFinished;
            if (null != handler)
            {
                handler(null, new EventArgs());
            }
        }

        /// <summary>
        /// Raised only after a scan in which every generation succeeded, right after
        /// TemplateScanFinished.
        /// </summary>
        public event EventHandler<EventArgs> TemplatesScanned;

        private void RaiseTemplatesScanned()
        {
            EventHandler<EventArgs> handler = TemplatesScanned;
            if (null != handler)
            {
                handler(null, new EventArgs());
            }
        }
        #endregion

        #region Members

        /// <summary>
        /// Counts the new labels in each category during one scan. AddMovieWizardInfo derives
        /// Position from it, and CleanMaps resets it.
        /// </summary>
        private Dictionary<string, int> categoryToCountMap;

        /// <summary>
        /// The outer key is the menu template GUID alone and the inner key is the full GUID plus
        /// variant, so one GUID can hold several variants; wizard templates look menus up by GUID
        /// only.
        /// </summary>
        private Dictionary<Guid, Dictionary<_ACMEGUIDplusVariant, MenuTemplateInfo>> m_GuidToMenuTemplateInfoMap;
        /// <summary>
        /// Maps each wizard template id (GUID plus variant) to its template file path, which
        /// LoadMovieWizardTemplate reads.
        /// </summary>
        private Dictionary<_ACMEGUIDplusVariant, String> m_GuidToMovieWizardTemplateFileMap;
        /// <summary>
        /// Holds one info per label, merging that label's 4:3 and 16:9 variants; it is also the
        /// source for FallbackMovieWizardTemplateInfo and MovieWizardTemplateInfos.
        /// </summary>
        private Dictionary<String, MovieWizardTemplateInfo> labelToMovieWizardTemplateMap;

        // member needed by IsAborting property
        private volatile bool aborting;

        /// <summary>
        /// Static, so scans from all instances run one at a time.
        /// </summary>
        static object scanSync = new object();
        /// <summary>
        /// File count recorded at the last complete scan, shared across instances. The start value
        /// -1 can never equal a real count, so the first scan always proceeds; the serial number
        /// handler sets it to 0.
        /// </summary>
        static int lastScannedTemplateFilesCount = -1;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="TemplateManagerAcme"/> class.
        /// </summary>
        public TemplateManagerAcme()
        {
            // Subscribes to serial number events once plugins have loaded, either right away or
            // from PluginsLoadingCompleted; if either service is missing, nothing is subscribed.
            IAppPluginsLoading service = CompositionHelper.Default.Container.GetExportedValueOrDefault<IAppPluginsLoading>();
            if (service != null)
            {
                if (service.IsPluginsLoadingCompleted)
                {
                    IAppStore appStore = CompositionHelper.Default.Container.GetExportedValueOrDefault<IAppStore>();
                    if (appStore != null)
                    {
                        // Both events go to the same handler, so deactivating a wizard serial
                        // number forces a rescan just as activating one does.
                        appStore.SerialNumberActivated += IAppStore_SerialNumberActivated;
                        appStore.SerialNumberInactivated += IAppStore_SerialNumberActivated;
                    }
                }
                else
                {
                    service.PluginsLoadingCompleted += (sender, e) =>
                    {
                        IAppStore appStore = CompositionHelper.Default.Container.GetExportedValueOrDefault<IAppStore>();
                        if (appStore != null)
                        {
                            appStore.SerialNumberActivated += IAppStore_SerialNumberActivated;
                            appStore.SerialNumberInactivated += IAppStore_SerialNumberActivated;
                        }
                    };
                }
            }
        }

        /// <summary>
        /// These wrappers return the current map, which is null until this instance's first scan
        /// calls CleanMaps.
        /// </summary>
        private Dictionary<Guid, Dictionary<_ACMEGUIDplusVariant, MenuTemplateInfo>> GuidToMenuTemplateInfoMap
        {
            get
            {
                return m_GuidToMenuTemplateInfoMap;
            }
        }

        private Dictionary<_ACMEGUIDplusVariant, String> GuidToMovieWizardTemplateFileMap
        {
            get
            {
                return m_GuidToMovieWizardTemplateFileMap;
            }
        }

        private Dictionary<String, MovieWizardTemplateInfo> LabelToMovieWizardTemplateMap
        {
            get
            {
                return labelToMovieWizardTemplateMap;
            }
        }

        #region ITemplateScanner Members

        /// <summary>
        /// Stays true from AbortTemplateScan until a scan reaches an abort checkpoint and clears
        /// it.
        /// </summary>
        public bool IsAborting
        {
            get { return aborting; }
        }

        /// <summary>
        /// Set to true only when every generation scanned successfully; each scan that gets past
        /// the file count check sets it back to false first.
        /// </summary>
        public bool Scanned
        {
            get;
            private set;
        }

        /// <summary>
        /// Only sets the flag; a running scan notices it at its checkpoints. If no scan is running,
        /// the flag stays set, and the next scan that gets past the file count check aborts at once
        /// and leaves the maps empty.
        /// </summary>
        public void AbortTemplateScan()
        {
            aborting = true;
        }

        /// <summary>
        /// Returns immediately while ScanTemplates runs on a pool thread; callers learn the outcome
        /// through the two events.
        /// </summary>
        public void StartTemplateScan()
        {
            SimpleTaskThreadPool.QueueUserWorkItem(ScanTemplates);
        }

        /// <summary>
        /// Does nothing once Scanned is true. On the application's UI thread the scan runs through
        /// BusyDialog.Process; on any other thread it runs directly and blocks the caller.
        /// </summary>
        private void ScanTemplatesWithWaitingUI()
        {
            if (!Scanned)
            {
                if (Dispatcher.CurrentDispatcher == Application.Current.Dispatcher)
                {
                    BusyDialog.Process<object>(() =>
                    {
                        ScanTemplates();
                        return null;
                    });
                }
                else
                {
                    ScanTemplates();
                }
            }
        }

        /// <summary>
        /// Blocks on the static lock, so a caller that needs a scan waits for one running on
        /// another thread and may then take the skip path. All generations feed the same maps, and
        /// the add methods skip keys that an earlier generation already stored.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public void ScanTemplates()
        {
            lock (scanSync)
            {
                // The file count is the change detector: if it matches the last complete scan, the
                // current maps are kept. Adding one file and removing another leaves the count the
                // same, so no rescan happens. An instance that has not scanned yet has no maps and
                // scans anyway.
                int currentlyScannedTemplateFilesCount = GetTemplateFilesCount();

                // The maps are non-null after any earlier attempt on this instance, including an
                // aborted or failed one, so such an instance is also skipped while the file count
                // still equals the count from the last complete scan.
                if (currentlyScannedTemplateFilesCount == lastScannedTemplateFilesCount && m_GuidToMenuTemplateInfoMap != null)
                {
                    RaiseTemplateScanFinished();
                    return;
                }

                // From here on the old results are gone; a reader that does not take the lock,
                // such as MovieWizardTemplateInfos, sees the new maps while they are being filled.
                Scanned = false;
                CleanMaps();

                // Honors an abort requested before the scan started, and clears the flag so the
                // next scan runs normally.
                if (aborting)
                {
                    aborting = false;
                    RaiseTemplateScanFinished();
                    return;
                }

                int iCountSuccess = 0;

                // AcmeSettings.setting has three entries, so a complete scan needs three
                // successful generations.
                foreach (AcmeGeneration gen in AcmeSettings.setting)
                {
                    IACMEmaster acmeMaster = null;
                    IACMEenumerateContent acmeEnum = null;

                    try
                    {
                        // Each generation gets a fresh COM master, set to that generation's pair
                        // and to the current UI culture's name, for example "de-DE".
                        acmeMaster = new ACMEmasterClass();
                        acmeMaster.SetGenerationAndVersion(gen.generation, gen.product);
                        acmeMaster.SetLanguageCode(CultureInfo.CurrentUICulture.Name);
                        acmeEnum = acmeMaster.GetEnumerateContentInterface();

                        // These objects are released here and their variables set to null, so the
                        // finally block below does not release them a second time.
                        if (aborting)
                        {
                            if (acmeEnum != null)
                            {
                                Marshal.ReleaseComObject(acmeEnum);
                                acmeEnum = null;
                            }
                            if (acmeMaster != null)
                            {
                                Marshal.ReleaseComObject(acmeMaster);
                                acmeMaster = null;
                            }
                            CleanMaps();
                            aborting = false;
                            RaiseTemplateScanFinished();
                            return;
                        }

                        // Menus must be scanned first, because AddMovieWizardInfo links each
                        // wizard template to menu infos already in m_GuidToMenuTemplateInfoMap; a
                        // menu found only in a later generation is not yet there for this one.
                        ScanMenuTemplates(acmeEnum, acmeMaster);
                        ScanMovieWizardTemplates(acmeEnum, acmeMaster);

                        // An abort during the wizard enumeration leaves this generation incomplete.
                        if (aborting)
                        {
                            CleanMaps();
                            aborting = false;
                            RaiseTemplateScanFinished();
                            return;
                        }

                        // Counted only when this generation finished without an exception or an
                        // abort.
                        iCountSuccess++;
                    }
                    catch (Exception ex)
                    {
                        // A failing generation clears everything gathered so far, but the loop
                        // goes on and later generations refill the maps. iCountSuccess stays
                        // short, so Scanned remains false and the file count is not recorded.
                        Trace.TraceInformation(ex.ToString());
                        CleanMaps();
                        RaiseTemplateScanFinished();
                    }
                    finally
                    {
                        // Runs on every path, including the abort returns, and releases this
                        // generation's COM objects.
                        if (acmeEnum != null)
                        {
                            Marshal.ReleaseComObject(acmeEnum);
                            acmeEnum = null;
                        }
                        if (acmeMaster != null)
                        {
                            Marshal.ReleaseComObject(acmeMaster);
                            acmeMaster = null;
                        }
                    }
                }

                // Example: if the second generation throws, iCountSuccess ends at 2 of 3, so
                // neither event here is raised and lastScannedTemplateFilesCount keeps its old
                // value.
                if (iCountSuccess >= AcmeSettings.setting.Length)
                {
                    Scanned = true;
                    lastScannedTemplateFilesCount = currentlyScannedTemplateFilesCount;

                    RaiseTemplateScanFinished();
                    RaiseTemplatesScanned();
                }

            }
        }
        #endregion

        /// <summary>
        /// Assigns new empty dictionaries instead of clearing the old ones, so collections already
        /// handed out, such as the Values from MovieWizardTemplateInfos, keep their old contents.
        /// </summary>
        private void CleanMaps()
        {
            m_GuidToMenuTemplateInfoMap = new Dictionary<Guid, Dictionary<_ACMEGUIDplusVariant, MenuTemplateInfo>>();

            labelToMovieWizardTemplateMap = new Dictionary<String, MovieWizardTemplateInfo>();
            m_GuidToMovieWizardTemplateFileMap = new Dictionary<_ACMEGUIDplusVariant, string>();

            categoryToCountMap = new Dictionary<string, int>();
        }

        /// <summary>
        /// Setting the static count to 0 makes the next scan's count differ, so the maps are
        /// rebuilt after a wizard license changes. If the content folder holds no matching files,
        /// the count is 0 anyway and no rescan happens; null arguments are ignored.
        /// </summary>
        private void IAppStore_SerialNumberActivated(object sender, ActivationEventArgs e)
        {
            if (e == null || e.SerialNumber == null)
            {
                return;
            }

            EllemexProductId productId = e.SerialNumber.GetProduct();
            if (productId == EllemexProductId.Movie_Wizard || productId == EllemexProductId.Movie_Wizard_Upgrade || productId == EllemexProductId.Movie_Wizard_for_OEM
                || productId == EllemexProductId.Movie_Wizard_OEM_Upgrade || productId == EllemexProductId.Movie_Wizard_Guest)
            {
                lastScannedTemplateFilesCount = 0;
            }
        }

        /// <summary>
        /// Enumerates valid-licensed SD, HD and Smart3D menu content for one generation and records
        /// each entry through AddMenuTemplateInfo.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void ScanMenuTemplates(IACMEenumerateContent acmeEnum, IACMEmaster acmeMaster)
        {
            try
            {
                ACMEContentType[] contentTypes = new ACMEContentType[] { ACMEContentType.ACMEContentType_SDMenu, ACMEContentType.ACMEContentType_HDMenu, ACMEContentType.ACMEContentType_Smart3DMenu };

                // Sets the include and exclude filters at attribute indices 0 through 7 to 0
                // before the menu queries; ScanMovieWizardTemplates repeats this and then sets one
                // include filter of its own.
                for (uint i = 0; i < 8; i++)
                {
                    acmeEnum.SetVariantIncludeFilter(i, 0);
                    acmeEnum.SetVariantExcludeFilter(i, 0);
                }

                acmeEnum.SetLicenseStatusFilter((ushort)ACMELicenseStatus.ACMELicenseStatus_Valid);

                foreach (ACMEContentType type in contentTypes)
                {
                    bool bIsSmart3D = (type == ACMEContentType.ACMEContentType_Smart3DMenu);

                    // Reset restarts the enumeration after the content type changes. Remaining is
                    // read once, and the loop calls NextOne exactly that many times.
                    acmeEnum.SetContentType(type);
                    acmeEnum.Reset();

                    _ACMEGUIDplusVariant guidPlus = new _ACMEGUIDplusVariant();

                    for (uint remaining = acmeEnum.Remaining(); remaining > 0; remaining--)
                    {
                        guidPlus = acmeEnum.NextOne();

                        // Each id is passed on with the Smart3D flag of the content type it came
                        // from.
                        AddMenuTemplateInfo(guidPlus, acmeMaster, bIsSmart3D);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including one from a single template, ends the menu scan and fails
                // this generation in ScanTemplates.
                Trace.TraceInformation(ex.ToString());
                throw;
            }
        }

        /// <summary>
        /// Resolves the template's file path from its metadata and drops ids whose file does not
        /// exist. The rest are stored under the GUID and then under GUID plus variant, keeping the
        /// first info for each key.
        /// </summary>
        private void AddMenuTemplateInfo(_ACMEGUIDplusVariant guidPlus, IACMEmaster acmeMaster, bool bIsSmart3D)
        {
            IACMEmetaData acmeMetaData = null;
            IACMEmetaData acmeMetaDataSmart3D = null;
            string contentFileName;

            try
            {
                // The metadata call takes its argument by ref, so a copy is passed; this keeps
                // guidPlus, which is used later as a key, from being changed.
                _ACMEGUIDplusVariant guidPlusCopy = guidPlus;
                acmeMetaData = acmeMaster.GetRootMetaDataInterface(ref guidPlusCopy);
                // Smart3D menus keep AbsolutePath inside a nested MainMenu item rather than at the
                // root.
                if (bIsSmart3D)
                {
                    acmeMetaDataSmart3D = (IACMEmetaData)acmeMetaData.GetItemByIdentifierUnicode(@"MainMenu");
                    contentFileName = (string)acmeMetaDataSmart3D.GetItemByIdentifierUnicode(@"AbsolutePath");
                }
                else
                {
                    contentFileName = (string)acmeMetaData.GetItemByIdentifierUnicode(@"AbsolutePath");
                }
            }
            finally
            {
                // The metadata objects are released before the file check. A metadata failure
                // propagates to ScanMenuTemplates and ends the menu scan.
                if (acmeMetaDataSmart3D != null)
                {
                    Marshal.ReleaseComObject(acmeMetaDataSmart3D);
                    acmeMetaDataSmart3D = null;
                }
                if (acmeMetaData != null)
                {
                    Marshal.ReleaseComObject(acmeMetaData);
                    acmeMetaData = null;
                }
            }

            // File.Exists also returns false for a null or empty path, so a template without a
            // path is skipped.
            if (!File.Exists(contentFileName))
            {
                return;
            }

            if (!m_GuidToMenuTemplateInfoMap.ContainsKey(guidPlus.guid))
            {
                m_GuidToMenuTemplateInfoMap.Add(guidPlus.guid, new Dictionary<_ACMEGUIDplusVariant, MenuTemplateInfo>());
            }

            if (!m_GuidToMenuTemplateInfoMap[guidPlus.guid].ContainsKey(guidPlus))
            {
                MenuTemplateInfo info = new MenuTemplateInfo();
                // Only the first element of the variant key is decoded. Example: 0x06 has bits
                // 0x04 and 0x02, giving FourByThree and HD; 0x08 gives SixteenByNine and SD,
                // because any value without 0x04 is treated as 16:9. Quality is never set to
                // Smart3D here.
                ushort variantKey = guidPlus.variantKey[0];

                info.GuidPlus = guidPlus;
                info.AspectRatio = ((variantKey & 0x04) == 0x04 ? TemplateAspectRatio.FourByThree : TemplateAspectRatio.SixteenByNine);
                info.Quality = ((variantKey & 0x02) == 0x02 ? TemplateQuality.HD : TemplateQuality.SD);
                info.TemplateFile = contentFileName;

                m_GuidToMenuTemplateInfoMap[guidPlus.guid].Add(guidPlus, info);
            }
        }

        /// <summary>
        /// Unlike the menu scan, this method traces errors and swallows them, so a failure during
        /// the wizard enumeration does not fail the generation, and labels found before the failure
        /// are kept.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void ScanMovieWizardTemplates(IACMEenumerateContent acmeEnum, IACMEmaster acmeMaster)
        {
            try
            {
                for (uint i = 0; i < 8; i++)
                {
                    acmeEnum.SetVariantIncludeFilter(i, 0);
                    acmeEnum.SetVariantExcludeFilter(i, 0);
                }

                // Use3DTemplates chooses which Smart3D variant is included; the same setting also
                // chooses which wizard file extensions GetTemplateFilesCount counts.
                acmeEnum.SetVariantIncludeFilter((uint)ACMELib.ACMEContentAttribute.ACMEContentAttributeType_Smart3D, (ushort) (Properties.Settings.Default.Use3DTemplates ? ACMEContentVariant.ACMEContentVariant_Smart3D : ACMEContentVariant.ACMEContentVariant_Smart3DNoBG));
                acmeEnum.SetLicenseStatusFilter((ushort)ACMELicenseStatus.ACMELicenseStatus_Valid);
                acmeEnum.SetContentType(ACMEContentType.ACMEContentType_EllemexMovieWizard);

                acmeEnum.Reset();

                _ACMEGUIDplusVariant guidPlus = new _ACMEGUIDplusVariant();

                for (uint remaining = acmeEnum.Remaining(); remaining > 0; remaining--)
                {
                    guidPlus = acmeEnum.NextOne();
                    // An id that an earlier generation already mapped is not read again.
                    if (!GuidToMovieWizardTemplateFileMap.ContainsKey(guidPlus))
                    {
                        AddMovieWizardInfo(guidPlus, acmeMaster);
                    }

                    // Returns with the flag still set, so ScanTemplates sees it after this call
                    // and discards the generation.
                    if (aborting)
                    {
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceInformation(ex.ToString());
            }

            // The label map builds up across generations, so this traces only while no generation
            // so far has produced a wizard template.
            if (labelToMovieWizardTemplateMap.Count < 1)
            {
                Trace.TraceError("no movie wizard templates available");
            }
        }

        /// <summary>
        /// Builds or extends the info for one wizard variant. Any failure, including a missing
        /// template file, is traced, and only this variant is dropped.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        private void AddMovieWizardInfo(_ACMEGUIDplusVariant guidPlus, IACMEmaster acmeMaster)
        {
            IACMEmetaData acmeMetaData = null;
            String absolutePath;
            MovieWizardTemplateInfo info = null;

            // Bit 0x04 of the first variant key element marks 4:3 and bit 0x08 marks 16:9; a
            // variant with neither bit set is ignored.
            bool is4By3 = (guidPlus.variantKey[0] & 0x04) == 0x04;
            bool is16By9 = (guidPlus.variantKey[0] & 0x08) == 0x08;

            if (!is4By3 && !is16By9)
            {
                return;
            }

            try
            {
                _ACMEGUIDplusVariant guidPlusCopy = guidPlus;
                acmeMetaData = acmeMaster.GetRootMetaDataInterface(ref guidPlusCopy);

                absolutePath = (string)acmeMetaData.GetItemByIdentifierUnicode(@"AbsolutePath");

                if (!File.Exists(absolutePath))
                {
                    // Thrown so that the catch below traces it and skips this variant.
                    throw new FileNotFoundException("MovieWizard template not found");
                }

                String label = (string)acmeMetaData.GetItemByIdentifierUnicode(@"Label");

                // Variants that share a label merge into one info. The first one creates it with
                // Label, Category and Name, and later ones only add their own fields.
                if (labelToMovieWizardTemplateMap.ContainsKey(label))
                {
                    info = labelToMovieWizardTemplateMap[label];
                }
                else
                {
                    info = new MovieWizardTemplateInfo();

                    info.Label = label;
                    info.Category = (string)acmeMetaData.GetItemByIdentifierUnicode(@"Category");
                    // The category count goes up once for each new label, before it is known
                    // whether the entry will be stored, so a label dropped later is still counted.
                    if (!categoryToCountMap.ContainsKey(info.Category))
                    {
                        categoryToCountMap[info.Category] = 1;
                    }
                    else
                    {
                        categoryToCountMap[info.Category]++;
                    }

                    info.Name = (string)acmeMetaData.GetItemByIdentifierUnicode(@"Name");
                }

                if (is4By3)
                {
                    info.Guid4By3 = guidPlus;
                    // The metadata durations are seconds stored as double and are converted to
                    // ticks: 2.5 seconds times TimeSpan.TicksPerSecond (10,000,000) gives
                    // 25,000,000.
                    info.IntroDuration = (ulong)((double)acmeMetaData.GetItemByIdentifierUnicode("IntroDuration") * TimeSpan.TicksPerSecond);
                    info.OutroDuration = (ulong)((double)acmeMetaData.GetItemByIdentifierUnicode("OutroDuration") * TimeSpan.TicksPerSecond);
                    // Position is the category's label count at the moment this 4:3 variant is
                    // read; for example, it is 3 when the variant arrives right after the
                    // category's third new label was created.
                    info.Position = categoryToCountMap[info.Category];
                    info.PreviewVideoFile = (String)acmeMetaData.GetItemByIdentifierUnicode(@"PreviewVideoFile");
                    info.ThumbnailFile = (String)acmeMetaData.GetItemByIdentifierUnicode(@"ThumbnailFile");
                    // These fields are set only from a 4:3 variant, so a label seen only in 16:9
                    // keeps the defaults: zero durations and Position, false flags, and null text
                    // and files.
                    info.HasPanZoom = true;
                    info.HasIntroText = true;
                    info.HasOutroText = true;
                    info.IntroText = info.Name;
                    info.OutroText = String.Empty;
                }

                if (is16By9)
                {
                    info.Guid16By9 = guidPlus;
                }

                // new Guid throws on a null or malformed string, and the catch then drops this
                // variant; for a merged label, the shared info has already been changed above.
                Guid authoringMenuGuid = new Guid((string)acmeMetaData.GetItemByIdentifierUnicode("DefaultAuthoringMenu"));
                if (is4By3)
                {
                    // The masks are required bit sets, not exact values: 5 is 0x04|0x01, 9 is
                    // 0x08|0x01 and 10 is 0x08|0x02. The lookup returns null when the menu GUID
                    // was not scanned, which leaves that menu property null.
                    info.MenuTemplateInfo4By3SD = GetMenuTemplateInfoFromGuid(authoringMenuGuid, 5);
                }

                if (is16By9)
                {
                    info.MenuTemplateInfo16By9SD = GetMenuTemplateInfoFromGuid(authoringMenuGuid, 9);
                    info.MenuTemplateInfo16By9HD = GetMenuTemplateInfoFromGuid(authoringMenuGuid, 10);
                }

                // A duplicate id returns here, before the label is added to
                // labelToMovieWizardTemplateMap.
                if (is4By3)
                {
                    if (GuidToMovieWizardTemplateFileMap.ContainsKey(info.Guid4By3))
                    {
                        Trace.TraceWarning("duplicate guid for movie wizard template:" + info.Guid4By3.guid.ToString());
                        return;
                    }
                    // A failure before this point leaves no file entry for the id, so a later
                    // generation can read it again in ScanMovieWizardTemplates.
                    m_GuidToMovieWizardTemplateFileMap.Add(info.Guid4By3, absolutePath);
                }

                if (is16By9)
                {
                    if (GuidToMovieWizardTemplateFileMap.ContainsKey(info.Guid16By9))
                    {
                        Trace.TraceWarning("duplicate guid for movie wizard template:" + info.Guid16By9.guid.ToString());
                        return;
                    }
                    m_GuidToMovieWizardTemplateFileMap.Add(info.Guid16By9, absolutePath);
                }

                // For a merged label the info is already in the map, and only its fields changed.
                if (!labelToMovieWizardTemplateMap.ContainsKey(info.Label))
                {
                    labelToMovieWizardTemplateMap.Add(info.Label, info);
                }
            }
            catch (Exception ex)
            {
                Trace.TraceInformation(ex.ToString());
            }
            finally
            {
                if (acmeMetaData != null)
                {
                    Marshal.ReleaseComObject(acmeMetaData);
                    acmeMetaData = null;
                }
            }
        }

        /// <summary>
        /// Returns the first inner entry, in the dictionary's enumeration order, whose first
        /// variant key element contains every bit of resolutionVariant. Example: mask 10 (0x0A)
        /// matches 0x0A and 0x0B but not 0x08. Returns null when the GUID is absent or no variant
        /// matches.
        /// </summary>
        private MenuTemplateInfo GetMenuTemplateInfoFromGuid(Guid templateGuid, uint resolutionVariant)
        {
            if (m_GuidToMenuTemplateInfoMap == null)
            {
                return null;
            }

            if (!m_GuidToMenuTemplateInfoMap.ContainsKey(templateGuid))
            {
                return null;
            }

            if (m_GuidToMenuTemplateInfoMap[templateGuid] == null)
            {
                return null;
            }

            foreach (KeyValuePair<_ACMEGUIDplusVariant, MenuTemplateInfo> pair in m_GuidToMenuTemplateInfoMap[templateGuid])
            {
                if ((pair.Key.variantKey[0] & resolutionVariant) == resolutionVariant)
                {
                    return pair.Value;
                }
            }
            return null;
        }

        #region ITemplateApplier Members

        /// <summary>
        /// Counts template files under the content folder by extension pattern, searching all
        /// subdirectories; the wizard patterns depend on Use3DTemplates. Returns 0 when the folder
        /// does not exist.
        /// </summary>
        private static int GetTemplateFilesCount()
        {
            int count = 0;

            string contentFolder = SolutionExplorerHelper.EllemexContentFolder;
            if (Directory.Exists(contentFolder))
            {
                count += Directory.GetFiles(contentFolder, "*.SD.4.3.TPL", SearchOption.AllDirectories).Count() +
                    Directory.GetFiles(contentFolder, "*.SD.16.9.TPL", SearchOption.AllDirectories).Count() +
                    Directory.GetFiles(contentFolder, "*.HD.16.9.TPL", SearchOption.AllDirectories).Count() +
                    Directory.GetFiles(contentFolder, "*.NTDS", SearchOption.AllDirectories).Count() +
                    Directory.GetFiles(contentFolder, Ellemex.MovieWizardLibrary.Properties.Settings.Default.Use3DTemplates ? "*_4_3.NMWT" : "*_4_3.NMWTMH", SearchOption.AllDirectories).Count() +
                    Directory.GetFiles(contentFolder, "*.SD.4.3.TPL", SearchOption.AllDirectories).Count() +
                    Directory.GetFiles(contentFolder, "*.SD.16.9.TPL", SearchOption.AllDirectories).Count() +
                    Directory.GetFiles(contentFolder, "*.HD.16.9.TPL", SearchOption.AllDirectories).Count() +
                    Directory.GetFiles(contentFolder, "*.NTDS", SearchOption.AllDirectories).Count() +
                    Directory.GetFiles(contentFolder, Ellemex.MovieWizardLibrary.Properties.Settings.Default.Use3DTemplates ? "*_16_9.NMWT" : "*_16_9.NMWTMH", SearchOption.AllDirectories).Count();
            }
            return count;
        }

        /// <summary>
        /// Throws for a null parser before any scan starts.
        /// </summary>
        public void ApplyMenuTemplate(_ACMEGUIDplusVariant templateId, AEProject project, IAEParser parser)
        {
            if (parser == null)
            {
                throw new ArgumentNullException("parser");
            }

            ScanTemplatesWithWaitingUI();

            // Looks for the entry with the same GUID and an element-wise equal variant key,
            // applies the first match's file, and does nothing when no entry matches.
            if (GuidToMenuTemplateInfoMap.ContainsKey(templateId.guid))
            {
                foreach (KeyValuePair<_ACMEGUIDplusVariant, MenuTemplateInfo> pair in GuidToMenuTemplateInfoMap[templateId.guid])
                {
                    if (pair.Key.guid.Equals(templateId.guid) && pair.Key.variantKey.ToList().EqualAll(templateId.variantKey.ToList()))
                    {
                        parser.ApplyTemplate(pair.Value.TemplateFile, project);
                        break;
                    }
                }
            }
        }
        #endregion

        #region ITemplateManager Members

        /// <summary>
        /// Scans if needed, then returns the first info in the label map's enumeration order, or
        /// null when no wizard template was found.
        /// </summary>
        public IMovieWizardTemplateInfo FallbackMovieWizardTemplateInfo
        {
            get
            {
                ScanTemplatesWithWaitingUI();
                return LabelToMovieWizardTemplateMap.Count > 0 ? LabelToMovieWizardTemplateMap.Values.First() : null;
            }
        }

        public System.Collections.IEnumerable MovieWizardTemplateInfos
        {
            get
            {
                // Triggers no scan and returns the values of the current map, which a later scan
                // replaces rather than changes; empty before the first scan.
                return LabelToMovieWizardTemplateMap != null ? LabelToMovieWizardTemplateMap.Values : Enumerable.Empty<MovieWizardTemplateInfo>();
            }
        }

        /// <summary>
        /// The dictionary's default string comparer makes label lookups case-sensitive; a null or
        /// empty label returns null.
        /// </summary>
        public IMovieWizardTemplateInfo GetMovieWizardTemplateInfo(string templateLabel)
        {
            ScanTemplatesWithWaitingUI();

            if (!String.IsNullOrEmpty(templateLabel) && LabelToMovieWizardTemplateMap.ContainsKey(templateLabel))
            {
                return LabelToMovieWizardTemplateMap[templateLabel];
            }

            return null;
        }

        /// <summary>
        /// Throws for a null movieWizard before any scan starts. The id must match the full GUID
        /// plus variant stored by the scan; otherwise null is returned.
        /// </summary>
        public INeMWTemplate LoadMovieWizardTemplate(_ACMEGUIDplusVariant templateId, INeMovieWizard movieWizard)
        {
            if (movieWizard == null)
            {
                throw new ArgumentNullException("movieWizard");
            }

            ScanTemplatesWithWaitingUI();

            if (GuidToMovieWizardTemplateFileMap.ContainsKey(templateId))
            {
                return movieWizard.LoadTemplate(m_GuidToMovieWizardTemplateFileMap[templateId]);
            }

            return null;
        }
        #endregion
    }
}
