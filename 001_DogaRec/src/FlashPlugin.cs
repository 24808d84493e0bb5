/*
 * Detects the plugin from whether its key exists under HKEY_LOCAL_MACHINE, and reads the
 * CurrentVersion value from that key. A missing key gives false or an empty string.
 */
using Microsoft.Win32;
using System;

namespace DogaRec
{
    class FlashPlugin
    {
        /// <summary>
        /// インストールされているかをチェック
        /// </summary>
        /// <returns>true:インストール済み false:未インストール</returns>

        public static bool IsInstalled()
        {
            using (RegistryKey myKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Macromedia\FlashPlayer"))
            {
                if (myKey != null)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        public static string GetFlashPlayerVersionString()
        {
            using (RegistryKey myKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Macromedia\FlashPlayer"))
            {
                if (myKey != null)
                {
                    // Convert.ToString turns a missing value (null) into an empty string, so this
                    // method never returns null.
                    return Convert.ToString(myKey.GetValue("CurrentVersion"));
                }
                else
                {
                    return string.Empty;
                }
            }
        }
    }
}
