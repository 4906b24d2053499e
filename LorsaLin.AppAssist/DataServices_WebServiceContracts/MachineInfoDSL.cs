/*
 * Gathers hardware, network and account identifiers of the local machine into a MachineInfo
 * object, which can also be returned as an encrypted JSON string. Get fills one shared instance
 * from eight parallel tasks, each writing its own properties. It waits for all of them, then adds
 * version and silent-print settings from configurationDSL. Two WMI helpers read named properties
 * from a management class's instances: one keeps the first value for each name, and the other
 * keeps a list per instance that is used to build network adapter records. Unusable values are
 * replaced, and all-zero MAC addresses are dropped.
 */
using LorsaLin.AppAssist.Entities;
using LorsaLin.AppAssistShared;
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Security.Principal;
using System.Threading.Tasks;

namespace LorsaLin.AppAssist
{
    public class MachineInfoDSL : BaseDSL
    {
        public MachineInfoDSL()
            : base("MachineInfo")
        {
        }

        public Entities.MachineInfo Get()
        {
            Entities.MachineInfo machineInfo = new Entities.MachineInfo
            {
                MachineName = Environment.MachineName,
                UserDomainName = Environment.UserDomainName,
                UserName = Environment.UserName
            };

            // No two tasks write the same property, and task03 reads only the AccountDomainSid it
            // set itself, so no locking on machineInfo is needed.
            Task task01 = Task.Run(() => 
            {
                machineInfo.IPAddress = HttpRequestDSL.GetMyIPAddress();
            });

            Task task02 = Task.Run(() =>
            {
                machineInfo.DeviceId = GetDeviceId();
            });

            Task task03 = Task.Run(() =>
            {
                machineInfo.AccountDomainSid = GetComputerSid();

                Dictionary<string, string> propertyValues = GetWin32_ObjectPropertyValue("Win32_BaseBoard", new string[] { "SerialNumber" });
                machineInfo.MotherBoardSerialNumber = propertyValues.ContainsKey("SerialNumber") ? propertyValues["SerialNumber"] : "";

                // The board serial is rejected if it is blank, has an inner space after trimming,
                // or contains no digit. For example, "N/A" or "AB 12" is replaced by the account
                // domain SID.
                if (string.IsNullOrWhiteSpace(machineInfo.MotherBoardSerialNumber) || machineInfo.MotherBoardSerialNumber.Trim().Contains(" ") ||
                    !machineInfo.MotherBoardSerialNumber.Any(x => char.IsNumber(x)))
                {
                    machineInfo.MotherBoardSerialNumber = machineInfo.AccountDomainSid;
                }
            });

            Task task04 = Task.Run(() =>
            {
                Dictionary<string, string> propertyValues = GetWin32_ObjectPropertyValue("win32_processor", new string[] { "Name", "ProcessorId", "SystemName" });
                machineInfo.ProcessorName = propertyValues.ContainsKey("Name") ? propertyValues["Name"] : "";
                machineInfo.ProcessorId = propertyValues.ContainsKey("ProcessorId") ? propertyValues["ProcessorId"] : "";
                machineInfo.SystemName = propertyValues.ContainsKey("SystemName") ? propertyValues["SystemName"] : "";
            });

            Task task05 = Task.Run(() =>
            {
                Dictionary<string, string> propertyValues = GetWin32_ObjectPropertyValue("Win32_ComputerSystemProduct", new string[] { "UUID" });
                machineInfo.UUID = propertyValues.ContainsKey("UUID") ? propertyValues["UUID"] : "";
                if (!string.IsNullOrWhiteSpace(machineInfo.UUID))
                {
                    // A UUID made only of '-' and 'F' characters, such as "FFFF-FFFF", is treated
                    // as absent and stored as empty.
                    if (machineInfo.UUID.All(x => x == '-' || x == 'F'))
                    {
                        machineInfo.UUID = string.Empty;
                    }
                }
            });

            Task task06 = Task.Run(() =>
            {
                Dictionary<string, string> propertyValues = GetWin32_ObjectPropertyValue("win32_DiskDrive", new string[] { "SerialNumber" });
                machineInfo.DiskDriveSerial = propertyValues.ContainsKey("SerialNumber") ? propertyValues["SerialNumber"] : "";
            });

            Task task07 = Task.Run(() =>
            {
                Dictionary<string, string> propertyValues = GetWin32_ObjectPropertyValue("win32_Bios", new string[] { "SerialNumber" });
                machineInfo.BiosSerial = propertyValues.ContainsKey("SerialNumber") ? propertyValues["SerialNumber"] : "";
            });

            Task task08 = Task.Run(() =>
            {
                List<NetworkAdapterConfiguration> networkAdapterConfigurations = GetNetworkAdapterConfigurations();

                // MAC addresses from every adapter configuration are trimmed, de-duplicated and
                // joined with commas, then FilterMacAddress removes all-zero entries.
                string macAddresses = string.Join(",", networkAdapterConfigurations.Where(x => !string.IsNullOrWhiteSpace(x.MacAddress)).
                    Select(x => x.MacAddress.Trim()).Distinct());

                machineInfo.MacAddress = FilterMacAddress(macAddresses);
            });

            // Wait rethrows any task failure inside an AggregateException. A single failing
            // source, such as GetDeviceId or the SID lookup, therefore fails the whole Get.
            Task.WhenAll(new[] { task01, task02, task03, task04, task05, task06, task07, task08 }).Wait();

            machineInfo.Version = configurationDSL.GetVersion();
            machineInfo.SilentPrintIsEnabled = configurationDSL.GetSilentPrintIsEnabled();

            return machineInfo;
        }

        /// <summary>
        /// Serializes the complete Get result with Json.NET and passes it to Helper_AesEncryptor
        /// together with the two fixed key and IV strings.
        /// </summary>
        public string GetMachineInfoEncrypted()
        {
            Entities.MachineInfo machineInfo = Get();
            if (machineInfo != null)
            {
                return Helper_AesEncryptor.Encrypt(Newtonsoft.Json.JsonConvert.SerializeObject(machineInfo), "<encryption-key>", "<encryption-iv>!");
            }
            return null;
        }

        /// <summary>
        /// Returns one list per WMI instance, holding only the properties whose names match
        /// propertiesName case-insensitively. Instances with no match are skipped, so a null or
        /// empty name list yields an empty result.
        /// </summary>
        private List<List<PropertyData>> GetWin32_ObjectProperties(string classPath, List<string> propertiesName)
        {
            List<List<PropertyData>> items = new List<List<PropertyData>>();
            using (ManagementClass managementClass = new ManagementClass(classPath))
            {
                if (managementClass != null)
                {
                    Console.WriteLine("******************************************************************");
                    using (ManagementObjectCollection managementObjectCollection = managementClass.GetInstances())
                    {
                        foreach (ManagementObject managementObject in managementObjectCollection)
                        {
                            var propertyDataList = new List<PropertyData>();
                            foreach (var propertyData in managementObject.Properties)
                            {
                                if (propertiesName != null && propertiesName.Count > 0)
                                {
                                    if (propertiesName.Select(p => p.ToLower().Trim()).Contains(propertyData.Name.ToLower()))
                                    {
                                        propertyDataList.Add(propertyData);
                                    }
                                }
                            }
                            if (propertyDataList.Count > 0)
                            {
                                items.Add(propertyDataList);
                            }
                        }
                    }
                }
            }
            return items;
        }

        /// <summary>
        /// Keeps a single value per requested name and returns once every distinct name has one.
        /// With several instances, such as two disks, the first instance to supply a property wins.
        /// The caller's spelling of each name becomes the key, and a WMI null is stored as a null
        /// string. If nothing matches, the dictionary is empty and callers fall back to "".
        /// </summary>
        private Dictionary<string, string> GetWin32_ObjectPropertyValue(string classPath, string[] propertiesName)
        {
            Dictionary<string, string> items = new Dictionary<string, string>();

            if (propertiesName != null && propertiesName.Count() > 0)
            {
                using (ManagementClass managementClass = new ManagementClass(classPath))
                {
                    if (managementClass != null)
                    {
                        Console.WriteLine("******************************************************************");
                        using (ManagementObjectCollection managementObjectCollection = managementClass.GetInstances())
                        {
                            foreach (ManagementObject managementObject in managementObjectCollection)
                            {
                                foreach (var propertyData in managementObject.Properties)
                                {
                                    // The count is checked before each property, so the method
                                    // stops early once all names are filled instead of walking the
                                    // remaining instances.
                                    if (items.Count == propertiesName.Distinct().Count())
                                    {
                                        return items;
                                    }

                                    var propertyName = propertiesName.FirstOrDefault(x => x.Trim().ToLower() == propertyData.Name.ToLower());
                                    if (propertyName != null)
                                    {
                                        items.Add(propertyName, propertyData.Value != null ? propertyData.Value.ToString().Trim() : null);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return items;
        }

        /// <summary>
        /// SingleOrDefault returns null when the name is absent, and the method also returns null
        /// when the value is null. It throws if two properties share the name case-insensitively.
        /// </summary>
        private string GetPropertyDataValue(List<PropertyData> propertyDataList, string propertyName)
        {
            var propertyData = propertyDataList.SingleOrDefault(p => p.Name.ToLower() == propertyName.ToLower());
            if (propertyData == null || propertyData.Value == null)
            {
                return null;
            }
            return propertyData.Value.ToString();
        }

        private List<string> GetMacAddresses()
        {
            long maxSpeed = -1;
            var macAddresses = new List<string>();
            foreach (var currentNetworkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (currentNetworkInterface.OperationalStatus == OperationalStatus.Up && currentNetworkInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                {
                    string macAddress = currentNetworkInterface.GetPhysicalAddress().ToString();

                    if (currentNetworkInterface.Speed > maxSpeed && !string.IsNullOrEmpty(macAddress) && macAddress.Length >= 12)
                    {
                        if (!macAddress.Contains(":"))
                        {
                            macAddress = string.Join(":", Enumerable.Range(0, 6).Select(i => macAddress.Substring(i * 2, 2)));
                        }
                        macAddresses.Add(macAddress);
                    }
                }
            }
            return macAddresses;
        }

        /// <summary>
        /// Creates adapter records only for configurations with a non-blank MacAddress, and keeps
        /// each one's DHCP server and DNS domain alongside it.
        /// </summary>
        private List<NetworkAdapterConfiguration> GetNetworkAdapterConfigurations()
        {
            var items = new List<NetworkAdapterConfiguration>();

            List<List<PropertyData>> propertiesList = GetWin32_ObjectProperties("Win32_NetworkAdapterConfiguration", new List<string>() { "DHCPServer", "DNSDomain", "MacAddress" });
            if (propertiesList != null && propertiesList.Count > 0)
            {
                foreach (var properties in propertiesList)
                {
                    string macAddress = GetPropertyDataValue(properties, "MacAddress");
                    if (!string.IsNullOrWhiteSpace(macAddress))
                    {
                        items.Add(new NetworkAdapterConfiguration()
                        {
                            DHCPServer = GetPropertyDataValue(properties, "DHCPServer"),
                            DNSDomain = GetPropertyDataValue(properties, "DNSDomain"),
                            MacAddress = macAddress
                        });
                    }
                }
            }
            return items;
        }

        /// <summary>
        /// Reads the objectSID of the first child of the WinNT computer entry and returns that
        /// SID's account domain part. First throws when the entry has no children, which fails
        /// task03.
        /// </summary>
        private string GetComputerSid()
        {
            using var computerDirectoryEntry = new DirectoryEntry(string.Format("WinNT://{0},Computer", Environment.MachineName));
            using var firstChild = computerDirectoryEntry.Children.Cast<DirectoryEntry>().First();
            var computerSid = new SecurityIdentifier((byte[])firstChild.InvokeGet("objectSID"), 0);
            return computerSid.AccountDomainSid.Value;
        }

        private string FilterMacAddress(string macAddress)
        {
            if (string.IsNullOrWhiteSpace(macAddress)) return macAddress;
            // Splits on commas, drops empty pieces, both spellings of the all-zero address and
            // duplicates. For example, "00:00:00:00:00:00,AA:BB:CC:DD:EE:FF,AA:BB:CC:DD:EE:FF"
            // becomes "AA:BB:CC:DD:EE:FF".
            IEnumerable<string> items = macAddress.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            items = items.Where(x => x != "0:0:0:0:0:0" && x != "00:00:00:00:00:00").Distinct();
            return string.Join(",", items);
        }

        private string GetDeviceId()
        {
            // Takes the first item ConsoleServiceDSL returns for the GetDeviceId operation. A null
            // or empty reply throws, which fails the whole Get through task02.
            var items = ConsoleServiceDSL.Instance.Get(Enums.ServiceConsoleOperation.GetDeviceId);
            if (items == null || items.Count == 0)
            {
                throw new ApplicationException("An error occurred while getting DeviceId");
            }
            return items[0];
        }
    }
}
