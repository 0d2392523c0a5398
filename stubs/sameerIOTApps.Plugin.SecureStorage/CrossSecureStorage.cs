// Stand-in for the sameerIOTApps.Plugin.SecureStorage package, which can't be had here. The values are
// kept in a file in the app's private folder (Personal), so a restart of the app keeps them.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Plugin.SecureStorage.Abstractions;

namespace Plugin.SecureStorage.Abstractions
{
    public interface ISecureStorage
    {
        string GetValue(string key, string defaultValue = null);
        bool SetValue(string key, string value);
        bool DeleteKey(string key);
    }
}

namespace Plugin.SecureStorage
{
    public static class CrossSecureStorage
    {
        public static ISecureStorage Current { get; } = new FileStorage();

        sealed class FileStorage : ISecureStorage
        {
            readonly object _Gate = new object();

            static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "securestorage.json");

            public string GetValue(string key, string defaultValue = null)
            {
                lock (_Gate)
                    return Read().TryGetValue(key, out var value) ? value : defaultValue;
            }

            public bool SetValue(string key, string value)
            {
                if (string.IsNullOrWhiteSpace(key))
                    throw new ArgumentNullException(nameof(key));
                lock (_Gate)
                {
                    var values = Read();
                    values[key] = value;
                    Write(values);
                    return true;
                }
            }

            public bool DeleteKey(string key)
            {
                lock (_Gate)
                {
                    var values = Read();
                    if (!values.Remove(key))
                        return false;
                    Write(values);
                    return true;
                }
            }

            static Dictionary<string, string> Read()
            {
                return File.Exists(FilePath)
                    ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath))
                    : new Dictionary<string, string>();
            }

            static void Write(Dictionary<string, string> values)
            {
                // The values are written as plain JSON text here. The plugin keeps them in the
                // platform's secure store, the KeyStore on Android and the Keychain on iOS.
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(values));
            }
        }
    }
}
