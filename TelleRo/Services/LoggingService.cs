/*
 * Sends named events with string properties to App Center Analytics through one lazily created
 * shared instance. LogWithCurrentMethodName names the event after the calling member and adds the
 * caller's file name and line number to the properties.
 */
using Microsoft.AppCenter.Analytics;
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.IO;

namespace TelleRo.Services
{
    public class LoggingService : ILoggingService
    {
        /// <summary>
        /// Lazy creates the instance on first read of Instance and returns the same one afterwards.
        /// </summary>
        private static readonly Lazy<ILoggingService> _loggingService = new Lazy<ILoggingService>(() => new LoggingService());
        public static ILoggingService Instance => _loggingService.Value;

        public void Log(string name, IDictionary<string, string> properties = null)
        {
            Analytics.TrackEvent(name, properties);
        }
        

        /// <summary>
        /// The compiler fills memberName, filePath and lineNumber from the call site, so callers
        /// pass only properties. Any exception while building or sending the event is caught and
        /// dropped, so logging does not throw back into the caller.
        /// </summary>
        public void LogWithCurrentMethodName(
                    IDictionary<string, string> properties = null,
                    [CallerMemberName] string memberName = "",
                    [CallerFilePath] string filePath = "",
                    [CallerLineNumber] int lineNumber = -1)
        {
            try
            {
                properties = properties ?? new Dictionary<string, string>();
                // The properties are copied into a new dictionary, so the added caller keys do not
                // change the caller's dictionary.
                var propertiesWithCaller = new Dictionary<string, string>(properties);

                // Removes a key before adding it, so Add does not throw on a duplicate. Example: a
                // caller-supplied CallerLineNumber is replaced by the real line number.
                void addSafe(string key, string value)
                {
                    if (propertiesWithCaller.ContainsKey(key))
                    {
                        propertiesWithCaller.Remove(key);
                    }
                    propertiesWithCaller.Add(key, value);
                }

                addSafe("CallerMemberName", memberName);
                // Keeps just the file name, not the full path.
                addSafe("CallerFilePath", Path.GetFileName(filePath));
                addSafe("CallerLineNumber", lineNumber.ToString());

                Log(memberName, propertiesWithCaller);
            }
            catch(Exception)
            {
                //ignore
            }
        }


    }
}
