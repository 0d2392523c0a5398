/*
 * Signs a user in through an OAuth 1.0a exchange with the portal. The flow gets a request token
 * from OauthService, calls a site authorize or register URL signed with that token plus the user's
 * credentials or social token, then trades the returned token and verifier for an access token.
 * Email login, registration, Facebook and Apple sign-in share this path and differ in request
 * type, URL and how status codes are read. On success, the access token, secret, name and avatar
 * go to secure storage, plus the email for the email flows. Every flow except registration then
 * loads the liked-post votes.
 */
using Newtonsoft.Json;
using OAuth;
using TelleRo.Helpers;
using TelleRo.Models;
using Plugin.Connectivity;
using Plugin.SecureStorage;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace TelleRo.Services
{
    public class LoginService
    {
        /// <summary>
        /// OauthService has no fields, so sharing one instance carries no state from one flow to
        /// the next.
        /// </summary>
        readonly OauthService _OauthService = new OauthService();

        /// <summary>
        /// Returns true only when the access token is obtained and stored. Returns false when the
        /// request token, the authorize call or the access-token exchange fails. Throws when
        /// offline, and any exception inside is rethrown as a plain Exception carrying only the
        /// message.
        /// </summary>
        public async Task<bool> Login(string username, string password)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    var requestToken = await _OauthService.RequestToken();

                    if (requestToken != null)
                    {
                        var oauthToken = requestToken["oauth_token"]; //Note: request token is use as the token in subsequent flows
                        var oauthTokenSecret = requestToken["oauth_token_secret"];

                        // The request token and its secret sign this call. The username is escaped
                        // into the query, and a null username becomes an empty value. The password
                        // is set as ClientPassword and is not placed in the URL.
                        var request = new OAuthRequest
                        {
                            Method = "GET",
                            Type = OAuthRequestType.ClientAuthentication,
                            SignatureMethod = OAuthSignatureMethod.HmacSha1,
                            ConsumerKey = Constants.CONSUMER_KEY,
                            ConsumerSecret = Constants.CONSUMER_SECRET,
                            RequestUrl = "https://portal.example/braralor/authorize?username=" + Uri.EscapeDataString(username ?? string.Empty),
                            Version = "1.0a",
                            Realm = "portal.example",
                            Token = requestToken["oauth_token"],
                            TokenSecret = oauthTokenSecret,
                            ClientUsername = username,
                            ClientPassword = password
                        };
                        // Built after every property is set, because the OAuth signature covers
                        // the request URL and the tokens.
                        var authHeader = request.GetAuthorizationHeader();

                        HttpValueCollection login = null;

                        using (var client = new HttpClient(new ModernHttpClient.NativeMessageHandler()))
                        {
                            client.DefaultRequestHeaders.Add("Authorization", authHeader);

                            var loginResponse = await client.GetAsync(request.RequestUrl);

                            if (loginResponse.IsSuccessStatusCode)
                            {
                                var content = await loginResponse.Content.ReadAsStringAsync();
                                // Parses the form-encoded success body into key/value pairs, for
                                // example oauth_token and oauth_verifier.
                                login = HttpUtility.ParseQueryString(content);
                            }
                        }

                        // A non-success authorize response leaves login null, so rejected
                        // credentials end here as false rather than as an exception.
                        if (login == null)
                        {
                            return false;
                        }

                        // The token from the authorize response replaces the request token. The
                        // request token's secret is still the one passed to the access-token
                        // exchange.
                        oauthToken = login["oauth_token"]; //Note: overwrite oauth token to get access token
                        var verifier = login["oauth_verifier"];

                        var response = await _OauthService.AccessToken(oauthToken, oauthTokenSecret, verifier);
                        if (response != null)
                        {
                            // Stored before GetUserLikedPosts runs, because that method only loads
                            // votes when access_token is present.
                            CrossSecureStorage.Current.SetValue("access_token", response["oauth_token"]);
                            CrossSecureStorage.Current.SetValue("access_token_secret", response["oauth_token_secret"]);

                            var userService = new UserService();
                            var user = await userService.GetCurrentUser(false);
                            // Name and avatar are written only when non-blank, so values stored
                            // earlier stay in place when the server returns none.
                            if (!string.IsNullOrWhiteSpace(user.Name))
                            {
                                CrossSecureStorage.Current.SetValue(
                                    "user_name",
                                    user.Name);
                            }

                            if (!string.IsNullOrWhiteSpace(user.Avatar))
                            {
                                CrossSecureStorage.Current.SetValue(
                                    "user_avatar",
                                    user.Avatar);
                            }

                            // Stores the username used to sign in under user_email.
                            CrossSecureStorage.Current.SetValue(
                               "user_email",
                               username);

                            // Appends the user's liked votes to App.Current.LikedPostVotes before
                            // true is returned.
                            await GetUserLikedPosts();

                            return true;
                        }
                    }
                    // Reached when the request token or the access-token exchange returns null.
                    return false;
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
            }

            // Offline callers get an exception, not false.
            throw new Exception("No internet access");
        }

        /// <summary>
        /// Returns (true, false) once the account is created and the access token stored. Returns
        /// (false, true), reported as isExist, when the register call answers 409 Conflict. Returns
        /// (false, false) for other failures. Exceptions are rethrown like in Login.
        /// </summary>
        public async Task<(bool success, bool isExist)> Register(UserRegistration registration)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                try
                {
                    var requestToken = await _OauthService.RequestToken();

                    if (requestToken != null)
                    {
                        var oauthToken = requestToken["oauth_token"];
                        var oauthTokenSecret = requestToken["oauth_token_secret"];

                        // The email fills both the username and email query values and
                        // ClientUsername, so the account's username is its email.
                        var request = new OAuthRequest
                        {
                            Method = "GET",
                            Type = OAuthRequestType.ClientRegister,
                            SignatureMethod = OAuthSignatureMethod.HmacSha1,
                            ConsumerKey = Constants.CONSUMER_KEY,
                            ConsumerSecret = Constants.CONSUMER_SECRET,
                            RequestUrl = "https://portal.example/braralor/register?username=" + Uri.EscapeDataString(registration.Email ?? string.Empty) + "&email=" + Uri.EscapeDataString(registration.Email ?? string.Empty),
                            Version = "1.0a",
                            Realm = "portal.example",
                            Token = oauthToken,
                            TokenSecret = oauthTokenSecret,
                            ClientUsername = registration.Email,
                            ClientPassword = registration.Password,
                            ClientEmail = registration.Email
                        };
                        var authHeader = request.GetAuthorizationHeader();

                        HttpValueCollection login = null;

                        using (var client = new HttpClient(new ModernHttpClient.NativeMessageHandler()))
                        {
                            client.DefaultRequestHeaders.Add("Authorization", authHeader);

                            var loginResponse = await client.GetAsync(request.RequestUrl);

                            if (loginResponse.IsSuccessStatusCode)
                            {
                                var content = await loginResponse.Content.ReadAsStringAsync();
                                login = HttpUtility.ParseQueryString(content);
                            }

                            // Checked inside the using block and returns early. Since 409 is not a
                            // success status, login is still null at this point.
                            if (loginResponse.StatusCode == System.Net.HttpStatusCode.Conflict)
                            {
                                return (false, true);
                            }
                        }

                        // Any other non-success register response ends here as (false, false).
                        if (login == null)
                        {
                            return (false, false);
                        }

                        // As in Login, the returned token replaces the request token, while the
                        // request token's secret stays for signing.
                        oauthToken = login["oauth_token"]; //Note: overwrite oauth token to get access token
                        var verifier = login["oauth_verifier"];

                        var response = await _OauthService.AccessToken(oauthToken, oauthTokenSecret, verifier);
                        if (response != null)
                        {
                            CrossSecureStorage.Current.SetValue("access_token", response["oauth_token"]);
                            CrossSecureStorage.Current.SetValue("access_token_secret", response["oauth_token_secret"]);

                            var userService = new UserService();
                            var user = await userService.GetCurrentUser(false);
                            if (!string.IsNullOrWhiteSpace(user.Name))
                            {
                                CrossSecureStorage.Current.SetValue(
                                    "user_name",
                                    user.Name);
                            }

                            if (!string.IsNullOrWhiteSpace(user.Avatar))
                            {
                                CrossSecureStorage.Current.SetValue(
                                    "user_avatar",
                                    user.Avatar);
                            }

                            // Registration stores the email but, unlike the sign-in flows, does
                            // not load liked posts.
                            CrossSecureStorage.Current.SetValue(
                               "user_email",
                               registration.Email);

                            return (true, false);
                        }
                    }

                    return (false, false);
                }
                catch (Exception ex)
                {
                    throw new Exception(ex.Message);
                }
            }

            throw new Exception("No internet access");
        }

        /// <summary>
        /// Returns success, isNew and isExist. isNew is true when the authorize call answered 201
        /// Created, and isExist is true when it answered 409 Conflict. A null request token throws
        /// NullReferenceException. No try/catch wraps this flow, so network and parse errors reach
        /// the caller with their original type.
        /// </summary>
        public async Task<(bool success, bool isNew, bool isExist)> FacebookLogin(string token)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                var requestToken = await _OauthService.RequestToken();

                if (requestToken == null)
                {
                    throw new NullReferenceException("Request token failed");
                }

                var oauthToken = requestToken["oauth_token"]; //Note: request token is use as the token in subsequent flows
                var oauthTokenSecret = requestToken["oauth_token_secret"];

                var request = new OAuthRequest
                {
                    Method = "GET",
                    Type = OAuthRequestType.ClientFacebook,
                    SignatureMethod = OAuthSignatureMethod.HmacSha1,
                    ConsumerKey = Constants.CONSUMER_KEY,
                    ConsumerSecret = Constants.CONSUMER_SECRET,
                    RequestUrl = "https://portal.example/braralor/network/facebook/authorize?token=" + Uri.EscapeDataString(token ?? string.Empty),
                    Version = "1.0a",
                    Realm = "portal.example",
                    Token = oauthToken,
                    TokenSecret = oauthTokenSecret,
                    FacebookToken = token
                };

                var authHeader = request.GetAuthorizationHeader();

                HttpValueCollection login = null;
                // Declared outside the using block so the status can still decide isNew and
                // isExist after the client is disposed.
                System.Net.HttpStatusCode facebookLoginStatusCode;

                using (var client = new HttpClient(new ModernHttpClient.NativeMessageHandler()))
                {
                    client.DefaultRequestHeaders.Add("Authorization", authHeader);

                    var loginResponse = await client.GetAsync(request.RequestUrl);

                    facebookLoginStatusCode = loginResponse.StatusCode;

                    if (loginResponse.IsSuccessStatusCode)
                    {
                        var content = await loginResponse.Content.ReadAsStringAsync();
                        login = HttpUtility.ParseQueryString(content);
                    }
                }

                if (login == null)
                {
                    // Example: a 409 gives (false, false, true), and any other non-success status
                    // gives (false, false, false).
                    return (false, false, facebookLoginStatusCode == System.Net.HttpStatusCode.Conflict);
                }

                oauthToken = login["oauth_token"]; //Note: overwrite oauth token to get access token
                var verifier = login["oauth_verifier"];

                var response = await _OauthService.AccessToken(oauthToken, oauthTokenSecret, verifier);
                if (response != null)
                {
                    CrossSecureStorage.Current.SetValue("access_token", response["oauth_token"]);
                    CrossSecureStorage.Current.SetValue("access_token_secret", response["oauth_token_secret"]);

                    var userService = new UserService();
                    var user = await userService.GetCurrentUser(false);
                    if (!string.IsNullOrWhiteSpace(user.Name))
                    {
                        CrossSecureStorage.Current.SetValue(
                            "user_name",
                            user.Name);
                    }

                    if (!string.IsNullOrWhiteSpace(user.Avatar))
                    {
                        CrossSecureStorage.Current.SetValue(
                            "user_avatar",
                            user.Avatar);
                    }

                    await GetUserLikedPosts();

                    
                    // Example: 201 gives (true, true, false) and 200 gives (true, false, false).
                    // No email is stored for this flow.
                    return (true, facebookLoginStatusCode == System.Net.HttpStatusCode.Created, false);
                }

               
                // Reached when the access-token exchange returns null after a successful authorize
                // call.
                return (false, false, false);
            }

            throw new Exception("No internet access");
        }

        /// <summary>
        /// Uses the same flow and result meaning as FacebookLogin. The Apple user id is sent as the
        /// token query value and as AppleUserId.
        /// </summary>
        public async Task<(bool success, bool isNew, bool isExist)> AppleLogin(string userId)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                var requestToken = await _OauthService.RequestToken();

                if (requestToken == null)
                {
                    throw new NullReferenceException("Request token failed");
                }

                var oauthToken = requestToken["oauth_token"]; //Note: request token is use as the token in subsequent flows
                var oauthTokenSecret = requestToken["oauth_token_secret"];

                var request = new OAuthRequest
                {
                    Method = "GET",
                    Type = OAuthRequestType.ClientApple,
                    SignatureMethod = OAuthSignatureMethod.HmacSha1,
                    ConsumerKey = Constants.CONSUMER_KEY,
                    ConsumerSecret = Constants.CONSUMER_SECRET,
                    RequestUrl = "https://portal.example/braralor/network/apple/authorize?token=" + Uri.EscapeDataString(userId ?? string.Empty),
                    Version = "1.0a",
                    Realm = "portal.example",
                    Token = oauthToken,
                    TokenSecret = oauthTokenSecret,
                    AppleUserId = userId
                };

                var authHeader = request.GetAuthorizationHeader();

                HttpValueCollection login = null;
                System.Net.HttpStatusCode appleLoginStatusCode;

                using (var client = new HttpClient(new ModernHttpClient.NativeMessageHandler()))
                {
                    client.DefaultRequestHeaders.Add("Authorization", authHeader);

                    var loginResponse = await client.GetAsync(request.RequestUrl);

                    appleLoginStatusCode = loginResponse.StatusCode;

                    if (loginResponse.IsSuccessStatusCode)
                    {
                        var content = await loginResponse.Content.ReadAsStringAsync();
                        login = HttpUtility.ParseQueryString(content);
                    }
                }

                if (login == null)
                {
                    // Example: a 409 gives (false, false, true), and any other non-success status
                    // gives (false, false, false).
                    return (false, false, appleLoginStatusCode == System.Net.HttpStatusCode.Conflict);
                }

                oauthToken = login["oauth_token"]; //Note: overwrite oauth token to get access token
                var verifier = login["oauth_verifier"];

                var response = await _OauthService.AccessToken(oauthToken, oauthTokenSecret, verifier);
                if (response != null)
                {
                    CrossSecureStorage.Current.SetValue("access_token", response["oauth_token"]);
                    CrossSecureStorage.Current.SetValue("access_token_secret", response["oauth_token_secret"]);

                    var userService = new UserService();
                    var user = await userService.GetCurrentUser(false);
                    if (!string.IsNullOrWhiteSpace(user.Name))
                    {
                        CrossSecureStorage.Current.SetValue(
                            "user_name",
                            user.Name);
                    }

                    if (!string.IsNullOrWhiteSpace(user.Avatar))
                    {
                        CrossSecureStorage.Current.SetValue(
                            "user_avatar",
                            user.Avatar);
                    }

                    await GetUserLikedPosts();

                    // Example: 201 gives (true, true, false) and 200 gives (true, false, false).
                    return (true, appleLoginStatusCode == System.Net.HttpStatusCode.Created, false);
                }

                return (false, false, false);
            }

            throw new Exception("No internet access");
        }

        /// <summary>
        /// Appends the user's liked-post votes to App.Current.LikedPostVotes without clearing
        /// existing entries first. A null result is treated as an empty list.
        /// </summary>
        async Task GetUserLikedPosts()
        {
            // Skips loading when no access token is stored, so it must run after the token is
            // saved.
            if (!string.IsNullOrWhiteSpace(CrossSecureStorage.Current.GetValue("access_token", null)))
            {
                var userService = new UserService();
                var userLiked = await userService.GetUserLikedPost();

                if (userLiked == null)
                {
                    userLiked = new System.Collections.Generic.List<VoteResponse>();
                }

                foreach (var vote in userLiked)
                {
                    App.Current.LikedPostVotes.Add(vote);
                }
            }
        }
    }
}
