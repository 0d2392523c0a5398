/*
 * Checks the app's small rules against fixed examples: parsing and writing back followed
 * categories, the tags that logout deletes, email and country checks, key normalizing, reading and
 * writing query strings, and the OAuth 1.0 header the app signs. The last test rebuilds the
 * HMAC-SHA1 signature by hand from the header's own fields, the URL's query and the form. It
 * therefore fails if any of these is left out of the signed set or is encoded another way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using OAuth;
using TelleRo.Helpers;
using TelleRo.Models;
using Xunit;

namespace TelleRo.Tests
{
    public class AppRuleTests
    {
        [Fact]
        public void FollowedCategoriesParseFromTheSiteAndWriteBack()
        {
            // Reading "4,x,4,7" gives [4, 7]: the non-number is skipped, the repeated 4 is
            // dropped, and the ids keep the order in which they first appear.
            Assert.Equal(new[] { 4, 7 }, ParseHelper.ParseFollowCategory("4,x,4,7"));
            Assert.Empty(ParseHelper.ParseFollowCategory(" "));
            // Writing back drops duplicates too and joins with bare commas, so an empty list gives
            // the empty string.
            Assert.Equal("4,7,12", ParseHelper.ParseFollowCategory(new List<int> { 4, 7, 4, 12 }));
            Assert.Equal("", ParseHelper.ParseFollowCategory(new List<int>()));
        }

        [Fact]
        public void LogoutDeletesTheTagOfEveryFollowableCategory()
        {
            // The tags are each followable category's key as text, in the same order as
            // Constants.CategoriesCanFollow.Keys.
            Assert.Equal(Constants.CategoriesCanFollow.Keys.Select(x => x.ToString()), ParseHelper.ParseTags());
            Assert.Contains("76", ParseHelper.ParseTags());
        }

        [Theory]
        [InlineData("ann@example.com", true)]
        [InlineData("ann.lee-b@example.co.uk", true)]
        [InlineData("ann+news@example.info", true)]
        [InlineData("ann@example", false)]
        [InlineData("ann example.com", false)]
        [InlineData("ann@exa mple.com", false)]
        public void EmailCheck(string email, bool valid)
        {
            // Plus tags, dots, hyphens and domains with several parts pass, but a domain without a
            // dot fails, and so does a space in the local part or in the domain.
            Assert.Equal(valid, email.IsValidEmail());
        }

        [Fact]
        public void ACountryCodeNamesItsCountryAndAnUnknownOneNone()
        {
            var countries = new List<Country> { new Country { CountryCode = "SG", CountryName = "Singapore" } };
            // The code is matched without regard to case ("sg" finds "SG"), and an unknown code
            // gives the empty string, not null.
            Assert.Equal("Singapore", "sg".ToCountryName(countries));
            Assert.Equal("", "ZZ".ToCountryName(countries));
        }

        [Fact]
        public void NormalizeKeyDropsColonsAndSlashes()
        {
            // Surrounding spaces go along with every colon and slash, the trailing slash included.
            Assert.Equal("httpsa.examplenewsitem", " https://a.example/news/item/ ".NormalizeKey());
        }

        [Fact]
        public void QueryStringOfTheSitesOAuthAnswerIsReadDecoded()
        {
            // The leading "?" is skipped and names are matched without regard to case. A '+' stays
            // a plus rather than becoming a space. A value is split only at its first '=', and an
            // item with no '=' is stored with a null key and the item as its value.
            var answer = HttpUtility.ParseQueryString("?oauth_token=ab%2Fc&OAUTH_TOKEN_SECRET=x+y%20z&oauth_verifier=v=1&flag");

            Assert.Equal("ab/c", answer["oauth_token"]);
            Assert.Equal("x+y z", answer["oauth_token_secret"]);
            Assert.Equal("v=1", answer["oauth_verifier"]);
            Assert.Null(answer.Last().Key);
            Assert.Equal("flag", answer.Last().Value);
            // A name that is not present throws rather than giving null.
            Assert.Throws<InvalidOperationException>(() => answer["missing"]);
            Assert.Empty(HttpUtility.ParseQueryString(""));

            // Writing escapes both name and value, with a space as %20 and '&' and '=' escaped, so
            // the pair reads back unchanged.
            var query = new HttpValueCollection { { "a&b=c", "1 2" } }.ToString();
            Assert.Equal("a%26b%3Dc=1%202", query);
            Assert.Equal("1 2", HttpUtility.ParseQueryString(query)["a&b=c"]);
        }

        [Fact]
        public void OAuthHeaderVerifiesAgainstItsOwnParametersAndTheUrlQuery()
        {
            var request = new OAuthRequest
            {
                Method = "GET",
                Type = OAuthRequestType.ClientRegister,
                SignatureMethod = OAuthSignatureMethod.HmacSha1,
                ConsumerKey = "key",
                ConsumerSecret = "consumer secret",
                RequestUrl = "https://portal.example/braralor/register?username=a%2Bb%40example.com&password=p%26w%20d",
                Version = "1.0a",
                Realm = "portal.example",
                Token = "request-token",
                TokenSecret = "token&secret",
                ClientUsername = "a+b@example.com",
                ClientPassword = "p&w d",
                ClientEmail = "a+b@example.com",
            };
            var form = new Dictionary<string, string> { { "follow_category", "4,7" } };

            // The form fields are passed in only to be signed; they don't show up in the header's
            // fields.
            var header = request.GetAuthorizationHeader(form);

            Assert.StartsWith("OAuth realm=\"portal.example\",", header);
            // Fields are split at commas and at the first '=' of each, then unquoted and
            // unescaped. This works because every value in the header is percent-encoded, so no
            // raw comma remains inside one.
            var fields = header.Substring("OAuth ".Length).Split(',').Select(x => x.Split(new[] { '=' }, 2))
                .ToDictionary(x => x[0], x => Uri.UnescapeDataString(x[1].Trim('"')));
            Assert.Equal("request-token", fields["oauth_token"]);
            // A ClientRegister request carries x_auth_mode client_auth together with the client's
            // password and email as x_auth fields.
            Assert.Equal("client_auth", fields["x_auth_mode"]);
            Assert.Equal("p&w d", fields["x_auth_password"]);
            Assert.Equal("a+b@example.com", fields["x_auth_email"]);

            // The signed set is every header field except realm and the signature, plus the URL's
            // query parameters in decoded form, plus the form. Each name and value is
            // percent-encoded, then the pairs are sorted by name and then by value in ordinal
            // order.
            var signed = fields.Where(x => x.Key != "realm" && x.Key != "oauth_signature")
                .Concat(new Dictionary<string, string> { { "username", "a+b@example.com" }, { "password", "p&w d" } })
                .Concat(form)
                .Select(x => (Name: Uri.EscapeDataString(x.Key), Value: Uri.EscapeDataString(x.Value)))
                .OrderBy(x => x.Name, StringComparer.Ordinal).ThenBy(x => x.Value, StringComparer.Ordinal)
                .Select(x => x.Name + "=" + x.Value);
            // The base string uses the URL without its query, since the query's parameters are
            // already in the signed set.
            var baseString = "GET&" + Uri.EscapeDataString("https://portal.example/braralor/register") + "&"
                + Uri.EscapeDataString(string.Join("&", signed));
            // The key is the escaped consumer secret and the escaped token secret joined by '&':
            // "consumer secret" becomes consumer%20secret and "token&secret" becomes
            // token%26secret.
            using var hmac = new HMACSHA1(Encoding.ASCII.GetBytes("consumer%20secret&token%26secret"));
            Assert.Equal(Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(baseString))), fields["oauth_signature"]);
        }
    }
}
