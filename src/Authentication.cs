/*
 * Signs the account in against the sign-in service and keeps the access token and group list it
 * answers, for SdkProvider and SdkDevice. Groups starts empty, so every group check refuses before
 * a sign-in succeeds; a refused sign-in leaves both as they were.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Serilog;

namespace EltaZa.LaunchMonitor
{
    internal static class Authentication
    {
        private const string AuthenticateUrl = "https://launch-api.example/api/v1/authenticate";

        internal static string AccessToken { get; private set; }

        internal static List<string> Groups { get; private set; } = new List<string>();

        internal static async Task Authenticate(string accountId, string accountKey)
        {
            using (var httpClient = new HttpClient())
            {
                var body = JsonSerializer.Serialize(new { accountId, accountKey });
                var response = await httpClient.PostAsync(AuthenticateUrl, new StringContent(body, Encoding.UTF8, "application/json"));

                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    Log.Error("Account {accountId} was refused", accountId);
                    throw new NotAuthorizedException("Account id or key not accepted");
                }

                response.EnsureSuccessStatusCode();

                using (var answer = JsonDocument.Parse(await response.Content.ReadAsStringAsync()))
                {
                    var groups = answer.RootElement.GetProperty("groups").EnumerateArray().Select(g => g.GetString()).ToList();
                    AccessToken = answer.RootElement.GetProperty("accessToken").GetString();
                    Groups = groups;
                }

                Log.Information("Account {accountId} signed in, groups {groups}", accountId, Groups);
            }
        }
    }
}
