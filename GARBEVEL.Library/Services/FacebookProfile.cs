using System.Collections.Generic;
using GARBEVEL.Library.Models;

namespace GARBEVEL.Library.Services
{
    /// <summary>
    /// What a Facebook sign-in gives: the access token, its permissions and the user's profile.
    /// </summary>
    public class FacebookProfile
    {
        public string Token { get; set; }

        public ICollection<string> Permissions { get; set; }

        public FacebookLogin Profile { get; set; }
    }
}
