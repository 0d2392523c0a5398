/*
 * Supplies the platform database path for shared code: a fixed file name inside the app's personal
 * documents folder, registered with the DependencyService.
 */
using TelleRo.Helpers;
using System;

[assembly: Xamarin.Forms.Dependency(typeof(TelleRo.Droid.Data.SQLiteConfiguration))]

namespace TelleRo.Droid.Data
{
    public class SQLiteConfiguration : TelleRo.Helpers.SQLiteConfiguration
    {
        public override string FilePath
        {
            get
            {
                var docFolder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                return System.IO.Path.Combine(docFolder, "Garbevel2.db3");
            }
        }
    }
}
