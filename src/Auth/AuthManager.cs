/*
 * Sends the player's faction choice to the auth server and turns the reply into a FactionResult
 * instead of throwing. The base URL comes from PlayerPrefs "sc_auth_url", with localhost:7800 as
 * the fallback, and the token goes in a Bearer header. One shared HttpClient with a 10-second
 * timeout serves every call. HTTP errors, network failures, timeouts and parse errors all end in
 * Success = false with a message.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

namespace GarveVan.Auth
{
    /// <summary>
    /// Aufrufe an den Auth-Server (Basis-URL aus PlayerPrefs "sc_auth_url").
    /// </summary>
    public static class AuthManager
    {
        /// <summary>
        /// A single static client is reused for every request. Its 10-second timeout surfaces as an
        /// exception that the catch below turns into a failed result.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };

        public class FactionResult
        {
            public bool Success;
            public string Error;
            public string HomeSector;
        }

        [Serializable]
        private class FactionRequest { public int factionId; }

        [Serializable]
        private class FactionResponse { public string homeSector = ""; public string error = ""; }

        /// <summary>
        /// Speichert die Fraktionswahl des Spielers; die Antwort nennt den Heimatsektor.
        /// </summary>
        public static async Task<FactionResult> SetFactionAsync(string token, int factionId)
        {
            string url = PlayerPrefs.GetString("sc_auth_url", "http://localhost:7800") + "/player/faction";
            string body = JsonUtility.ToJson(new FactionRequest { factionId = factionId });

            try
            {
                using var request = new HttpRequestMessage(HttpMethod.Post, url)
                {
                    Content = new StringContent(body, Encoding.UTF8, "application/json")
                };
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

                using var response = await Client.SendAsync(request);
                string text = await response.Content.ReadAsStringAsync();
                // A null parse result is replaced by an empty response, so homeSector and error
                // read as empty strings rather than null.
                var dto = JsonUtility.FromJson<FactionResponse>(text) ?? new FactionResponse();

                // The status code decides success, not the body. For example, a 403 reply with
                // error "x" becomes the message "HTTP 403: x".
                if (!response.IsSuccessStatusCode)
                    return new FactionResult { Success = false, Error = $"HTTP {(int)response.StatusCode}: {dto.error}" };

                return new FactionResult { Success = true, HomeSector = dto.homeSector };
            }
            catch (Exception ex)
            {
                // Any exception lands here as a failed result, whether from the send, the timeout,
                // reading the body or JsonUtility parsing.
                return new FactionResult { Success = false, Error = ex.Message };
            }
        }
    }
}
