/*
 * Plain data holders describing a host computer (version, network, Windows account and hardware
 * identifiers), plus a separate record of network adapter settings.
 */
using System;

namespace LorsaLin.AppAssist.Entities
{
    public class MachineInfo
    {
        public MachineInfo()
        {
            // Stamped with local time at construction; any later assignment replaces it.
            CreationDateTime = DateTime.Now;
        }


        public DateTime CreationDateTime { get; set; }

        public string Version { get; set; }

        #region Network

        public string MacAddress { get; set; }

        public string IPAddress { get; set; }

        #endregion

        #region Window

        public string MachineName { get; set; }

        public string UserDomainName { get; set; }

        public string UserName { get; set; }

        public string ProcessorName { get; set; }

        public string SystemName { get; set; }

        public string AccountDomainSid { get; set; }

        public string DeviceId { get; set; }

        #endregion Window

        #region Hardware

        public string UUID { get; set; }

        public string DiskDriveSerial { get; set; }

        public string BiosSerial { get; set; }

        public string MotherBoardSerialNumber { get; set; }

        public string ProcessorId { get; set; }

        #endregion Hardware
        
        public bool SilentPrintIsEnabled { get; set; }
    }

    /// <summary>
    /// Stands apart from MachineInfo here and carries an adapter's DHCP server, DNS domain and MAC
    /// address as text.
    /// </summary>
    public class NetworkAdapterConfiguration
    {
        public string DHCPServer { get; set; }

        public string DNSDomain { get; set; }

        public string MacAddress { get; set; }
    }
}
