/*
 * Declares two ways to log an entry with optional string properties: under an explicit name, or
 * under the calling method's name.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace TelleRo.Services
{
    public interface ILoggingService
    {
        /// <summary>
        /// When the caller omits them, the compiler fills in the caller attributes with the calling
        /// member name, source file path and line number, so a call normally passes only
        /// properties.
        /// </summary>
        void LogWithCurrentMethodName(IDictionary<string, string> properties = null, [CallerMemberName] string memberName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = -1);
        void Log(string name, IDictionary<string, string> properties = null);
    }
}
