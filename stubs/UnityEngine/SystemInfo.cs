// Stand-in for Unity's engine (UnityEngine): SystemInfo, the machine the game runs on (no graphics device: only uncompressed texture formats).
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public static class SystemInfo
    {
        public static string deviceModel { get { return Environment.MachineName; } }

        public static string deviceUniqueIdentifier
        {
            get
            {
                // The id is a SHA-1 hash of the machine name and user name, so it changes if
                // either changes; Unity derives its id from the device's hardware or platform
                // identifiers.
                byte[] hash = SHA1.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
                return Convert.ToHexString(hash).ToLowerInvariant();
            }
        }

        public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }

        public static string processorType { get { return RuntimeInformation.ProcessArchitecture.ToString(); } }

        public static int processorCount { get { return Environment.ProcessorCount; } }

        public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }

        /// <summary>
        /// The graphics values are fixed here, unlike Unity, which reports the graphics device the
        /// game actually runs on.
        /// </summary>
        public static string graphicsDeviceVersion { get { return "Null Device"; } }

        public static int graphicsShaderLevel { get { return 0; } }

        public static bool SupportsTextureFormat(TextureFormat format)
        {
            switch (format)
            {
                case TextureFormat.Alpha8:
                case TextureFormat.ARGB4444:
                case TextureFormat.RGB24:
                case TextureFormat.RGBA32:
                case TextureFormat.ARGB32:
                case TextureFormat.RGB565:
                case TextureFormat.R16:
                case TextureFormat.RGBA4444:
                case TextureFormat.BGRA32:
                    return true;
                default:
                    return false;
            }
        }
    }
}
