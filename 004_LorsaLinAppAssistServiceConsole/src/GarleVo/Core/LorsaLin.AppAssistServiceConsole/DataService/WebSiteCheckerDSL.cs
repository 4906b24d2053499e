using System.Net.NetworkInformation;

namespace LorsaLin.AppAssistServiceConsole
{
    internal class WebSiteCheckerDSL
    {
        public static bool IsReachable(string hostNameOrAddress)
        {
            using var PingSender = new Ping();
            PingReply reply = PingSender.Send(hostNameOrAddress);
            return reply != null && reply.Status == IPStatus.Success;
        }

        public static bool IsConnectedToInternet()
        {
            using var PingSender = new Ping();
            PingReply reply = PingSender.Send("www.google.com");
            return reply != null && reply.Status == IPStatus.Success;
        }
    }
}
