/*
 * Reports on the local machine's network in two independent ways: the address of a connected
 * adapter, read through WMI adapter configurations, and the kind of adapter that is up, read from
 * the .NET NetworkInterface list. Both static methods first check GetIsNetworkAvailable and return
 * null or NONE when no network is reported. They share no state.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Management;
using System.Collections;

namespace was.network
{
	public enum NetworkAdaptorTypes
    {
        UNKNOWN,
        ETHERNET,
        WIRELESS,
        MODEM,
        LOOPBACK,
        OTHER,
        NONE
    }

	public class CSystemNetInfo
	{
		/// <summary>
		/// Returns the chosen adapter address as four bytes, or null when the network is
		/// unavailable, no adapter qualifies, or any step throws.
		/// </summary>
		public static byte[] IPAddress()
		{

			if (!NetworkInterface.GetIsNetworkAvailable())
				return null;

			try
			{								
				string ip_str = "";
				ArrayList addresses = new ArrayList(5);
				string query = "SELECT IPAddress,DefaultIPGateway from Win32_NetworkAdapterConfiguration WHERE IPEnabled=true";
				ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);
				ManagementObjectCollection moc = searcher.Get();				
				foreach (ManagementObject mo in moc)
				{
					PropertyData ipAddress = mo.Properties["IPAddress"];
					PropertyData defaultIPGateway = mo.Properties["DefaultIPGateway"];					
					// Only adapters with a non-null DefaultIPGateway are considered, so adapters
					// without a gateway are skipped even when IP is enabled.
					if (ipAddress.IsLocal && defaultIPGateway.Value != null )
					{
						if (ipAddress.IsArray)
						{
							string[] adapterAddresses = (string[])ipAddress.Value;
							for (int x = 0; x <= adapterAddresses.GetUpperBound(0); x++)
							{
								addresses.Add(adapterAddresses[x]); 
							}
                         	// addresses accumulates across every matching adapter and is never cleared,
                         	// so addresses[0] stays the first address of the first adapter with a
                         	// gateway, even if later adapters match.
                         	if( addresses.Count > 0 ) 
								ip_str = (string)addresses[0];
                            
						}
						else
						{
							// A non-array value is taken whole and replaces any address chosen
							// from an earlier adapter.
							ip_str = ipAddress.Value.ToString();
						}
					}
					// Each ManagementObject is disposed after its properties are read, and the
					// collection and searcher are disposed once the loop ends.
					mo.Dispose();
				}
				moc.Dispose();
				searcher.Dispose();

				if (ip_str != "")
				{
					string[] s = ip_str.Split('.');
					byte[] buf = new byte[4];
					buf[0] = Convert.ToByte(s[0]);
					buf[1] = Convert.ToByte(s[1]);
					buf[2] = Convert.ToByte(s[2]);
					buf[3] = Convert.ToByte(s[3]);
					return (buf);
				}
				return null;
			}
			catch(Exception)
			{
				// don't care
			}
			return null;
		}

		public static NetworkAdaptorTypes GetConnectedAdaptortype()
		{
			if (!NetworkInterface.GetIsNetworkAvailable())
				return NetworkAdaptorTypes.NONE;

			// netType stays NONE unless some interface passes the filter, and each passing
			// interface overwrites it, so the last matching interface in enumeration order decides
			// the result.
			NetworkAdaptorTypes netType = NetworkAdaptorTypes.NONE;

            NetworkInterface[] interfaces = NetworkInterface.GetAllNetworkInterfaces();

            foreach (NetworkInterface n in interfaces)
            {
                // Find the network interface which is up and is neither loopback nor tunnel.
                if (n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback && n.NetworkInterfaceType != NetworkInterfaceType.Tunnel)
                {
                    switch(n.NetworkInterfaceType)
                    {
                        case NetworkInterfaceType.Unknown:
                            netType=NetworkAdaptorTypes.UNKNOWN;
                            break;
                        case NetworkInterfaceType.Ethernet:
                        case NetworkInterfaceType.Ethernet3Megabit:
                        case NetworkInterfaceType.FastEthernetT:
                        case NetworkInterfaceType.FastEthernetFx:
                        case NetworkInterfaceType.GigabitEthernet:
                            netType = NetworkAdaptorTypes.ETHERNET;
                            break;
                        case NetworkInterfaceType.Wireless80211:
                            netType = NetworkAdaptorTypes.WIRELESS;
                            break;
                        case NetworkInterfaceType.GenericModem:
                        case NetworkInterfaceType.Ppp:
                            netType = NetworkAdaptorTypes.MODEM;
                            break;
                        // Any interface type not listed above, for example TokenRing or Atm, is
                        // reported as OTHER.
                        default:
                            netType = NetworkAdaptorTypes.OTHER;
                            break;
                    }                    
                    
                }
            }
            return netType;
		}
	}
}
