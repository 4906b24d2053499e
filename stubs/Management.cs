// Stand-in for WMI (System.Management) on machines without it: only the members the back end calls.
// It answers the WMI classes the code asks for from this machine's own values; a value the machine doesn't have is null.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Management
{
    public class ManagementClass : IDisposable
    {
        private readonly string path;

        public ManagementClass(string path)
        {
            this.path = path;
        }

        public ManagementObjectCollection GetInstances()
        {
            return new ManagementObjectCollection(GetInstanceValues(path.ToLower()).Select(x => new ManagementObject(x)).ToList());
        }

        public void Dispose()
        {
        }

        private static IEnumerable<Dictionary<string, object>> GetInstanceValues(string className)
        {
            // A class name not matched here gives an empty collection, whereas WMI rejects an
            // unknown class with a ManagementException.
            switch (className)
            {
                case "win32_computersystemproduct":
                    yield return new Dictionary<string, object> { { "UUID", ReadFile("/sys/class/dmi/id/product_uuid")?.ToUpper() } };
                    break;
                case "win32_baseboard":
                    yield return new Dictionary<string, object> { { "SerialNumber", ReadFile("/sys/class/dmi/id/board_serial") } };
                    break;
                case "win32_bios":
                    yield return new Dictionary<string, object> { { "SerialNumber", ReadFile("/sys/class/dmi/id/product_serial") } };
                    break;
                case "win32_processor":
                    var cpuInfo = File.Exists("/proc/cpuinfo") ? File.ReadAllLines("/proc/cpuinfo") : new string[0];
                    yield return new Dictionary<string, object>
                    {
                        { "Name", CpuInfoValue(cpuInfo, "model name") },
                        { "ProcessorId", CpuInfoValue(cpuInfo, "serial") },
                        { "SystemName", Environment.MachineName }
                    };
                    break;
                case "win32_diskdrive":
                    foreach (var disk in Directory.Exists("/sys/block") ? Directory.GetDirectories("/sys/block").OrderBy(x => x) : Enumerable.Empty<string>())
                        yield return new Dictionary<string, object> { { "SerialNumber", ReadFile(Path.Combine(disk, "serial")) ?? ReadFile(Path.Combine(disk, "device", "serial")) } };
                    break;
                case "win32_networkadapterconfiguration":
                    var dnsDomain = File.Exists("/etc/resolv.conf") ? File.ReadAllLines("/etc/resolv.conf").Select(x => x.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries))
                        .Where(x => x.Length > 1 && (x[0] == "domain" || x[0] == "search")).Select(x => x[1]).FirstOrDefault() : null;
                    // DHCPServer is null for every adapter in this stub, whereas WMI fills it in
                    // for adapters that are set up by DHCP.
                    foreach (var adapter in Directory.Exists("/sys/class/net") ? Directory.GetDirectories("/sys/class/net").OrderBy(x => x) : Enumerable.Empty<string>())
                        yield return new Dictionary<string, object>
                        {
                            { "MacAddress", ReadFile(Path.Combine(adapter, "address"))?.ToUpper() },
                            { "DHCPServer", null },
                            { "DNSDomain", dnsDomain }
                        };
                    break;
            }
        }

        private static string CpuInfoValue(string[] cpuInfo, string key)
        {
            return cpuInfo.Select(x => x.Split(new[] { ':' }, 2)).Where(x => x.Length == 2 && x[0].Trim().ToLower() == key)
                .Select(x => x[1].Trim()).FirstOrDefault();
        }

        private static string ReadFile(string path)
        {
            try
            {
                var value = File.ReadAllText(path).Trim();
                return value.Length > 0 ? value : null;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> items;

        internal ManagementObjectCollection(List<ManagementObject> items)
        {
            this.items = items;
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    public class ManagementBaseObject
    {
        internal ManagementBaseObject(Dictionary<string, object> values)
        {
            Properties = new PropertyDataCollection(values.Select(x => new PropertyData(x.Key, x.Value)).ToList());
        }

        public PropertyDataCollection Properties { get; }
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(Dictionary<string, object> values) : base(values)
        {
        }
    }

    public class PropertyDataCollection : IEnumerable<PropertyData>
    {
        private readonly List<PropertyData> items;

        internal PropertyDataCollection(List<PropertyData> items)
        {
            this.items = items;
        }

        /// <summary>
        /// A property name not in the list gives null in this stub, unlike System.Management, which
        /// throws a ManagementException.
        /// </summary>
        public PropertyData this[string propertyName] => items.FirstOrDefault(x => string.Equals(x.Name, propertyName, StringComparison.OrdinalIgnoreCase));

        public IEnumerator<PropertyData> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class PropertyData
    {
        internal PropertyData(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public object Value { get; }
    }
}
