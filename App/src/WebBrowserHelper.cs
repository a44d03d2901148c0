using System;
using Microsoft.Win32;

namespace App
{
    public static class WebBrowserHelper
    {
        private const string KEmulationKey = @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION";

        /// <summary>
        /// Makes the WinForms WebBrowser of this program render as the installed Internet Explorer
        /// (11, 10, 9 or 8 in its standards mode) instead of IE7, through the per-user
        /// FEATURE_BROWSER_EMULATION value named after the exe.
        /// </summary>
        public static void FixBrowserVersion(string aAppName)
        {
            int value = GetEmulationValue(GetInstalledIEMajorVersion());
            using (var key = Registry.CurrentUser.CreateSubKey(KEmulationKey))
            {
                key.SetValue(aAppName + ".exe", value, RegistryValueKind.DWord);
                // A debugger host runs the exe as NAME.vshost.exe.
                key.SetValue(aAppName + ".vshost.exe", value, RegistryValueKind.DWord);
            }
        }

        private static int GetInstalledIEMajorVersion()
        {
            using (var ie = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Internet Explorer"))
            {
                if (ie == null)
                {
                    return 7;
                }
                // IE10 and later keep their real version in svcVersion; Version reads 9.x there.
                var version = (ie.GetValue("svcVersion") ?? ie.GetValue("Version") ?? "7").ToString();
                int major;
                return int.TryParse(version.Split('.')[0], out major) ? major : 7;
            }
        }

        private static int GetEmulationValue(int aMajorVersion)
        {
            if (aMajorVersion >= 11)
                return 11001;
            if (aMajorVersion == 10)
                return 10001;
            if (aMajorVersion == 9)
                return 9999;
            if (aMajorVersion == 8)
                return 8888;
            return 7000;
        }
    }
}
