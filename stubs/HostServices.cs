// Plain implementations of the two host services that the library looks up in the host's
// container, for the example and the tests to put there. The app store is unpaid: it raises an
// event only when its caller tells it to.

using System;
using Ellemex.License;
using Olymp.Sdk;

namespace Olymp.Sdk.Host
{
    public class AppPluginsLoading : IAppPluginsLoading
    {
        public bool IsPluginsLoadingCompleted
        {
            get;
            private set;
        }

        public event EventHandler PluginsLoadingCompleted;

        public void CompletePluginsLoading()
        {
            IsPluginsLoadingCompleted = true;
            EventHandler handler = PluginsLoadingCompleted;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }

    public class AppStore : IAppStore
    {
        public event EventHandler<ActivationEventArgs> SerialNumberActivated;

        public event EventHandler<ActivationEventArgs> SerialNumberInactivated;

        public void Activate(SerialNumber serialNumber)
        {
            Raise(SerialNumberActivated, serialNumber);
        }

        public void Inactivate(SerialNumber serialNumber)
        {
            Raise(SerialNumberInactivated, serialNumber);
        }

        private void Raise(EventHandler<ActivationEventArgs> handler, SerialNumber serialNumber)
        {
            if (handler != null)
            {
                handler(this, new ActivationEventArgs(serialNumber));
            }
        }
    }
}
