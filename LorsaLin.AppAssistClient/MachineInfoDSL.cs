/*
 * Reads this machine's device identifier from a local HTTP endpoint on port 40600 and unwraps it
 * from a JSON envelope.
 */
using Newtonsoft.Json;
using LorsaLin.AppAssist.Entities;

namespace LorsaLin.AppAssistClient
{
    internal sealed class MachineInfoDSL
    {
        private const string MachineInfoUrl = "http://localhost:40600/appassist/GetMachineInfo";

        public static string GetDeviceId()
        {
            var machineInfo = GetMachineInfo();
            return machineInfo?.DeviceId;
        }

        /// <summary>
        /// Returns null when the request fails with a status or returns an empty body.
        /// </summary>
        private static MachineInfo GetMachineInfo()
        {
            var httpResponse = HttpClientDSL.Get(MachineInfoUrl);
            if (string.IsNullOrEmpty(httpResponse))
            {
                return null;
            }

            // The body is a JSON string literal whose text is itself JSON. It is decoded once to
            // get that text, then again into the envelope.
            httpResponse = JsonConvert.DeserializeObject<string>(httpResponse);

            return JsonConvert.DeserializeObject<ResponseEntityInfo<MachineInfo>>(httpResponse)?.Entity;
        }
    }
}
