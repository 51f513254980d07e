// Does the host's part: composes the library with the host services and calls its exports.
// Usage: Example.exe <content folder>

using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using Ellemex.License;
using Ellemex.MovieWizardLibrary;
using Olymp.Sdk;
using Olymp.Sdk.Helper;
using Olymp.Sdk.Host;

namespace Ellemex.MovieWizardLibrary.Example
{
    /// <summary>
    /// Runs the library in a console host: it registers the stub host services in a MEF container,
    /// then prints the template pack check, the scan result and the movie wizard template list.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            // Loading is marked complete before anything is composed, so the library's imports
            // find a finished plug-in load with no pending PluginsLoadingCompleted event to wait
            // for.
            AppPluginsLoading pluginsLoading = new AppPluginsLoading();
            pluginsLoading.CompletePluginsLoading();

            CompositionContainer container = new CompositionContainer(new AssemblyCatalog(typeof(ITemplateManager).Assembly));
            container.ComposeExportedValue<IAppPluginsLoading>(pluginsLoading);
            container.ComposeExportedValue<IAppStore>(new AppStore());
            // This must be set before any export is requested, because the stub documents this
            // container as the one plug-ins look up host services in.
            CompositionHelper.Default.Container = container;
            // With no argument the content folder is null.
            SolutionExplorerHelper.EllemexContentFolder = args.Length > 0 ? args[0] : null;

            Console.WriteLine("Template packs: " + container.GetExportedValue<ITemplatePackChecker>().Detect());

            ITemplateScanner scanner = container.GetExportedValue<ITemplateScanner>();
            // ScanTemplates returns only after the scan has run, as the tests count its finished
            // events right after the call, so Scanned can be read at once.
            scanner.ScanTemplates();
            Console.WriteLine("Scanned: " + scanner.Scanned);

            foreach (IMovieWizardTemplateInfo info in container.GetExportedValue<ITemplateManager>().MovieWizardTemplateInfos)
            {
                Console.WriteLine(info.Label + " | " + info.Category + " | " + info.Position);
            }
        }
    }
}
