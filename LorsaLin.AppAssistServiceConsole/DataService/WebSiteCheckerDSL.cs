/*
 * Checks whether a host answers a single ICMP ping sent with Ping's default timeout.
 */
using System.Net.NetworkInformation;

namespace LorsaLin.AppAssistServiceConsole
{
    internal class WebSiteCheckerDSL
    {
        public static bool IsReachable(string hostNameOrAddress)
        {
            using var PingSender = new Ping();
            try
            {
                PingReply reply = PingSender.Send(hostNameOrAddress);
                // Any status other than Success, such as TimedOut, gives false, and so does a
                // PingException, such as one raised for a name that cannot be resolved.
                return reply != null && reply.Status == IPStatus.Success;
            }
            catch (PingException)
            {
                return false;
            }
        }

        public static bool IsConnectedToInternet()
        {
            return IsReachable("www.google.com");
        }
    }
}
