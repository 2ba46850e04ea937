/*
 * Finds Bluetooth devices whose names contain a registered name fragment and reports each new
 * match as a GSV4Interface. The constructor creates the wcl API, radio and discovery objects,
 * hooks the discovery-complete handler and loads the API. Callers register names and assign
 * GSV4DeviceDiscovered, then call DiscoverBlueToothDevices. Results arrive in the completion
 * handler, which filters them by address and name. Matched interfaces are kept by address, and
 * CleanUp disconnects them all before unloading and disposing the API.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using wcl;

namespace CalneTo.GSV4
{
    public class GSV4DeviceList
    {
        private wclAPI mWclAPI = null;
        private wclBluetoothDiscovery mWclBluetoothDiscovery = null;
        private wclBluetoothRadios mWclBluetoothRadios = null;
        
        private const int DEVICE_MONITORING_PAUSE_IN_MS = 60000;
        /// <summary>
        /// Passed as the timeout argument of the Discovery call.
        /// </summary>
        private const int DEVICE_DISCOVERY_TIMEOUT_IN_MS = 15;
        List<bool> mLastDeviceConnectionStates = new List<bool>();

        public delegate void GSV4DeviceHandler(GSV4DeviceList aSender, GSV4Interface anInterface);

        /// <summary>
        /// Called directly for each newly matched device, with no null check, so it must be
        /// assigned before a discovery can complete with a match.
        /// </summary>
        public GSV4DeviceHandler GSV4DeviceDiscovered;

        /// <summary>
        /// Keyed by Bluetooth address. An address already present is skipped in later discoveries,
        /// so each device is reported at most once per list instance.
        /// </summary>
        Dictionary<string, GSV4Interface> mDiscoveredBTDevices = new Dictionary<string, GSV4Interface>();
        /// <summary>
        /// Matching uses string.Contains, which is an ordinal, case-sensitive substring test
        /// against the device name.
        /// </summary>
        List<string> mKnownGSV4DeviceNames = new List<string>();

        private object mDevicesLock = new object();
  
        public GSV4DeviceList()
        {
            mWclAPI = new wclAPI();
            mWclBluetoothRadios = new wclBluetoothRadios();
            mWclBluetoothDiscovery = new wclBluetoothDiscovery();
            mWclBluetoothDiscovery.OnDiscoveryComplete += new wclBluetoothDiscoveryCompleteEventHandler(wclBluetoothDiscovery_OnDiscoveryComplete);

            // The API is loaded only after the completion handler is attached.
            mWclAPI.Load();
        }

        /// <summary>
        /// The count reflects the radios filled in by EnumRadios during DiscoverBlueToothDevices.
        /// </summary>
        public uint NrOfRadios { get { return mWclBluetoothRadios.Count; } }

        public void RegisterKnownGSV4DeviceName(string aName)
        {
            // A name that is already registered is ignored, so the list holds no duplicates.
            if (!mKnownGSV4DeviceNames.Contains(aName))
            {
                mKnownGSV4DeviceNames.Add(aName);
            }
        }

        public void DiscoverBlueToothDevices()
        {
            // If a discovery is already running, this call does nothing.
            if (!mWclBluetoothDiscovery.Active)
            {
                mWclBluetoothDiscovery.EnumRadios(mWclBluetoothRadios);
                if (mWclBluetoothRadios.Count > 0)
                {
                    // Only the first enumerated radio is searched. The return code of Discovery is
                    // passed to wclShowError.
                    wclErrors.wclShowError(mWclBluetoothDiscovery.Discovery(mWclBluetoothRadios[0], DEVICE_DISCOVERY_TIMEOUT_IN_MS));
                }
            }
        }
        
        private void wclBluetoothDiscovery_OnDiscoveryComplete(object sender, wclBluetoothDiscoveryCompleteEventArgs e)
        {
            string newDev = "";
            bool foundGSV4 = false;

            if (e.Devices != null)
            {
                for (uint i = 0; i < e.Devices.Count; i++)
                {
                    // Known addresses are skipped before any name lookup is done.
                    if (this.mDiscoveredBTDevices.ContainsKey(e.Devices[i].Address) == false)
                    {
                        // The flag and name are declared outside the loop, so they are reset for
                        // each new device.
                        foundGSV4 = false;
                        newDev = "";
                        e.Devices[i].GetName(e.Radio, ref newDev);
                        // Any single matching fragment is enough. The loop does not stop early,
                        // but extra matches change nothing.
                        for (int k = 0; k < this.mKnownGSV4DeviceNames.Count; k++)
                        {
                            if (newDev.Contains(this.mKnownGSV4DeviceNames[k]))
                            {
                                foundGSV4 = true;
                            }
                        }
                        if (foundGSV4)
                        {
                            GSV4Interface newInterface = new GSV4Interface();
                            newInterface.Radio = e.Radio;
                            newInterface.Device = e.Devices[i];

                            // The interface is stored before the callback runs, so it is already
                            // known to CleanUp and to later discoveries when the handler sees it.
                            this.mDiscoveredBTDevices.Add(newInterface.Device.Address, newInterface);
                            this.GSV4DeviceDiscovered(this, newInterface);
                        }
                    }
                }
            }
        }

        public void CleanUp()
        {
            foreach (KeyValuePair<string, GSV4Interface> dev in mDiscoveredBTDevices) dev.Value.Disconnect();
            mWclAPI.Unload();
            mWclAPI.Dispose();
        }

    }
}
