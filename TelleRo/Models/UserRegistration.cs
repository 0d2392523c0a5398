/*
 * Collects sign-up fields in plain properties; Birthday is nullable, so it can hold no date at
 * all.
 */
using System;
namespace TelleRo.Models
{
    public class UserRegistration
    {
        public string Username { get; set; }
        public string Country { get; set; }
        public string CountryCode { get; set; }
        public string Gender { get; set; }
        public DateTime? Birthday { get; set; }
        public string Email { get; set; }
        public string Password { get; set; }
    }
}
