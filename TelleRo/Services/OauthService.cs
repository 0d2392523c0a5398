/*
 * Performs the two token calls of the OAuth 1.0a flow against the portal. RequestToken gets a
 * token and secret signed with the consumer key and secret alone. AccessToken trades a token, a
 * secret and a verifier for an access token. Both parse a form-encoded success body into an
 * HttpValueCollection and return null on a non-success status. LoginService calls RequestToken
 * first and AccessToken last, with its authorize call in between.
 */
using Newtonsoft.Json;
using OAuth;
using TelleRo.Helpers;
using TelleRo.Models;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using TelleRo.ViewModels;
using GARBEVEL.Library.Net;
using Acr.UserDialogs;

namespace TelleRo.Services
{
    public class OauthService
    {
        /// <summary>
        /// Signed without a token, since none exists yet. On success the result holds oauth_token
        /// and oauth_token_secret, which LoginService reads. HTTP exceptions are not caught here.
        /// </summary>
        public async Task<HttpValueCollection> RequestToken()
        {
            var request = new OAuthRequest
            {
                Method = "GET",
                Type = OAuthRequestType.RequestToken,
                SignatureMethod = OAuthSignatureMethod.HmacSha1,
                ConsumerKey = Constants.CONSUMER_KEY,
                ConsumerSecret = Constants.CONSUMER_SECRET,
                RequestUrl = "https://portal.example/oauth1/request",
                Version = "1.0a",
                Realm = "portal.example"
            };

            using (var client = new HttpClient(new ModernHttpClient.NativeMessageHandler()))  
            {
                // The header is added to this client only, and each call creates its own client.
                var authHeader = request.GetAuthorizationHeader();
                client.DefaultRequestHeaders.Add("Authorization", authHeader);

                var response = await client.GetAsync(request.RequestUrl);

                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    return HttpUtility.ParseQueryString(content);
                }
                return null;
            }
        }


        /// <summary>
        /// The token and verifier come from the authorize step, and the secret is the one returned
        /// with the request token. Returns the parsed body holding oauth_token and
        /// oauth_token_secret, or null on a non-success status.
        /// </summary>
        public async Task<HttpValueCollection> AccessToken(string oauthToken, string oauthTokenSecret, string verifier)
        {
            var request = new OAuthRequest
            {
                Method = "GET",
                Type = OAuthRequestType.AccessToken,
                SignatureMethod = OAuthSignatureMethod.HmacSha1,
                ConsumerKey = Constants.CONSUMER_KEY,
                ConsumerSecret = Constants.CONSUMER_SECRET,
                RequestUrl = "https://portal.example/oauth1/access",
                Version = "1.0a",
                Realm = "portal.example",
                Verifier = verifier,
                Token = oauthToken,
                TokenSecret = oauthTokenSecret
            };


            using (var client = new HttpClient(new ModernHttpClient.NativeMessageHandler()))
            {
                var authHeader = request.GetAuthorizationHeader();
                client.DefaultRequestHeaders.Add("Authorization", authHeader);

                var response = await client.GetAsync(request.RequestUrl);

                if (response.IsSuccessStatusCode) 
                {
                    var content = await response.Content.ReadAsStringAsync();
                    return HttpUtility.ParseQueryString(content);
                }

                return null; 
            }
        }
    }
}
