using System;
using Microsoft.Win32;

namespace TaggOffline.Common
{
    /// <summary>
    /// Reads and writes Ellelia's values under HKCU\SOFTWARE\ELLELIA.
    /// </summary>
    public class MyRegistry
    {
        private const string subKey = @"SOFTWARE\ELLELIA";

        /// <summary>
        /// Returns the value as a string, or null when the key or the value is absent.
        /// </summary>
        public string Read(string KeyName)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(subKey))
            {
                object value = key == null ? null : key.GetValue(KeyName);
                return value == null ? null : value.ToString();
            }
        }

        public void Write(string KeyName, object Value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(subKey))
            {
                key.SetValue(KeyName, Value.ToString());
            }
        }
    }
}
