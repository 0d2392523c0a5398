/*
 * Fetches static site pages and a list of shareable images as JSON. Page results are deserialized
 * into StaticPage and image results into a list of ShareableImage. Each method creates its own
 * HttpClientWrapper and requests a fixed URL; page URLs ask for JSON through the json=1 query. Any
 * non-success status or error becomes an Exception carrying only the message.
 * ConfigureAwait(false) on each await lets the request and the deserializing continue without the
 * caller's synchronization context.
 */
using Newtonsoft.Json;
using GARBEVEL.Library.Net;
using TelleRo.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TelleRo.Services
{
    public class PageService
    {
        /// <summary>
        /// Returns the about page deserialized from the response body.
        /// </summary>
        public async Task<StaticPage> GetAboutContent()
        {
            var apiEndpoint = "https://portal.example/overview/?json=1";
            var http = new HttpClientWrapper();
            try
            {
                var response = await http.GetAsync(apiEndpoint).ConfigureAwait(false);
                if (response.IsSuccessStatusCode)
                {
                    return JsonConvert.DeserializeObject<StaticPage>(await response.Content
                                               .ReadAsStringAsync().ConfigureAwait(false));
                }

                // Thrown inside the try, so the catch below rethrows it as a new Exception with
                // the same message.
                throw new Exception("Not success");
            }
            catch (Exception ex)
            {
                // Rethrowing as a new Exception drops the original type and stack trace, so
                // callers can match only on the message.
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Follows the same request, parse and rethrow steps as GetAboutContent, for the contact
        /// page.
        /// </summary>
        public async Task<StaticPage> GetContactUsContent()
        {
            var apiEndpoint = "https://portal.example/contact-us/?json=1";
            var http = new HttpClientWrapper();
            try
            {
                var response = await http.GetAsync(apiEndpoint).ConfigureAwait(false);
                if (response.IsSuccessStatusCode)
                {
                    return JsonConvert.DeserializeObject<StaticPage>(await response.Content
                                               .ReadAsStringAsync().ConfigureAwait(false));
                }

                throw new Exception("Not success");
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Follows the same steps as GetAboutContent, for the contribute page.
        /// </summary>
        public async Task<StaticPage> GetContributeContent()
        {
            var apiEndpoint = "https://portal.example/contribute/?json=1";
            var http = new HttpClientWrapper();
            try
            {
                var response = await http.GetAsync(apiEndpoint).ConfigureAwait(false);
                if (response.IsSuccessStatusCode)
                {
                    return JsonConvert.DeserializeObject<StaticPage>(await response.Content
                                               .ReadAsStringAsync().ConfigureAwait(false));
                }

                throw new Exception("Not success");
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Follows the same steps as GetAboutContent, for the creatives guidelines page.
        /// </summary>
        public async Task<StaticPage> GetCreativeGuidelinesContent()
        {
            var apiEndpoint = "https://portal.example/creatives-guidelines/?json=1";
            var http = new HttpClientWrapper();
            try
            {
                var response = await http.GetAsync(apiEndpoint).ConfigureAwait(false);
                if (response.IsSuccessStatusCode)
                {
                    return JsonConvert.DeserializeObject<StaticPage>(await response.Content
                                               .ReadAsStringAsync().ConfigureAwait(false));
                }

                throw new Exception("Not success");
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Follows the same steps as GetAboutContent, for the writers guidelines page.
        /// </summary>
        public async Task<StaticPage> GetWriterGuidelinesContent()
        {
            var apiEndpoint = "https://portal.example/writers-guidelines/?json=1";
            var http = new HttpClientWrapper();
            try
            {
                var response = await http.GetAsync(apiEndpoint).ConfigureAwait(false);
                if (response.IsSuccessStatusCode)
                {
                    return JsonConvert.DeserializeObject<StaticPage>(await response.Content
                                               .ReadAsStringAsync().ConfigureAwait(false));
                }

                throw new Exception("Not success");
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Follows the same steps as GetAboutContent, for the donate page.
        /// </summary>
        public async Task<StaticPage> GetDonateContent()
        {
            var apiEndpoint = "https://portal.example/donate/?json=1";
            var http = new HttpClientWrapper();
            try
            {
                var response = await http.GetAsync(apiEndpoint).ConfigureAwait(false);
                if (response.IsSuccessStatusCode)
                {
                    return JsonConvert.DeserializeObject<StaticPage>(await response.Content
                                               .ReadAsStringAsync().ConfigureAwait(false));
                }

                throw new Exception("Not success");
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        /// <summary>
        /// Returns the posts of one category as ShareableImage items. No page query is sent, so
        /// only the first page the server returns is read.
        /// </summary>
        public async Task<List<ShareableImage>> GetShareableImages()
        {
            var apiEndpoint = "https://portal.example/wp-json/wp/v2/posts?categories=1085";
            var http = new HttpClientWrapper();
            try
            {
                var response = await http.GetAsync(apiEndpoint).ConfigureAwait(false);
                if (response.IsSuccessStatusCode)
                {
                    return JsonConvert.DeserializeObject<List<ShareableImage>>(await response.Content
                                               .ReadAsStringAsync().ConfigureAwait(false));
                }

                throw new Exception("Not success");
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

    }
}
