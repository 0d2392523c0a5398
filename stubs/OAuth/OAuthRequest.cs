// Stand-in for the OAuth package (with the app's extra sign-in request types), which can't be had here.
// GetAuthorizationHeader builds a real OAuth 1.0a Authorization header (RFC 5849), signed with
// HMAC-SHA1 over the method, the normalized URL and every parameter: the URL's query, the oauth_*
// values, the fields of the sign-in types and the parameters given. The sign-in types carry their
// fields as x_auth_* values in the header: x_auth_mode=client_auth and, for ClientAuthentication and
// ClientRegister, x_auth_username and x_auth_password; ClientRegister adds x_auth_email, ClientFacebook
// x_auth_facebook_token, ClientApple x_auth_apple_user_id.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace OAuth
{
    public enum OAuthRequestType
    {
        RequestToken,
        AccessToken,
        ProtectedResource,
        ClientAuthentication,
        ClientRegister,
        ClientFacebook,
        ClientApple,
    }

    public enum OAuthSignatureMethod
    {
        HmacSha1,
    }

    public class OAuthRequest
    {
        public string Method { get; set; }
        public OAuthRequestType Type { get; set; }
        public OAuthSignatureMethod SignatureMethod { get; set; }
        public string ConsumerKey { get; set; }
        public string ConsumerSecret { get; set; }
        public string RequestUrl { get; set; }
        public string Version { get; set; }
        public string Realm { get; set; }
        public string Token { get; set; }
        public string TokenSecret { get; set; }
        public string Verifier { get; set; }
        public string ClientUsername { get; set; }
        public string ClientPassword { get; set; }
        public string ClientEmail { get; set; }
        public string FacebookToken { get; set; }
        public string AppleUserId { get; set; }

        public string GetAuthorizationHeader()
        {
            return GetAuthorizationHeader(null);
        }

        /// <summary>
        /// The parameters (form fields) are signed but not written into the header.
        /// </summary>
        public string GetAuthorizationHeader(IDictionary<string, string> parameters)
        {
            var url = new Uri(RequestUrl);
            var header = HeaderParameters();
            var signed = header.Concat(Query(url.Query));
            if (parameters != null)
                signed = signed.Concat(parameters);

            var normalized = string.Join("&", signed
                .Select(x => new { Name = Encode(x.Key), Value = Encode(x.Value) })
                .OrderBy(x => x.Name, StringComparer.Ordinal).ThenBy(x => x.Value, StringComparer.Ordinal)
                .Select(x => x.Name + "=" + x.Value));
            var baseString = (Method ?? "GET").ToUpperInvariant() + "&"
                + Encode(url.Scheme + "://" + url.Authority + url.AbsolutePath) + "&" + Encode(normalized);
            var key = Encode(ConsumerSecret) + "&" + Encode(TokenSecret);
            using (var hmac = new HMACSHA1(Encoding.ASCII.GetBytes(key)))
            {
                header.Add(new KeyValuePair<string, string>("oauth_signature",
                    Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(baseString)))));
            }

            var fields = header.Select(x => $"{Encode(x.Key)}=\"{Encode(x.Value)}\"");
            if (!string.IsNullOrEmpty(Realm))
                fields = new[] { $"realm=\"{Encode(Realm)}\"" }.Concat(fields);
            return "OAuth " + string.Join(",", fields);
        }

        List<KeyValuePair<string, string>> HeaderParameters()
        {
            var values = new List<KeyValuePair<string, string>>();
            void Add(string name, string value)
            {
                if (value != null)
                    values.Add(new KeyValuePair<string, string>(name, value));
            }

            var nonce = new byte[16];
            using (var random = RandomNumberGenerator.Create())
                random.GetBytes(nonce);

            Add("oauth_consumer_key", ConsumerKey);
            Add("oauth_nonce", string.Concat(nonce.Select(x => x.ToString("x2"))));
            // This stub always signs with HMAC-SHA1 and ignores the SignatureMethod property,
            // unlike the OAuth package, which signs with the method that property names.
            Add("oauth_signature_method", "HMAC-SHA1");
            Add("oauth_timestamp", DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString());
            Add("oauth_version", Version);
            if (Type == OAuthRequestType.RequestToken)
                Add("oauth_callback", "oob");
            else if (!string.IsNullOrEmpty(Token))
                Add("oauth_token", Token);
            if (Type == OAuthRequestType.AccessToken)
                Add("oauth_verifier", Verifier);

            if (Type >= OAuthRequestType.ClientAuthentication)
                Add("x_auth_mode", "client_auth");
            if (Type == OAuthRequestType.ClientAuthentication || Type == OAuthRequestType.ClientRegister)
            {
                Add("x_auth_username", ClientUsername);
                Add("x_auth_password", ClientPassword);
            }
            if (Type == OAuthRequestType.ClientRegister)
                Add("x_auth_email", ClientEmail);
            if (Type == OAuthRequestType.ClientFacebook)
                Add("x_auth_facebook_token", FacebookToken);
            if (Type == OAuthRequestType.ClientApple)
                Add("x_auth_apple_user_id", AppleUserId);
            return values;
        }

        /// <summary>
        /// The decoded name/value pairs of a URL's query ("?a=1&amp;b=x%20y").
        /// </summary>
        static IEnumerable<KeyValuePair<string, string>> Query(string query)
        {
            return query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries).Select(x =>
            {
                var parts = x.Split(new[] { '=' }, 2);
                string Decode(string s) => Uri.UnescapeDataString(s.Replace('+', ' '));
                return new KeyValuePair<string, string>(Decode(parts[0]), parts.Length > 1 ? Decode(parts[1]) : "");
            });
        }

        /// <summary>
        /// RFC 3986 percent-encoding of the UTF-8 bytes: all but letters, digits and "-._~".
        /// </summary>
        static string Encode(string value)
        {
            var sb = new StringBuilder();
            foreach (var b in Encoding.UTF8.GetBytes(value ?? ""))
            {
                var c = (char)b;
                if ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || "-._~".IndexOf(c) >= 0)
                    sb.Append(c);
                else
                    sb.Append('%').Append(b.ToString("X2"));
            }
            return sb.ToString();
        }
    }
}
