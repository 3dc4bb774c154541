// Stand-in for the Unity engine (UnityEngine.SystemInfo): deviceUniqueIdentifier is a SHA-1 hex of this
// machine's id (/etc/machine-id when present, else the machine name), so it stays the same on one machine.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public static class SystemInfo
    {
        static string ms_DeviceUniqueIdentifier;

        public static string deviceUniqueIdentifier
        {
            get
            {
                if (ms_DeviceUniqueIdentifier == null)
                {
                    string source = null;
                    foreach (string file in new[] { "/etc/machine-id", "/var/lib/dbus/machine-id" })
                    {
                        if (File.Exists(file))
                        {
                            source = File.ReadAllText(file).Trim();
                            break;
                        }
                    }
                    if (string.IsNullOrEmpty(source))
                    {
                        source = Environment.MachineName;
                    }
                    byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(source));
                    ms_DeviceUniqueIdentifier = Convert.ToHexString(hash).ToLowerInvariant();
                }
                return ms_DeviceUniqueIdentifier;
            }
        }
    }
}
