using System;
using System.Net;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using TelleRo.Helpers;

namespace TelleRo.Models
{
    /// <summary>
    /// Field whose HTML markup is in Rendered; Clean gives plain text.
    /// </summary>
    public class RenderedContent
    {
        public string Rendered { get; set; }

        [JsonProperty("protected")]
        public bool IsProtected { get; set; }

        public string Clean
        {
            get
            {
                // Null, empty or whitespace input is returned unchanged, so Clean may return null.
                if (String.IsNullOrWhiteSpace(Rendered))
                {
                    return Rendered;
                }

                // Lazy match removes each tag on its own, so "<b>hi</b>" becomes "hi".
                var cleaned = Regex.Replace(Rendered, "<.*?>", string.Empty);
                var replacedFixed = ParseHelper.FixEntities(ParseHelper.CleanWordHtml(cleaned, false, false, false));
                // Decoding comes last, so encoded text like "&lt;b&gt;" becomes "<b>" and is not
                // stripped as a tag.
                return WebUtility.HtmlDecode(replacedFixed);
            }
        }
    }
}
