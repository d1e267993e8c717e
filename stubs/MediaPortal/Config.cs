// Stand-in for the MediaPortal host (see README.md): the host's folders, of which the plug-in
// uses the config folder, beside the host's own files.
using System;
using System.IO;

namespace MediaPortal.Configuration
{
    public static class Config
    {
        public enum Dir
        {
            Config
        }

        public static string GetFile(Dir dir, string fileName)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, dir.ToString(), fileName);
        }
    }
}

// The plug-in names these namespaces in its using lines and uses nothing from them.
namespace MediaPortal.Player { internal static class Unused { } }
namespace MediaPortal.Util { internal static class Unused { } }
namespace MediaPortal.Profile { internal static class Unused { } }
