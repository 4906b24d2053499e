/*
 * Reports the machine's IPv4 address as text by resolving its own host name through DNS. Any
 * failure, and the absence of any IPv4 address, ends as an empty string rather than an exception.
 */
using LorsaLin.AppAssistShared;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;

namespace LorsaLin.AppAssistServiceConsole
{
    internal sealed class IpAddressDSL : BaseDSL
    {
        internal IpAddressDSL(Helper_ILogger helper_Logger) : base(helper_Logger) { }
        public string GetMyIpAddress()
        {
            try
            {
                return GetLocalIPAddress() ?? string.Empty;
            }
            catch (Exception)
            {
            }

            return string.Empty;
        }

        private static readonly HttpClient httpClient = new HttpClient() { Timeout = TimeSpan.FromSeconds(5) };

        private string GetInternetIpAddress()
        {
            try
            {
                var response = httpClient.GetAsync("http://icanhazip.com").Result;
                if (response == null || response.StatusCode != HttpStatusCode.OK)
                {
                    return string.Empty;
                }

                var ipAddressString = response.Content.ReadAsStringAsync().Result;
                if (!string.IsNullOrEmpty(ipAddressString))
                {
                    ipAddressString = ipAddressString.Replace("\r\n", "").Replace("\n", "");
                    if (IPAddress.TryParse(ipAddressString, out var _))
                    {
                        return ipAddressString;
                    }
                }
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Returns null on any DNS failure or when no IPv4 entry exists; GetMyIpAddress turns that
        /// null into an empty string.
        /// </summary>
        private string GetLocalIPAddress()
        {
            try
            {
                var host = Dns.GetHostName();
                var hostEntry = Dns.GetHostEntry(host);
                // Takes the first InterNetwork (IPv4) entry in the order DNS returns them,
                // skipping any IPv6 entries listed before it.
                return hostEntry.AddressList.FirstOrDefault(x => x.AddressFamily == AddressFamily.InterNetwork)?.ToString();
            }
            catch (Exception)
            {
            }

            return null;
        }
    }
}
