using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.IdentityModel.Clients.ActiveDirectory;

namespace WebHook2019
{
    /// <summary>
    /// Client of the Office 365 Management Activity API: checks an Azure AD app's credentials and
    /// lists and starts the tenant's activity feed subscriptions. Every member reports failure as
    /// false, with errMsg where it has one, and never throws.
    /// </summary>
    public class CWebHook
    {
        private static readonly HttpClient m_httpClient = new HttpClient();

        /// <summary>
        /// Tokens of this instance; ClearAuthContextTokenCache empties it.
        /// </summary>
        private readonly TokenCache m_tokenCache = new TokenCache();

        /// <summary>
        /// True when the app signs in and the API answers the subscription list with 200.
        /// </summary>
        public bool CheckCredential(string tenant, string clientId, string secret, string contentType, string manageUrl, ref string errMsg)
        {
            try
            {
                string strAccessToken = GetAccessToken(tenant, clientId, secret, manageUrl);
                using (HttpResponseMessage response = Send(HttpMethod.Get, GetFeedUrl(manageUrl, tenant) + "list", strAccessToken))
                {
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        return true;
                    }
                    errMsg = GetApiError(contentType, response);
                }
            }
            catch (Exception ex)
            {
                errMsg = GetCallError(contentType, ex);
            }
            return false;
        }

        /// <summary>
        /// True when the subscription list holds contentType with status "enabled". Any failure
        /// gives false, so that the caller starts it and that start reports the error.
        /// </summary>
        public bool IsSubscriptionEnabled(string tenant, string clientId, string secret, string manageUrl, string contentType)
        {
            try
            {
                string strAccessToken = GetAccessToken(tenant, clientId, secret, manageUrl);
                using (HttpResponseMessage response = Send(HttpMethod.Get, GetFeedUrl(manageUrl, tenant) + "list", strAccessToken))
                {
                    if (response.StatusCode != HttpStatusCode.OK)
                    {
                        return false;
                    }
                    using (JsonDocument subscriptions = JsonDocument.Parse(ReadBody(response)))
                    {
                        foreach (JsonElement subscription in subscriptions.RootElement.EnumerateArray())
                        {
                            if (subscription.GetProperty("contentType").GetString() == contentType &&
                                "enabled".Equals(subscription.GetProperty("status").GetString(), StringComparison.OrdinalIgnoreCase))
                            {
                                return true;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Starts the subscription to contentType, with no webhook. True on a 2xx answer; errMsg is
        /// written only on failure.
        /// </summary>
        public bool StartSubscription(string tenant, string clientId, string secret, string contentType, string manageUrl, ref string errMsg)
        {
            try
            {
                string strAccessToken = GetAccessToken(tenant, clientId, secret, manageUrl);
                using (HttpResponseMessage response = Send(HttpMethod.Post, GetFeedUrl(manageUrl, tenant) + "start?contentType=" + Uri.EscapeDataString(contentType), strAccessToken))
                {
                    if (response.IsSuccessStatusCode)
                    {
                        return true;
                    }
                    errMsg = GetApiError(contentType, response);
                }
            }
            catch (Exception ex)
            {
                errMsg = GetCallError(contentType, ex);
            }
            return false;
        }

        public void ClearAuthContextTokenCache()
        {
            m_tokenCache.Clear();
        }

        private static string GetFeedUrl(string manageUrl, string tenant)
        {
            return manageUrl.TrimEnd('/') + "/api/v1.0/" + tenant + "/activity/feed/subscriptions/";
        }

        /// <summary>
        /// Client-credential token for the Management API. The caller is the UI thread, so the
        /// library's task runs on the thread pool and is waited for there, which cannot deadlock.
        /// </summary>
        private string GetAccessToken(string tenant, string clientId, string secret, string manageUrl)
        {
            AuthenticationContext authContext = new AuthenticationContext("https://login.windows.net/" + tenant, m_tokenCache);
            AuthenticationResult result = Task.Run(() => authContext.AcquireTokenAsync(manageUrl, new ClientCredential(clientId, secret))).GetAwaiter().GetResult();
            return result.AccessToken;
        }

        private static HttpResponseMessage Send(HttpMethod method, string url, string accessToken)
        {
            HttpRequestMessage request = new HttpRequestMessage(method, url);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            return Task.Run(() => m_httpClient.SendAsync(request)).GetAwaiter().GetResult();
        }

        private static string ReadBody(HttpResponseMessage response)
        {
            return Task.Run(() => response.Content.ReadAsStringAsync()).GetAwaiter().GetResult();
        }

        /// <summary>
        /// The API's HTTP status with the message of its {"error":{"code","message"}} answer.
        /// </summary>
        private static string GetApiError(string contentType, HttpResponseMessage response)
        {
            string strMessage = response.ReasonPhrase;
            try
            {
                using (JsonDocument error = JsonDocument.Parse(ReadBody(response)))
                {
                    JsonElement errorElement = error.RootElement.GetProperty("error");
                    strMessage = errorElement.GetProperty("code").GetString() + ": " + errorElement.GetProperty("message").GetString();
                }
            }
            catch (Exception)
            {
            }
            return string.Format("The Office 365 Management API refused {0} with HTTP {1}: {2}", contentType, (int)response.StatusCode, strMessage);
        }

        /// <summary>
        /// A failed sign-in (the sign-in service's message) or a request that got no answer.
        /// </summary>
        private static string GetCallError(string contentType, Exception ex)
        {
            return string.Format("The Office 365 Management API could not be called for {0}: {1}", contentType, ex.Message);
        }
    }
}
