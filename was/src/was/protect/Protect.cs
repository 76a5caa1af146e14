/*
 * Tracks a trial or licence state in a DES-encrypted file in the local application data folder,
 * plus marker values under a per-user registry key. CheckProtection dispatches on the decrypted
 * text. A missing file is created and seeded with today's date, and the placeholder text is
 * replaced with today's date. A licence prefix sends the text after the comma to BlackList. Any
 * other text is treated as the trial start date, unless a registry marker already forces expiry.
 * Key, IV, KeyName and Allowance must all be set before CheckProtection is called.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Collections;
using System.Security.Permissions;

namespace was.protect
{
    public enum ProtectionStatus
    {
        TrialPeriodRunning,
        TrialExpired,
        Licenced,
        ErrorFindingKey,
        ErrorProcessingKey,
        EMailBlackList
    }

    public class Protect
    {
        /// <summary>
        /// Every path below is built as this folder, a backslash and _keyName.
        /// </summary>
        string _keyPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        string _key = null, _IV = null, _keyName = null;
        /// <summary>
        /// Trial length in days; zero counts as unset and makes CheckProtection throw.
        /// </summary>
        int _allowance = 0;
        static RegistryPermission _regPermission;
        static RegistryPermission _regPermission2;
        /// <summary>
        /// Created once in the constructor and thrown again on every call that lacks parameters.
        /// </summary>
        NotAllParametersSpecifiedException _notAllParametersSpecifiedException;
        

        public string KeyName
        {
            set { _keyName = value; }
        }

        /// <summary>
        /// Key and IV are turned into bytes with ASCII, so each must give the 8 bytes that DES
        /// requires.
        /// </summary>
        public string Key
        {
            set { _key = value; }
        }

        public string IV
        {
            set { _IV = value; }
        }

        public int Allowance
        {
            set { _allowance = value; }
        }


        #region Public methods
        public Protect()
        {
            _notAllParametersSpecifiedException = new NotAllParametersSpecifiedException();
        }

        public ProtectionStatus CheckProtection()
        {
            if (_key != null && _IV != null && _keyName != null && _allowance != 0)
            {
                if (File.Exists(_keyPath + "\\" + _keyName))
                {
                    string keyFileContents = ReadKeyFile();
                    // The placeholder written by MakeNewKeyFile marks a trial that has not
                    // started. Seeding swaps it for today's date, and a second read that still
                    // shows the placeholder means the rewrite did not take.
                    if (keyFileContents == "new key file")
                    {
                        try
                        {
                            SeedKeyFile();
                        }
                        catch (Exception)
                        {
                            return ProtectionStatus.ErrorProcessingKey;
                        }
                        if (ReadKeyFile() == "new key file") return ProtectionStatus.ErrorProcessingKey;
                        return ProtectionStatus.TrialPeriodRunning;
                    }
                    else
                    {
                        if (keyFileContents.StartsWith("licence has been purchased"))
                        {
                            // IndexOf gives -1 when there is no comma, so commaPos becomes 0 and
                            // the whole text is checked; "licence has been purchased,X1" yields
                            // "X1".
                            int commaPos = keyFileContents.IndexOf(",")+1;
                            string EMail = keyFileContents.Substring(commaPos, keyFileContents.Length - commaPos);
                            if (BlackList.IsBlackListed(EMail)) return ProtectionStatus.EMailBlackList;
                            return ProtectionStatus.Licenced;
                        }
                        else
                        {
                            // Once the registry marker exists, the trial stays expired even if the
                            // file's date is still within the allowance.
                            if (RegistryExpiredMarker())
                                return ProtectionStatus.TrialExpired;
                            else
                            {
                                if (CheckAllowance(keyFileContents))
                                {
                                    return ProtectionStatus.TrialPeriodRunning;
                                }
                                else
                                {
                                    // Writes the marker so that later calls take the TrialExpired
                                    // branch above without parsing the date.
                                    MarkExpiredInReg();
                                    return ProtectionStatus.TrialExpired;
                                }
                            }

                        }
                    }
                }
                else
                {
                    // With no file, a placeholder is written and immediately replaced by today's
                    // date, which starts the trial.
                    MakeNewKeyFile();
                    SeedKeyFile();
                    return ProtectionStatus.TrialPeriodRunning;
                }
            }
            else
                throw _notAllParametersSpecifiedException;
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Decrypts the whole file with DES, using the ASCII bytes of _key and _IV. A missing file,
        /// a wrong key or bad padding is swallowed and yields the empty string.
        /// </summary>
        private string ReadKeyFile()
        {
            FileStream fileStream = null;
            StreamReader streamReader = null;
            string keyContents = "";
            try
            {
                fileStream = new FileStream(_keyPath + "\\" + _keyName, FileMode.Open, FileAccess.Read);

                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                des.Key = Encoding.ASCII.GetBytes(_key);
                des.IV = Encoding.ASCII.GetBytes(_IV);
                CryptoStream cryptoStream = new CryptoStream(fileStream, des.CreateDecryptor(), CryptoStreamMode.Read);

                streamReader = new StreamReader(cryptoStream);
                keyContents = streamReader.ReadToEnd();
            }
            catch (Exception)
            {
            }
            finally{
				try
				{
					// Closing the reader also closes the CryptoStream and the file beneath it;
					// errors while closing are ignored.
					if (streamReader != null) streamReader.Close();
					if (fileStream != null) 
					{
						fileStream.Close();
					}
				}
				catch (Exception)
				{}
            }
            return keyContents;
        }

        private void SeedKeyFile()
        {
            // Runs only when the file exists. It writes DateTime.Today in the current culture's
            // format, which CheckAllowance and GetDaysRemaining parse back with
            // Convert.ToDateTime.
            if (!File.Exists(_keyPath + "\\" + _keyName)) return;
            File.Delete(_keyPath + "\\" + _keyName);
            WriteToSeed(DateTime.Today.ToString());
        }

        public void MakeNewKeyFile()
        {
            // Replaces any existing file with the placeholder text that CheckProtection reads as
            // an unstarted trial.
            if (File.Exists(_keyPath + "\\" + _keyName)) File.Delete(_keyPath + "\\" + _keyName);
            WriteToSeed("new key file");
        }

        private bool CheckAllowance(string dateString)
        {
            try
            {
                DateTime start = Convert.ToDateTime(dateString);
                DateTime today = DateTime.Today;
                DateTime end = start.AddDays(_allowance);
                // Strictly before start plus _allowance: with start day D and allowance 30, day
                // D+29 returns true and day D+30 returns false.
                if (today.CompareTo(end) < 0) return true;
                return false;
            }
            catch (Exception)
            {
                // Text that does not parse as a date counts as still within the trial.
                return true;
            }
        }

        public void WritePerminantSeed(string userID)
        {
            if (File.Exists(_keyPath + "\\" + _keyName)) File.Delete(_keyPath + "\\" + _keyName);
            // The text after the first comma is what CheckProtection later checks against
            // BlackList; the same userID is also stored in the registry.
            WriteToSeed("licence has been purchased," + userID);
            putUserIDInRegistry(userID);
        }

        private void WriteToSeed(string text)
        {
            CryptoStream cryptoStream = null;
            FileStream fileStream = null;
            try
            {
                // FileMode.Create truncates any existing file. Errors are printed and not
                // rethrown, so callers see no failure.
                fileStream = new FileStream(_keyPath + "\\" + _keyName, FileMode.Create, FileAccess.Write);
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                des.Key = Encoding.ASCII.GetBytes(_key);
                des.IV = Encoding.ASCII.GetBytes(_IV);
                
                cryptoStream = new CryptoStream(fileStream, des.CreateEncryptor(), CryptoStreamMode.Write);
                byte[] dt = Encoding.ASCII.GetBytes(text);
                cryptoStream.Write(dt, 0, dt.Length);
            }
			catch (Exception e)
			{
				Console.WriteLine(e.ToString());
			}
			finally
            {
				try
				{                
					if (cryptoStream != null)
					{
						cryptoStream.Flush();
						// Closing the CryptoStream writes the final padded DES block; Flush alone
						// leaves the file incomplete.
						cryptoStream.Close();
					}
					if (fileStream != null) fileStream.Close();
				}
				catch (Exception)
				{}
            }
        }
        public int GetDaysRemaining()
        {
            TimeSpan days=new TimeSpan();
            string installed = ReadKeyFile();
            try
            {
                DateTime installedDate = Convert.ToDateTime(installed);
                DateTime expiryDate = installedDate.AddDays(_allowance);
                DateTime today = DateTime.Today;
                // Whole days left: with install day D, allowance 30 and today D+10, the result is
                // 20. If the file holds no parseable date, days stays zero and 0 is returned.
                days = TimeSpan.FromTicks((expiryDate.Ticks - today.Ticks));
                Console.WriteLine("Installed Date:" + installedDate.ToShortDateString() + " Allowance:" + _allowance);
                Console.WriteLine("Expire Date:" + expiryDate.ToShortDateString());
                Console.WriteLine("Current Date:" + today.ToShortDateString() + " Remaining Allowance:" + days.Days);
            }
            catch (Exception)
            {
            }
            return days.Days; ;
        }

        /// <summary>
        /// Opens HKCU\Software for writing, then opens or creates a company subkey and a product
        /// subkey below it, and returns the innermost key. If either step throws, it returns
        /// HKCU\Software itself, so values are then written there. Callers own the returned key.
        /// </summary>
        static RegistryKey RegistryPreAmble()
        {
            _regPermission = new RegistryPermission(
                          RegistryPermissionAccess.AllAccess,
                          @"HKEY_CURRENT_USER\Software");
            RegistryKey r = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software", true);
            ArrayList names = new ArrayList(r.GetSubKeyNames());
            try
            {
                if (!names.Contains("BraroMex"))
                    r = r.CreateSubKey("BraroMex");
                else
                    r = r.OpenSubKey("BraroMex", true);
            }
            catch (Exception)
            {
                r = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software", true);
                return r;
            }
            _regPermission2 = new RegistryPermission(
                  RegistryPermissionAccess.AllAccess,
                  @"HKEY_CURRENT_USER\Software\BraroMex");
            try
            {
                names.Clear();
                names.AddRange(r.GetSubKeyNames());
                if (!names.Contains("evtevo"))
                    r = r.CreateSubKey("evtevo");
                else
                    r = r.OpenSubKey("evtevo", true);
            }
            catch (Exception)
            {
                r = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software", true);
                return r;
            }
            return r;
        }

        void MarkExpiredInReg()
        {
            RegistryKey r =  RegistryPreAmble();
            // Only the presence of this value name matters; RegistryExpiredMarker checks the name,
            // not the stored value.
            r.SetValue("calibration", "100");
            r.Close();
        }


        bool RegistryExpiredMarker()
        {
            RegistryKey r =  RegistryPreAmble();
            // True as soon as the marker name is found among the key's value names.
            string[] values = r.GetValueNames();
            foreach (string value in values)
            {
                if (value == "calibration")
                {
                    return true;
                }
            }
            return false;
        }
        
        void putUserIDInRegistry(string userID)
        {
            RegistryKey r = RegistryPreAmble();
            r.SetValue("UserId", userID);
            r.Close();
        }
        #endregion
        
        static public void SetCountValue(long count)
        {
            RegistryKey r = RegistryPreAmble();
            // SetValue without a value kind stores a long as a string value, which is why
            // GetCountValue casts the value to string before parsing it.
            r.SetValue("c_calibration", count);
            r.Close();
        }

        static public long GetCountValue()
        {
            // Returns 0 when the value is absent or when any registry or parse step throws.
            try
            {
                RegistryKey r = RegistryPreAmble();
                string[] values = r.GetValueNames();
                foreach (string value in values)
                {
                    if (value == "c_calibration")
                    {
                        return Convert.ToInt64((string)r.GetValue("c_calibration"));
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception in GetCountValue() - will return 0 \r\n " + e.ToString());
            }
            return 0;
        }

    }
}
