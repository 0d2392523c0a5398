// Stand-in for the Microsoft.AppCenter package, which can't be had here: Start names the services it
// starts in the device log (stderr).
using System;
using System.Linq;

namespace Microsoft.AppCenter
{
    public enum LogLevel
    {
        Verbose,
    }

    public static class AppCenter
    {
        public static LogLevel LogLevel { get; set; }

        public static void Start(string appSecret, params Type[] services)
        {
            Console.Error.WriteLine($"AppCenter: started {string.Join(", ", services.Select(x => x.Name))}");
        }
    }
}
