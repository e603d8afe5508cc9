/*
 * Reads and writes values under the application's registry key and manages a per-user RunOnce
 * entry. Init has to run first: it checks four locations and remembers the first hive and path
 * that exist. Each value getter and setter goes through openSubKey. When Init found nothing,
 * getters return an empty string, 0 or false, and setters do nothing. GetStringValueKey does not
 * use Init and reads any path under the local-machine hive.
 */
using System;
using Microsoft.Win32;

namespace VALVANIA.EC.UI
{
    public class CRegHelper
    {
        private DebugPrint debugPrint;

        /// <summary>
        /// Of these names, CreateRegRunOnceKey uses RegInstallFolder to read the install path and
        /// RegApplicationApp as the program name; RegApplicationUI names the RunOnce value.
        /// </summary>
        private String RegSelletor = "SelleTor";
        private String RegApplication = "ExpressCache";
        private String RegApplicationUI = "ExpressCacheUI";
        private String RegApplicationApp = "ExpressCacheApp.exe";
        private String RegInstallFolder = "InstallPath";

        private String RegSelletorPath_x86 = "Software\\SelleTor\\ExpressCache";
        private String RegSelletorPath_x64 = "Software\\Wow6432Node\\SelleTor\\ExpressCache";
        /// <summary>
        /// Init sets this together with RegInstalledKey; both stay null if Init returns false.
        /// </summary>
        private String RegSelletorPath;

        private RegistryKey RegInstalledKey;

        public String RegECLocation = "SOFTWARE\\Zalvodor Corporation\\ExpressCache";
        public String RegECInstallFolderKey = "InstallFolder";

        public String RegAppInstallFolderKey = "InstallPath";
        public CRegHelper()
        {
            debugPrint = new DebugPrint();
        }

        /// <summary>
        /// Tries the current-user hive with the plain path, then with the Wow6432Node path, then
        /// the same two paths under the local-machine hive. The first key that opens decides
        /// RegSelletorPath and RegInstalledKey. Each key is opened read-only and closed at once,
        /// only to test that it exists.
        /// </summary>
        public bool Init()
        {
            RegistryKey subKey = null;
            subKey = Registry.CurrentUser.OpenSubKey(RegSelletorPath_x86, false);
            if (subKey != null)
            {
                RegSelletorPath = RegSelletorPath_x86;
                RegInstalledKey = Registry.CurrentUser;
                subKey.Close();
                return true;
            }
            subKey = Registry.CurrentUser.OpenSubKey(RegSelletorPath_x64, false);
            if (subKey != null)
            {
                RegSelletorPath = RegSelletorPath_x64;
                RegInstalledKey = Registry.CurrentUser;
                subKey.Close();
                return true;
            }
            subKey = Registry.LocalMachine.OpenSubKey(RegSelletorPath_x86, false);
            if (subKey != null)
            {
                RegSelletorPath = RegSelletorPath_x86;
                RegInstalledKey = Registry.LocalMachine;
                subKey.Close();
                return true;
            }
            subKey = Registry.LocalMachine.OpenSubKey(RegSelletorPath_x64, false);
            if (subKey != null)
            {
                RegSelletorPath = RegSelletorPath_x64;
                RegInstalledKey = Registry.LocalMachine;
                subKey.Close();
                return true;
            }
            return false;
        }
        /// <summary>
        /// Registers the app to start with -s at the current user's next logon; Windows removes
        /// RunOnce values after running them. The install path is joined directly to the program
        /// name, so it must end with a backslash, as in C:\App\.
        /// </summary>
        public void CreateRegRunOnceKey()
        {
            String strEntry;
            strEntry = "\"" + GetValueKey(RegInstallFolder) + RegApplicationApp + "\" -s";
            RegistryKey RegKey = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\RunOnce", true);
            if (RegKey != null)
            {
                RegKey.SetValue(RegApplicationUI, strEntry, RegistryValueKind.String);
                RegKey.Close();
            }
        }

        public void DeleteRegRunOnceKey()
        {
            RegistryKey RegKey = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\RunOnce", true);
            if (RegKey != null)
            {
                // Passing false makes DeleteValue do nothing when the value does not exist.
                RegKey.DeleteValue(RegApplicationUI, false);
                RegKey.Close();
            }
        }

        /// <summary>
        /// Opens the remembered key writable. Returns null when Init found no key or when the open
        /// throws, for example without write access to the local-machine hive.
        /// </summary>
        private RegistryKey openSubKey()
        {
            try
            {
                if (RegInstalledKey != null)
                {
                return RegInstalledKey.OpenSubKey(RegSelletorPath,true);
                }
                return null;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                debugPrint.print("openSubKey: Exception: " + e.Message);
                return null;
            }
        }

        public void SetValueKey(String name, String value)
        {
            RegistryKey subKey = openSubKey();
            if (subKey == null)
            {
                return;
            }
            subKey.SetValue(name, value, RegistryValueKind.String);
            subKey.Close();
            debugPrint.print("SetValueKey: name=" + name + " value=" + value);
        }

        /// <summary>
        /// Stores an integer as a DWORD, whereas SetValueKey stores text.
        /// </summary>
        public void SetUsedCacheKey(String name, int value)
        {
            RegistryKey subKey = openSubKey();
            if (subKey == null)
            {
                return;
            }
            subKey.SetValue(name, value, RegistryValueKind.DWord);
            subKey.Close();
            debugPrint.print("SetUsedCacheKey: name=" + name + " value=" + value);
        }

        /// <summary>
        /// Returns the value as text, or an empty string when the key or value is missing; a DWORD
        /// 5 comes back as "5".
        /// </summary>
        public String GetValueKey(String name)
        {
            RegistryKey subKey;
            String ret = String.Empty;
            subKey = openSubKey();
            if (subKey == null)
            {
                return ret;
            }
            object value = subKey.GetValue(name);
            if (value == null)
            {
                subKey.Close();
                return ret;
            }
            ret = value.ToString();
            subKey.Close();
            debugPrint.print("GetValueKey: name=" + name + " value=" + ret);
            return ret;
        }


        //Gets a String value from the LM root key
        public String GetStringValueKey(String location, String name)
        {
            // Opens the location read-only under the local-machine hive. Returns an empty string
            // when the key or value is missing.
            RegistryKey subKey;
            String ret = String.Empty;
            subKey = Registry.LocalMachine.OpenSubKey(location);
            if (subKey == null)
            {
                return ret;
            }
            object value = subKey.GetValue(name);
            if (value == null)
            {
                subKey.Close();
                return ret;
            }
            ret = value.ToString();
            subKey.Close();
            debugPrint.print("GetStringValueKey: name=" + name + " value=" + ret);
            return ret;
        }
        /// <summary>
        /// Returns 0 when the key or value is missing. Convert.ToInt32 throws for stored text that
        /// is not a number.
        /// </summary>
        public int GetIntValueKey(String name)
        {
            RegistryKey subKey;
            int ret = 0;
            subKey = openSubKey();
            if (subKey == null)
            {
                return ret;
            }
            object value = subKey.GetValue(name);
            if (value == null)
            {
                subKey.Close();
                return ret;
            }
            ret = Convert.ToInt32(value);
            subKey.Close();
            return ret;
        }
        /// <summary>
        /// The bool is written as a DWORD, true as 1 and false as 0, which GetBoolValueKey reads
        /// back.
        /// </summary>
        public void SetBoolValueKey(String name, Boolean value)
        {
            debugPrint.print("SetBoolValueKey: name=" + name + " value=" + value.ToString());
            RegistryKey subKey = openSubKey();
            if (subKey != null)
            {
                subKey.SetValue(name, value, RegistryValueKind.DWord);
                subKey.Close();
            }
        }

        /// <summary>
        /// Only a value whose text is exactly "1" counts as true. A missing value, 0, 2 or the text
        /// "true" all return false.
        /// </summary>
        public Boolean GetBoolValueKey(String name)
        {
            RegistryKey subKey = openSubKey();
            if (subKey == null)
            {
                return false;
            }
            object value = subKey.GetValue(name);
            subKey.Close();
            if (value == null)
            {
                return false;
            }
            if (value.ToString() == "1")
            {
                debugPrint.print("GetBoolValueKey: name=" + name + " value=" + value.ToString());
                return true;
            }
            debugPrint.print("GetBoolValueKey: name=" + name + " value=" + value.ToString()); 
            return false;
        }
    }
}
