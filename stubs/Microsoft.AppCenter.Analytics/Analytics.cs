// Stand-in for the Microsoft.AppCenter.Analytics package, which can't be had here: each tracked event
// is written, with its properties, to the device log (stderr).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            var values = properties == null ? "" : " " + string.Join(", ", properties.Select(x => $"{x.Key}={x.Value}"));
            Console.Error.WriteLine($"AppCenter: event {name}{values}");
        }
    }
}
