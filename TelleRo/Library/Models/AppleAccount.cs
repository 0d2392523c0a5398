namespace Library.Models
{
    /// <summary>
    /// The Apple account a sign-in with Apple returns.
    /// </summary>
    public class AppleAccount
    {
        public string UserId { get; set; }
        public string Email { get; set; }
    }
}
