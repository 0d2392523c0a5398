using System;

namespace TelleRo.Exceptions
{
    /// <summary>
    /// A sign-in that the provider refused; its message is shown to the user.
    /// </summary>
    public class AuthException : Exception
    {
        public AuthException(string message) : base(message)
        {
        }
    }
}
