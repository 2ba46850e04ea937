// Stand-in for the wcl Bluetooth framework (a device API that no registry serves): only the
// members the CalneTo code calls. The devices in range are read from the text file named by the
// environment variable WCL_DEVICES, one device a line: its address, a space, then its name.
// When that variable names a file there is one radio, else none.
using System;
using System.Collections.Generic;
using System.IO;

namespace wcl
{
    public class wclAPI
    {
        public int Load() { return 0; }
        public int Unload() { return 0; }
        public void Dispose() { }
    }

    public class wclBluetoothRadio
    {
    }

    public class wclBluetoothRadios
    {
        internal readonly List<wclBluetoothRadio> mRadios = new List<wclBluetoothRadio>();

        public uint Count { get { return (uint)mRadios.Count; } }

        public wclBluetoothRadio this[int anIndex] { get { return mRadios[anIndex]; } }
    }

    public class wclBluetoothDevice
    {
        private readonly string mName;

        internal wclBluetoothDevice(string anAddress, string aName)
        {
            Address = anAddress;
            mName = aName;
        }

        public string Address { get; private set; }

        public int GetName(wclBluetoothRadio aRadio, ref string aName)
        {
            aName = mName;
            return 0;
        }

        /// <summary>Ends the link to this device; there is no link to end here.</summary>
        public int Disconnect(wclBluetoothRadio aRadio)
        {
            return 0;
        }
    }

    public class wclBluetoothDevices
    {
        internal readonly List<wclBluetoothDevice> mDevices = new List<wclBluetoothDevice>();

        public uint Count { get { return (uint)mDevices.Count; } }

        public wclBluetoothDevice this[uint anIndex] { get { return mDevices[(int)anIndex]; } }
    }

    public class wclBluetoothDiscoveryCompleteEventArgs : EventArgs
    {
        public wclBluetoothRadio Radio { get; internal set; }
        public wclBluetoothDevices Devices { get; internal set; }
    }

    public delegate void wclBluetoothDiscoveryCompleteEventHandler(object sender, wclBluetoothDiscoveryCompleteEventArgs e);

    /// <summary>Discovery completes at once, before Discovery returns, so it is never active.</summary>
    public class wclBluetoothDiscovery
    {
        public event wclBluetoothDiscoveryCompleteEventHandler OnDiscoveryComplete;

        public bool Active { get { return false; } }

        private static string DevicesFileName
        {
            get { return Environment.GetEnvironmentVariable("WCL_DEVICES"); }
        }

        public int EnumRadios(wclBluetoothRadios aRadios)
        {
            aRadios.mRadios.Clear();
            if (File.Exists(DevicesFileName))
            {
                aRadios.mRadios.Add(new wclBluetoothRadio());
            }
            return 0;
        }

        public int Discovery(wclBluetoothRadio aRadio, int aTimeout)
        {
            wclBluetoothDevices tDevices = new wclBluetoothDevices();
            foreach (string tLine in File.ReadAllLines(DevicesFileName))
            {
                string[] tParts = tLine.Trim().Split(new char[] { ' ' }, 2);
                if (tParts[0].Length > 0)
                {
                    tDevices.mDevices.Add(new wclBluetoothDevice(tParts[0], tParts.Length > 1 ? tParts[1] : ""));
                }
            }
            if (OnDiscoveryComplete != null)
            {
                OnDiscoveryComplete(this, new wclBluetoothDiscoveryCompleteEventArgs { Radio = aRadio, Devices = tDevices });
            }
            return 0;
        }
    }

    public static class wclErrors
    {
        public static void wclShowError(int anError)
        {
            if (anError != 0)
            {
                Console.Error.WriteLine("wcl error " + anError);
            }
        }
    }
}
