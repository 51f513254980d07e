// Stand-in for Olymp.Sdk, the host's SDK: only the members that the library calls. The host sets
// the composition container and the content folder; the busy dialog here shows nothing.

using System;
using System.ComponentModel.Composition.Hosting;
using System.Threading;

namespace Olymp.Sdk
{
    public interface IAppPluginsLoading
    {
        bool IsPluginsLoadingCompleted
        {
            get;
        }

        event EventHandler PluginsLoadingCompleted;
    }
}

namespace Olymp.Sdk.Dialogs
{
    public static class BusyDialog
    {
        /// <summary>
        /// Runs the work and returns its result.
        /// </summary>
        public static T Process<T>(Func<T> work)
        {
            return work();
        }
    }
}

namespace Olymp.Sdk.Helper
{
    public class CompositionHelper
    {
        private static readonly CompositionHelper defaultInstance = new CompositionHelper();

        public static CompositionHelper Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// The host's MEF container, set by the host before it composes any plug-in.
        /// </summary>
        public CompositionContainer Container
        {
            get;
            set;
        }
    }

    public static class SimpleTaskThreadPool
    {
        public static void QueueUserWorkItem(Action work)
        {
            ThreadPool.QueueUserWorkItem(state => work());
        }
    }

    public static class SolutionExplorerHelper
    {
        /// <summary>
        /// The folder that holds the installed content, set by the host.
        /// </summary>
        public static string EllemexContentFolder
        {
            get;
            set;
        }
    }
}
