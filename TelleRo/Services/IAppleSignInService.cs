/*
 * Declares Apple sign-in, where SignInAsync resolves with an AppleAccount and Callback takes a URL
 * and returns a bool.
 */
using System.Threading.Tasks;
using Library.Models;

namespace TelleRo.Services
{
    public interface IAppleSignInService
    {
        bool Callback(string url);
        Task<AppleAccount> SignInAsync();
    }
}
