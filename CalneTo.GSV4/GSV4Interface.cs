using wcl;

namespace CalneTo.GSV4
{
    /// <summary>
    /// One GSV-4 amplifier reached over Bluetooth: the radio it was found through and the device.
    /// </summary>
    public class GSV4Interface
    {
        /// <summary>The amplifier's four analog input channels.</summary>
        public enum AnalogChannel { Ch1, Ch2, Ch3, Ch4 }

        public wclBluetoothRadio Radio;
        public wclBluetoothDevice Device;

        /// <summary>Ends the Bluetooth link to the device.</summary>
        public void Disconnect()
        {
            wclErrors.wclShowError(Device.Disconnect(Radio));
        }
    }
}
