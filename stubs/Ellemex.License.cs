// Stand-in for Ellemex.License, the host's app store: only the members that the library calls.
// A serial number carries the product it is made for; no key is decoded here.

using System;

namespace Ellemex.License
{
    public enum EllemexProductId
    {
        Unknown,
        Movie_Wizard,
        Movie_Wizard_Upgrade,
        Movie_Wizard_for_OEM,
        Movie_Wizard_OEM_Upgrade,
        Movie_Wizard_Guest
    }

    public class SerialNumber
    {
        private readonly EllemexProductId product;

        public SerialNumber(EllemexProductId product)
        {
            this.product = product;
        }

        public EllemexProductId GetProduct()
        {
            return product;
        }
    }

    public class ActivationEventArgs : EventArgs
    {
        public ActivationEventArgs(SerialNumber serialNumber)
        {
            SerialNumber = serialNumber;
        }

        public SerialNumber SerialNumber
        {
            get;
            private set;
        }
    }

    public interface IAppStore
    {
        event EventHandler<ActivationEventArgs> SerialNumberActivated;

        event EventHandler<ActivationEventArgs> SerialNumberInactivated;
    }
}
