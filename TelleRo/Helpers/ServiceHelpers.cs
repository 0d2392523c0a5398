/*
 * Builds a signed OAuth 1.0a HMAC-SHA1 authorization header for a protected-resource request. It
 * uses the access token and secret kept in secure storage together with the app's consumer
 * credentials.
 */
namespace TelleRo.Helpers
{
	using System.Collections.Generic;
	using OAuth;
	using Plugin.SecureStorage;

	public static class ServiceHelpers
	{
		public static string GetOauthHeader(string url, string method, Dictionary<string, string> content = null)
		{
			var token = CrossSecureStorage.Current.GetValue("access_token", null);
			var secret = CrossSecureStorage.Current.GetValue("access_token_secret", null);
			// If either stored value is missing or blank, the method returns null instead of a
			// header, so callers must handle the signed-out case.
			if (string.IsNullOrWhiteSpace(token) || string.IsNullOrWhiteSpace(secret))
			{
				return null;
			}

			var oauth = new OAuthRequest
			{
				Method = method,
				Type = OAuthRequestType.ProtectedResource,
				SignatureMethod = OAuthSignatureMethod.HmacSha1,
				ConsumerKey = Constants.CONSUMER_KEY,
				ConsumerSecret = Constants.CONSUMER_SECRET,
				RequestUrl = url,
				Version = "1.0a",
				Realm = "a.example",
				Token = token,
				TokenSecret = secret
			};

			if (content == null)
			{
				return oauth.GetAuthorizationHeader();
			}

			return oauth.GetAuthorizationHeader(content);
		}
	}
}
