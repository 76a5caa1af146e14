// Stand-in for the WMI types of System.Management that CSystemNetInfo calls (Mono has no WMI).
// It answers the Win32_NetworkAdapterConfiguration query from System.Net.NetworkInformation:
// one object per adapter that is up and has an IPv4 address, loopback left out.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace System.Management
{
    public class ManagementObjectSearcher : IDisposable
    {
        private string _query;

        public ManagementObjectSearcher(string queryString)
        {
            _query = queryString;
        }

        public ManagementObjectCollection Get()
        {
            // Only a query naming Win32_NetworkAdapterConfiguration is answered, and the rest of
            // its text, a WHERE clause included, is ignored. In this stub any other query throws
            // NotSupportedException, where WMI would run it.
            if (_query.IndexOf("Win32_NetworkAdapterConfiguration", StringComparison.OrdinalIgnoreCase) < 0)
                throw new NotSupportedException(_query);

            List<ManagementObject> adapters = new List<ManagementObject>();
            foreach (NetworkInterface n in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (n.OperationalStatus != OperationalStatus.Up || n.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                    continue;
                IPInterfaceProperties properties = n.GetIPProperties();
                List<string> v4 = new List<string>();
                List<string> v6 = new List<string>();
                foreach (UnicastIPAddressInformation address in properties.UnicastAddresses)
                {
                    if (address.Address.AddressFamily == AddressFamily.InterNetwork)
                        v4.Add(address.Address.ToString());
                    else
                        v6.Add(address.Address.ToString());
                }
                if (v4.Count == 0)
                    continue;
                v4.AddRange(v6);

                List<string> gateways = new List<string>();
                foreach (GatewayIPAddressInformation gateway in properties.GatewayAddresses)
                    gateways.Add(gateway.Address.ToString());

                ManagementObject mo = new ManagementObject();
                mo.Properties.Add(new PropertyData("IPAddress", v4.ToArray()));
                mo.Properties.Add(new PropertyData("DefaultIPGateway", gateways.Count > 0 ? gateways.ToArray() : null));
                adapters.Add(mo);
            }
            return new ManagementObjectCollection(adapters);
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private List<ManagementObject> _objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            _objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return _objects.GetEnumerator();
        }

        public void Dispose()
        {
            _objects.Clear();
        }
    }

    public class ManagementObject : IDisposable
    {
        private PropertyDataCollection _properties = new PropertyDataCollection();

        public PropertyDataCollection Properties
        {
            get { return _properties; }
        }

        // Nothing native is held here, so there is nothing to release.
        public void Dispose()
        {
        }
    }

    public class PropertyDataCollection
    {
        private Dictionary<string, PropertyData> _properties = new Dictionary<string, PropertyData>(StringComparer.OrdinalIgnoreCase);

        internal void Add(PropertyData property)
        {
            _properties[property.Name] = property;
        }

        public PropertyData this[string propertyName]
        {
            // In this stub a name other than IPAddress or DefaultIPGateway throws
            // KeyNotFoundException, whereas WMI's object has many more properties and throws
            // ManagementException for a name it lacks.
            get { return _properties[propertyName]; }
        }
    }

    public class PropertyData
    {
        private string _name;
        private object _value;

        internal PropertyData(string name, object value)
        {
            _name = name;
            _value = value;
        }

        public string Name
        {
            get { return _name; }
        }

        // The adapter's own properties: none is inherited from a parent class.
        public bool IsLocal
        {
            get { return true; }
        }

        public bool IsArray
        {
            get { return _value is Array; }
        }

        public object Value
        {
            get { return _value; }
        }
    }
}
