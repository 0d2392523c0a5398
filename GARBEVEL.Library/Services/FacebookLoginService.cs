using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace GARBEVEL.Library.Services
{
    /// <summary>
    /// Signs the user in with Facebook; each platform gives its own implementation.
    /// </summary>
    public abstract class FacebookLoginService
    {
        /// <summary>The read permissions asked at sign-in.</summary>
        public static IList<string> Permissions { get; set; } = new List<string> { "public_profile", "email" };

        public abstract Task<FacebookProfile> LoginAsync(CancellationToken cancellationToken = default(CancellationToken));
    }
}
