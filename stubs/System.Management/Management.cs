// Stand-in for WMI (Windows Management Instrumentation, a Windows service): Win32_NetworkAdapterConfiguration over this machine's adapters; method calls change only the stand-in's own record file.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ObjectGetOptions
    {
    }

    public class InvokeMethodOptions
    {
    }

    public class ManagementBaseObject
    {
        internal Dictionary<string, object> m_dictProps = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public object this[string propertyName]
        {
            get { return GetPropertyValue(propertyName); }
            set { m_dictProps[propertyName] = value; }
        }

        /// <summary>
        /// A property that was never set gives null here, while System.Management's
        /// GetPropertyValue throws a ManagementException ("Not found") for a name the class does
        /// not have.
        /// </summary>
        public object GetPropertyValue(string propertyName)
        {
            object value;
            m_dictProps.TryGetValue(propertyName, out value);
            return value;
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        // The record of changed settings, per adapter Index: "index<TAB>property<TAB>values..." a line.
        private static string m_strRecordFile => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "System.Management.Win32_NetworkAdapterConfiguration.txt");
        private static Dictionary<string, string[]> m_dictMethodParams = new Dictionary<string, string[]>
        {
            { "EnableStatic", new string[] { "IPAddress", "SubnetMask" } },
            { "SetGateways", new string[] { "DefaultIPGateway", "GatewayCostMetric" } },
            { "SetDNSServerSearchOrder", new string[] { "DNSServerSearchOrder" } },
            { "EnableDHCP", new string[0] },
            { "ReleaseDHCPLease", new string[0] },
            { "RenewDHCPLease", new string[0] }
        };

        internal ManagementObject()
        {
        }

        // path: "Win32_NetworkAdapterConfiguration.INDEX=n"
        public ManagementObject(string path)
        {
            uint index = uint.Parse(path.Substring(path.IndexOf('=') + 1));
            ManagementObject adapter = Adapters().FirstOrDefault(a => (uint)a["Index"] == index);
            if (adapter == null) throw new ArgumentException("Not found", "path");
            m_dictProps = adapter.m_dictProps;
        }

        /// <summary>
        /// scopeString and options are ignored, so every object comes from this machine, unlike
        /// System.Management, which connects to the machine and namespace that the scope names.
        /// </summary>
        public ManagementObject(string scopeString, string pathString, ObjectGetOptions options) : this(pathString)
        {
        }

        public ManagementBaseObject GetMethodParameters(string methodName)
        {
            ManagementBaseObject inParams = new ManagementBaseObject();
            foreach (string name in m_dictMethodParams[methodName]) inParams[name] = null;
            return inParams;
        }

        public object InvokeMethod(string methodName, object[] args)
        {
            ManagementBaseObject inParams = GetMethodParameters(methodName);
            for (int i = 0; args != null && i < args.Length; i++) inParams[m_dictMethodParams[methodName][i]] = args[i];
            return Invoke(methodName, inParams);
        }

        public ManagementBaseObject InvokeMethod(string methodName, ManagementBaseObject inParameters, InvokeMethodOptions options)
        {
            ManagementBaseObject outParams = new ManagementBaseObject();
            outParams["ReturnValue"] = Invoke(methodName, inParameters ?? GetMethodParameters(methodName));
            return outParams;
        }

        // Returns WMI's codes: 0 done, 70 invalid IP address, 100 DHCP not enabled on adapter.
        private uint Invoke(string methodName, ManagementBaseObject inParams)
        {
            IPAddress ip;
            if (inParams.m_dictProps.Values.OfType<string[]>().Any(a => a.Any(s => !IPAddress.TryParse(s, out ip)))) return 70;
            uint index = (uint)this["Index"];
            Dictionary<uint, Dictionary<string, object>> records = ReadRecords();
            if (!records.ContainsKey(index)) records[index] = new Dictionary<string, object>();
            Dictionary<string, object> record = records[index];
            bool dhcp = (bool)new ManagementObject("INDEX=" + index)["DHCPEnabled"];
            switch (methodName)
            {
                case "EnableStatic":
                    record["IPAddress"] = inParams["IPAddress"];
                    record["IPSubnet"] = inParams["SubnetMask"];
                    record["DHCPEnabled"] = false;
                    break;
                case "SetGateways":
                case "SetDNSServerSearchOrder":
                    string name = m_dictMethodParams[methodName][0];
                    record[name] = inParams[name];
                    break;
                case "ReleaseDHCPLease":
                    if (!dhcp) return 100;
                    record["IPAddress"] = record["IPSubnet"] = new string[] { "0.0.0.0" };
                    record["DefaultIPGateway"] = null;
                    break;
                default:
                    // EnableDHCP and RenewDHCPLease: the adapter takes again what this machine's network gives it.
                    if (methodName == "RenewDHCPLease" && !dhcp) return 100;
                    record.Remove("IPAddress");
                    record.Remove("IPSubnet");
                    record.Remove("DefaultIPGateway");
                    record["DHCPEnabled"] = true;
                    break;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(m_strRecordFile));
            File.WriteAllLines(m_strRecordFile, from r in records from p in r.Value select r.Key + "\t" + p.Key + "\t" + (p.Value is string[] ? string.Join("\t", (string[])p.Value) : p.Value));
            return 0;
        }

        private static Dictionary<uint, Dictionary<string, object>> ReadRecords()
        {
            Dictionary<uint, Dictionary<string, object>> records = new Dictionary<uint, Dictionary<string, object>>();
            if (!File.Exists(m_strRecordFile)) return records;
            foreach (string line in File.ReadAllLines(m_strRecordFile))
            {
                string[] fields = line.Split('\t');
                uint index = uint.Parse(fields[0]);
                if (!records.ContainsKey(index)) records[index] = new Dictionary<string, object>();
                records[index][fields[1]] = fields[1] == "DHCPEnabled" ? (object)bool.Parse(fields[2]) : fields[2].Length == 0 ? null : fields.Skip(2).ToArray();
            }
            return records;
        }

        // Every adapter with a hardware address, as WMI shows it (IPv4 settings), overlaid with the record.
        internal static List<ManagementObject> Adapters()
        {
            Dictionary<uint, Dictionary<string, object>> records = ReadRecords();
            List<ManagementObject> adapters = new List<ManagementObject>();
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                string mac = nic.GetPhysicalAddress().ToString();
                // Adapters with no hardware address are skipped here, while WMI lists them too,
                // with a null MACAddress.
                if (mac.Length == 0) continue;
                IPInterfaceProperties props = nic.GetIPProperties();
                IPv4InterfaceProperties v4 = props.GetIPv4Properties();
                UnicastIPAddressInformation[] unicast = props.UnicastAddresses.Where(u => u.Address.AddressFamily == AddressFamily.InterNetwork).ToArray();
                ManagementObject adapter = new ManagementObject();
                // Index is filled from the IPv4 interface index; in WMI that number is
                // InterfaceIndex, and Win32_NetworkAdapterConfiguration.Index is a separate
                // adapter number.
                adapter["Index"] = (uint)v4.Index;
                adapter["MACAddress"] = Regex.Replace(mac, "..(?!$)", "$0:");
                adapter["IPEnabled"] = nic.Supports(NetworkInterfaceComponent.IPv4);
                adapter["DHCPEnabled"] = v4.IsDhcpEnabled;
                adapter["IPAddress"] = Strings(unicast.Select(u => u.Address));
                adapter["IPSubnet"] = Strings(unicast.Select(u => u.IPv4Mask));
                adapter["DefaultIPGateway"] = Strings(props.GatewayAddresses.Select(g => g.Address));
                adapter["DNSServerSearchOrder"] = Strings(props.DnsAddresses);
                Dictionary<string, object> record;
                if (records.TryGetValue((uint)v4.Index, out record))
                {
                    foreach (KeyValuePair<string, object> p in record) adapter[p.Key] = p.Value;
                }
                adapters.Add(adapter);
            }
            return adapters;
        }

        // WMI gives null, not an empty array, for a list with no entries.
        private static string[] Strings(IEnumerable<IPAddress> addresses)
        {
            string[] strings = addresses.Select(a => a.ToString()).ToArray();
            return strings.Length == 0 ? null : strings;
        }
    }

    public class ManagementObjectSearcher
    {
        private string m_strQuery;

        // queryString: "Select * from Win32_NetworkAdapterConfiguration [where Property=Value]", the only class here.
        public ManagementObjectSearcher(string queryString)
        {
            m_strQuery = queryString;
        }

        public ManagementObjectCollection Get()
        {
            IEnumerable<ManagementObject> adapters = ManagementObject.Adapters();
            Match where = Regex.Match(m_strQuery, @"\bwhere\s+(\w+)\s*=\s*'?(\w+)'?", RegexOptions.IgnoreCase);
            // Only the first Property=Value pair after where is applied, its value limited to word
            // characters and compared as a case-insensitive string, whereas WMI evaluates the
            // whole WQL condition.
            if (where.Success) adapters = adapters.Where(a => string.Equals(Convert.ToString(a[where.Groups[1].Value]), where.Groups[2].Value, StringComparison.OrdinalIgnoreCase));
            return new ManagementObjectCollection(adapters.ToList());
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private List<ManagementObject> m_listObjects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            m_listObjects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return m_listObjects.GetEnumerator();
        }
    }
}
