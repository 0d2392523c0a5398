// Stand-in for Xamarin.Essentials' Browser and Launcher (the served package throws for these in its
// portable build and its Android build needs the real runtime): each URI the app opens is handed to
// the device, which lists it in Launcher.Opened and shows it as opened.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        static readonly List<Uri> _Opened = new List<Uri>();

        /// <summary>
        /// The URIs the app has opened on the device, oldest first.
        /// </summary>
        public static IReadOnlyList<Uri> Opened
        {
            get { lock (_Opened) return _Opened.ToList(); }
        }

        public static Task OpenAsync(Uri uri)
        {
            if (uri == null)
                throw new ArgumentNullException(nameof(uri));
            lock (_Opened)
                _Opened.Add(uri);
            return Task.CompletedTask;
        }
    }

    public static class Browser
    {
        public static Task OpenAsync(Uri uri)
        {
            return Launcher.OpenAsync(uri);
        }
    }
}
