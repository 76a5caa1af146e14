/*
 * Stores user options as named values under a per-user registry key and reads them back, falling
 * back to fixed defaults. RegistryPreAmble opens or creates the key chain. readKeyValue and
 * setKeyValue each call it, use the returned key once and close it, so every read or write reopens
 * the registry. The typed getters and setters wrap those two with fixed value names. Booleans are
 * stored as text and compared on read, enums are stored as ints and cast back, and an absent value
 * yields the getter's default.
 */
using System;
using Microsoft.Win32;
using System.Security.Permissions;
using DSGraphLibs;
using System.Collections;

namespace was.evtevo.optionsengine
{
    public class OptionsEngine
    {
        /// <summary>
        /// Both permission objects are reassigned on every RegistryPreAmble call and are not
        /// otherwise used in this class.
        /// </summary>
        static RegistryPermission _regPermission;
        static RegistryPermission _regPermission2;
        /// <summary>
        /// Returns HKCU\Software\BraroMex\Evtevo, creating missing levels on the way. If creating
        /// or opening a level throws, HKCU\Software itself is returned, so values would then be
        /// read from and written to that key instead.
        /// </summary>
        private static RegistryKey RegistryPreAmble() {
            _regPermission = new RegistryPermission(RegistryPermissionAccess.AllAccess, @"HKEY_CURRENT_USER\Software");   
            RegistryKey regKey;
            RegistryKey parentKey;
            regKey = Registry.CurrentUser.OpenSubKey("Software",true);
            // The subkey names decide between CreateSubKey and OpenSubKey, and ArrayList.Contains
            // matches them by exact string equality.
            ArrayList allkeys = new ArrayList(regKey.GetSubKeyNames());
            bool found = false;
            try {
                found = allkeys.Contains("BraroMex");
                parentKey = regKey;
                if (!found)
                    regKey = regKey.CreateSubKey("BraroMex");
                else
                    regKey = regKey.OpenSubKey("BraroMex", true);
                // The parent handle is closed only after the child key has been obtained, so the
                // returned key stays open for the caller.
                parentKey.Close();
            } catch (Exception e) {
                regKey = Registry.CurrentUser.OpenSubKey("Software", true);
                return regKey;
            }
            _regPermission2 = new RegistryPermission(RegistryPermissionAccess.AllAccess, @"HKEY_CURRENT_USER\Software\BraroMex");
            try {
                // The list is cleared first so that names found directly under Software do not
                // count as children of the vendor key.
                allkeys.Clear();
                allkeys.AddRange(regKey.GetSubKeyNames());
                found = allkeys.Contains("Evtevo");
                parentKey = regKey;
                if (!found)
                    regKey = regKey.CreateSubKey("Evtevo");
                else
                    regKey = regKey.OpenSubKey("Evtevo", true);
                parentKey.Close();
            } catch (Exception e) {
                regKey = Registry.CurrentUser.OpenSubKey("Software", true);
                return regKey;
            }
            return regKey;
        }

        /// <summary>
        /// Scans the value names for an exact match with keyname, then closes the key on both
        /// paths. Null means the value is absent, which each getter turns into its own default.
        /// </summary>
        public static object readKeyValue(string keyname) {
            RegistryKey regKey = RegistryPreAmble();
            string[] allkeys = regKey.GetValueNames();
            foreach (string key in allkeys) {
                if (key.Equals(keyname)) {
                    object value = regKey.GetValue(keyname);
                    regKey.Close();
                    return value;
                }
            }
            regKey.Close();
            return null;
        }
        /// <summary>
        /// SetValue picks the registry type from the .NET type. An int is stored as a DWORD, while
        /// a string, or any other object through ToString, is stored as text, so bool true becomes
        /// "True".
        /// </summary>
        public static void setKeyValue(string keyname, object value) {
            RegistryKey regKey = RegistryPreAmble();
            regKey.SetValue(keyname, value);
            regKey.Close();
        }
        /// <summary>
        /// Returns true if Save to iTunes is selected.
        /// </summary>
        /// <returns>Returns true if Save to iTunes is selected.</returns>
        public static bool GetSavePreferenceToITunes() {
            object val = readKeyValue("iTunesSave");
            if (val == null)
                return false;
            // The comparison is exact, so it matches the "True" that SetSavePreferenceToDisk
            // writes through bool's ToString.
            return ((string)val) == "True";
        }
        /// <summary>
        /// Returns true if Save to Disk is selected.
        /// </summary>
        /// <returns>Returns true if Save to Disk is selected.</returns>
        public static bool GetSavePreferenceToDisk() {
            object val = readKeyValue("DiskSave");
            // Unlike the iTunes flag, saving to disk defaults to true when nothing is stored.
            if (val == null)
                return true;
            return ((string)val) == "True";
        }

        public static void SetSavePreferenceToDisk(bool set) {
            // Both flags are written as opposites, so after this call exactly one of the two save
            // targets is set.
            setKeyValue("DiskSave", set);
            setKeyValue("iTunesSave", !set);
        }
        public static void SetSavePath(string path) {
            setKeyValue("SavePath", path);
        }
        public static string GetSavePath() {
            object val = readKeyValue("SavePath");
            if (val == null)
                return Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            return (string)val;
        }
        public static void SetVideoFormat(EVideoDevice device) {
            // The enum is written as its int value. GetVideoFormat unboxes the stored DWORD back
            // to the enum, so, for example, PSP is stored as 4.
            setKeyValue("videoFormat", (int)device);
        }
        public static EVideoDevice GetVideoFormat() {
            object val = readKeyValue("videoFormat");
            if (val == null)
                return EVideoDevice.PC;
            // This cast expects the value to be a DWORD, as SetVideoFormat writes it.
            return (EVideoDevice)val;
        }

        public static void SetPSPResolution(EResolution res) {
            setKeyValue("pspSize", (int)res);
        }
        public static EResolution GetPSPResolution() {
            object val = readKeyValue("pspSize");
            if (val == null)
                return EResolution.W640xH480;          
            return (EResolution)val;
        }

        public static void SetIPODResolution(EResolution res) {
            setKeyValue("ipodSize", (int)res);
        }
        public static EResolution GetIPODResolution() {
            object val = readKeyValue("ipodSize");
            if (val == null)
                return EResolution.W640xH480;
            return (EResolution)val;
        }
        public static void SetPCVideoFormat(EFormat fmt) {
            setKeyValue("videoFormatPC", (int)fmt);
        }
        public static EFormat GetPCVideoFormat() {
            object val = readKeyValue("videoFormatPC");
            if (val == null)
                return EFormat.FORMAT_MPEG4;
            return (EFormat)val;
        }
        public static void SetIPODVideoFormat(EFormat fmt) {
            setKeyValue("videoFormatIPOD", (int)fmt);
        }
        public static EFormat GetIPODVideoFormat() {
            object val = readKeyValue("videoFormatIPOD");
            if (val == null)
                return EFormat.FORMAT_H264;
            return (EFormat)val;
        } 
        public static void SetDoNotShowWiFiMessage (bool dontshow){
            // Writes capitalised text, whereas the SetOptOut and SetShowScanner setters below
            // write lower case. The getters lower-case the value before comparing, so either form
            // reads back correctly.
            setKeyValue("DoNotShowWiFiMessage", dontshow ? "True" : "False");
        }
        public static bool GetDoNotShowWiFiMessage ()
        {
            object val = readKeyValue("DoNotShowWiFiMessage");
            if (val == null)
                return false;
            // Only "false", in any case, reads as false. Any other text, such as "no", reads as
            // true.
            return ((string)val).ToLower() == "false" ? false : true;
        }
        public static void SetOptOut(bool option)
        {
            setKeyValue("StatisticsOptOut", option ? "true" : "false");
        }
        public static bool GetOptOut()
        {
            object val = readKeyValue("StatisticsOptOut");
            if (val == null)
                return false;
            return ((string)val).ToLower() == "false" ? false : true;
        }
        public static void SetShowScanner(bool option)
        {
            setKeyValue("ShowScanner", option ? "true" : "false");
        }
        public static bool GetShowScanner()
        {
            object val = readKeyValue("ShowScanner");
            if (val == null)
                return false;
            return ((string)val).ToLower() == "false" ? false : true;
        }
    }
    /// <summary>
    /// The numbering starts at 1 and the rest follow on, so iPod is 2, iPhone 3, PSP 4, Zune 5 and
    /// FLV 6. These ints are what the registry holds.
    /// </summary>
    public enum EVideoDevice {
        PC = 1,
        iPod,iPhone,PSP,Zune,FLV
    }
}
