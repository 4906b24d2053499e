/*
 * Blocking HTTP GET helper that reuses one shared HttpClient, so the seven-minute timeout applies
 * to every call.
 */
using System;
using System.Net.Http;

namespace LorsaLin.AppAssistClient
{
    internal class HttpClientDSL
    {
        private static readonly HttpClient httpClient = new HttpClient()
        {
            Timeout = TimeSpan.FromMinutes(7)
        };

        /// <summary>
        /// Blocks on the request. A 2xx status returns the body text and any other status returns
        /// null, while transport errors throw through Result.
        /// </summary>
        public static string Get(string url)
        {
            using (var response = httpClient.GetAsync(url).Result)
            {
                if (response != null && response.IsSuccessStatusCode)
                {
                    return response.Content.ReadAsStringAsync().Result;
                }

                return null;
            }
        }

    }
}
