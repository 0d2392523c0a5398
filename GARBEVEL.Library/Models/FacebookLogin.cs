/*
 * Plain property bags for a Facebook user's profile: FacebookLogin holds the text fields and a
 * Picture, whose Data holds the picture's Url and whether it is a silhouette.
 */
namespace GARBEVEL.Library.Models
{
    /// <summary>
    /// The Facebook user's profile fields.
    /// </summary>
    public class FacebookLogin
    {
        public string Id { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Gender { get; set; }
        public string Locale { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Null until set, so reaching the URL through Picture.Data.Url needs both steps checked.
        /// </summary>
        public Picture Picture { get; set; }
    }

    public class Picture
    {
        public Data Data { get; set; }
    }

    public class Data
    {
        public bool IsSilhouette { get; set; }
        public string Url { get; set; }
    }
}
