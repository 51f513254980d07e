/*
 * Checks the library's template pack detection, scanning and licence handling by composing it into
 * a fresh MEF container for each case, with the stub host services and a temporary content folder
 * of empty template files. Compose sets the static content folder and default container, and only
 * then are exports requested. This static state, and the static scan state, are shared across
 * tests, so tests run one at a time. Cases that change a licence run in their own application
 * domain, so the state they reset does not leak into later tests.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Threading;
using ACMELib;
using Ellemex.License;
using Olymp.Sdk;
using Olymp.Sdk.Helper;
using Olymp.Sdk.Host;
using Xunit;

// The scan state of TemplateManagerAcme is static.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ellemex.MovieWizardLibrary.Tests
{
    /// <summary>
    /// Composes the library as the host does. This machine has no COM runtime, so every catalog
    /// generation fails here.
    /// </summary>
    public class TemplateManagerTests
    {
        /// <summary>
        /// The number of TemplateScanFinished events a scan raises when every catalog generation
        /// fails, as on this machine: one per generation, with no TemplatesScanned event.
        /// </summary>
        private const int Generations = 3;

        /// <summary>
        /// A new folder named by a fresh GUID gives each test a content folder holding only its own
        /// files. The folder and the container are both published through static host helpers,
        /// which the most recent call overwrites.
        /// </summary>
        private static CompositionContainer Compose(AppPluginsLoading pluginsLoading, AppStore appStore, params string[] templateFiles)
        {
            string contentFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(contentFolder);
            foreach (string templateFile in templateFiles)
            {
                // Files are written empty, so a test depends only on which file names exist in the
                // folder.
                File.WriteAllText(Path.Combine(contentFolder, templateFile), String.Empty);
            }
            SolutionExplorerHelper.EllemexContentFolder = contentFolder;

            CompositionContainer container = new CompositionContainer(new AssemblyCatalog(typeof(ITemplateManager).Assembly));
            container.ComposeExportedValue<IAppPluginsLoading>(pluginsLoading);
            container.ComposeExportedValue<IAppStore>(appStore);
            CompositionHelper.Default.Container = container;
            return container;
        }

        /// <summary>
        /// Completes plug-in loading before composing, so every case except
        /// ActivatedWhilePluginsLoad starts from a host that has finished loading.
        /// </summary>
        private static CompositionContainer Compose(AppStore appStore, params string[] templateFiles)
        {
            AppPluginsLoading pluginsLoading = new AppPluginsLoading();
            pluginsLoading.CompletePluginsLoading();
            return Compose(pluginsLoading, appStore, templateFiles);
        }

        /// <summary>
        /// Counts only the events raised before ScanTemplates returns, because the handler is
        /// removed straight afterwards. A fully failed scan gives 3 and a scan that stops early
        /// gives 1.
        /// </summary>
        private static int CountScanFinished(ITemplateScanner scanner)
        {
            int count = 0;
            EventHandler<EventArgs> handler = (sender, e) => count++;
            scanner.TemplateScanFinished += handler;
            scanner.ScanTemplates();
            scanner.TemplateScanFinished -= handler;
            return count;
        }

        [Fact]
        public void PackCheckReportsUnknownWhenTheCatalogFails()
        {
            // Taken from the container, the checker reports Unknown when the catalog fails. A
            // checker built with new, outside the container, reports Complete on the same machine.
            Assert.Equal(TemplatePackAvailability.Unknown, Compose(new AppStore()).GetExportedValue<ITemplatePackChecker>().Detect());
            Assert.Equal(TemplatePackAvailability.Complete, new TemplatePackChecker().Detect());
        }

        [Fact]
        public void ScanReportsEachFailedGenerationAndFindsNothing()
        {
            // Two template files exist, yet the manager lists nothing before the scan and still
            // nothing after a failed scan.
            CompositionContainer container = Compose(new AppStore(), "menu.SD.4.3.TPL", "wizard_4_3.NMWT");
            ITemplateScanner scanner = container.GetExportedValue<ITemplateScanner>();
            ITemplateManager manager = container.GetExportedValue<ITemplateManager>();
            Assert.Empty(manager.MovieWizardTemplateInfos);
            int scannedCount = 0;
            scanner.TemplatesScanned += (sender, e) => scannedCount++;

            Assert.Equal(Generations, CountScanFinished(scanner));
            Assert.Equal(0, scannedCount);
            Assert.False(scanner.Scanned);
            Assert.Empty(manager.MovieWizardTemplateInfos);
        }

        [Fact]
        public void StartTemplateScanScansOnAPoolThread()
        {
            ITemplateScanner scanner = Compose(new AppStore(), "menu.HD.16.9.TPL").GetExportedValue<ITemplateScanner>();
            int poolThreadCount = 0;
            // The countdown reaches zero only after all three finished events, so Wait returns
            // true. The 30-second limit makes a missing event fail the test instead of hanging it.
            using (CountdownEvent finished = new CountdownEvent(Generations))
            {
                scanner.TemplateScanFinished += (sender, e) =>
                {
                    // Interlocked is used because handlers can run on different pool threads at
                    // the same time. All three events must arrive on pool threads for the count to
                    // reach 3.
                    if (Thread.CurrentThread.IsThreadPoolThread)
                    {
                        Interlocked.Increment(ref poolThreadCount);
                    }
                    finished.Signal();
                };
                scanner.StartTemplateScan();

                Assert.True(finished.Wait(TimeSpan.FromSeconds(30)));
            }
            Assert.Equal(Generations, poolThreadCount);
        }

        [Fact]
        public void AbortedScanStopsBeforeTheCatalog()
        {
            ITemplateScanner scanner = Compose(new AppStore(), "menu.SD.16.9.TPL").GetExportedValue<ITemplateScanner>();

            // Aborting before any scan sets IsAborting, and the next scan then raises
            // TemplateScanFinished once instead of three times.
            scanner.AbortTemplateScan();

            Assert.True(scanner.IsAborting);
            Assert.Equal(1, CountScanFinished(scanner));
        }

        [Fact]
        public void LoadAndApplyRejectMissingHostObjects()
        {
            ITemplateManager manager = Compose(new AppStore()).GetExportedValue<ITemplateManager>();

            // Both calls get a default variant struct, so the ArgumentNullException must come from
            // the null host object arguments.
            Assert.Throws<ArgumentNullException>(() => manager.LoadMovieWizardTemplate(new _ACMEGUIDplusVariant(), null));
            Assert.Throws<ArgumentNullException>(() => manager.ApplyMenuTemplate(new _ACMEGUIDplusVariant(), null, null));
        }

        /// <summary>
        /// A licence change resets static state for good, so each case runs in an application
        /// domain of its own and hands back the TemplateScanFinished count of each scan.
        /// </summary>
        private static int[] RunInOwnDomain(CrossAppDomainDelegate licenceCase)
        {
            // The new domain copies this domain's setup so it can load the same assemblies. It
            // gets its own static state, including the default container, the content folder and
            // the scan state. The case hands its counts back through domain data under "counts",
            // and the domain is unloaded even if the case throws.
            AppDomain domain = AppDomain.CreateDomain("licence", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.DoCallBack(licenceCase);
                return (int[])domain.GetData("counts");
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        private static void OtherProductThenMovieWizardActivated()
        {
            AppStore appStore = new AppStore();
            ITemplateScanner scanner = Compose(appStore).GetExportedValue<ITemplateScanner>();

            // Activating a serial for another product leaves the next scan running all three
            // generations. Only the later Movie Wizard Guest activation makes the following scan
            // stop after one event.
            appStore.Activate(new SerialNumber(EllemexProductId.Unknown));
            int otherProduct = CountScanFinished(scanner);
            appStore.Activate(new SerialNumber(EllemexProductId.Movie_Wizard_Guest));
            AppDomain.CurrentDomain.SetData("counts", new[] { otherProduct, CountScanFinished(scanner) });
        }

        private static void MovieWizardInactivated()
        {
            AppStore appStore = new AppStore();
            ITemplateScanner scanner = Compose(appStore).GetExportedValue<ITemplateScanner>();

            // The reset count matches the empty folder, but an instance that has never scanned
            // still scans once.
            appStore.Inactivate(new SerialNumber(EllemexProductId.Movie_Wizard));
            AppDomain.CurrentDomain.SetData("counts", new[] { CountScanFinished(scanner), CountScanFinished(scanner) });
        }

        private static void ActivatedWhilePluginsLoad()
        {
            AppStore appStore = new AppStore();
            AppPluginsLoading pluginsLoading = new AppPluginsLoading();
            ITemplateScanner scanner = Compose(pluginsLoading, appStore).GetExportedValue<ITemplateScanner>();

            // While plug-ins are still loading, an activation leaves the scan at 3 events. After
            // loading completes, a second activation brings the next scan down to 1.
            appStore.Activate(new SerialNumber(EllemexProductId.Movie_Wizard));
            int whileLoading = CountScanFinished(scanner);
            pluginsLoading.CompletePluginsLoading();
            appStore.Activate(new SerialNumber(EllemexProductId.Movie_Wizard));
            AppDomain.CurrentDomain.SetData("counts", new[] { whileLoading, CountScanFinished(scanner) });
        }

        [Fact]
        public void MovieWizardLicenceChangeMakesTheNextScanOfAnUnchangedFolderStop()
        {
            // Each licence case expects a full failed scan first (3 events) and then a scan that
            // stops after one event.
            Assert.Equal(new[] { Generations, 1 }, RunInOwnDomain(OtherProductThenMovieWizardActivated));
            Assert.Equal(new[] { Generations, 1 }, RunInOwnDomain(MovieWizardInactivated));
            Assert.Equal(new[] { Generations, 1 }, RunInOwnDomain(ActivatedWhilePluginsLoad));
        }
    }
}
