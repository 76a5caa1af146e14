using System;
using System.Collections;
using System.IO;
using kagi.acg.decode;
using Microsoft.Win32;
using was.protect;
using Xunit;

namespace was.tests
{
    public class ProtectTests
    {
        /// <summary>
        /// Sets all four settings that CheckProtection needs. Each test passes its own key name, so
        /// the key files do not collide.
        /// </summary>
        private static Protect NewProtect(string keyName, int allowance)
        {
            Protect p = new Protect();
            p.Key = "k3y0f8ch";
            p.IV = "iv0f8chr";
            p.KeyName = keyName;
            p.Allowance = allowance;
            return p;
        }

        private static string KeyFile(string keyName)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), keyName);
        }

        [Fact]
        public void CheckProtectionNeedsAllFourSettings()
        {
            Protect p = new Protect();
            p.Key = "k3y0f8ch";
            p.IV = "iv0f8chr";
            p.KeyName = "test-unset";
            // Allowance is left unset.
            Assert.Throws<NotAllParametersSpecifiedException>(() => p.CheckProtection());
        }

        [Fact]
        public void FirstCheckStartsTheTrial()
        {
            string keyName = "test-" + Guid.NewGuid().ToString("N");
            Protect p = NewProtect(keyName, 30);
            Assert.Equal(ProtectionStatus.TrialPeriodRunning, p.CheckProtection());
            Assert.True(File.Exists(KeyFile(keyName)));
            // A repeated check on one object keeps the trial running with the full 30 days.
            Assert.Equal(ProtectionStatus.TrialPeriodRunning, p.CheckProtection());
            Assert.Equal(30, p.GetDaysRemaining());
        }

        [Fact]
        public void RunOutTrialStaysExpiredUntilANewKeyFile()
        {
            string keyName = "test-" + Guid.NewGuid().ToString("N");
            try
            {
                // Allowance -1 still lets the first check report a running trial. The second check
                // finds the trial over, and the expiry then holds even with a larger allowance.
                Assert.Equal(ProtectionStatus.TrialPeriodRunning, NewProtect(keyName, -1).CheckProtection());
                Assert.Equal(ProtectionStatus.TrialExpired, NewProtect(keyName, -1).CheckProtection());
                Assert.Equal(ProtectionStatus.TrialExpired, NewProtect(keyName, 3650).CheckProtection());

                Protect p = NewProtect(keyName, 3650);
                // Only a new key file lifts the expiry for this key.
                p.MakeNewKeyFile();
                Assert.Equal(ProtectionStatus.TrialPeriodRunning, p.CheckProtection());
            }
            finally
            {
                // The expiry mark is shared by every key; the other tests start without it.
                Registry.CurrentUser.OpenSubKey(@"Software\BraroMex\evtevo", true).DeleteValue("calibration", false);
            }
        }

        [Fact]
        public void PurchaseByABlackListedAddressIsRefused()
        {
            string keyName = "test-" + Guid.NewGuid().ToString("N");
            Protect p = NewProtect(keyName, 30);
            p.WritePerminantSeed("Blocked.User@Customer.example");
            Assert.Equal(ProtectionStatus.EMailBlackList, p.CheckProtection());
        }

        [Fact]
        public void CountValueReadsBack()
        {
            // The count value is static, so it is shared by every Protect.
            Protect.SetCountValue(5);
            Assert.Equal(5, Protect.GetCountValue());
        }

        private const string Config = "SDLGTH:2%SEQL:1%CONSTLGTH:1%MATH:5A,3S,2M,1A,0A,10S,4A,2M,%ASCDIG:3"
            + "%SCRMBL:D0,U1,C0,D1,S0,U0,D2,D3,%BASE:32%BASEMAP:ABCDEFGHJKLMNPQRSTUVWXYZ23456789%REGFRMT:####-####-####-####-^";

        private static DecodeRegCode NewDecoder()
        {
            DecodeRegCode decoder = new DecodeRegCode(false);
            Hashtable table = new Hashtable();
            decoder.populateConfigParamTable(Config, table);
            decoder.intialize(table);
            return decoder;
        }

        [Fact]
        public void DecodeRegCodeReadsAValidCode()
        {
            DecodeRegCode decoder = NewDecoder();
            Assert.True(decoder.decode("BN8J-895H-R7WQ-VWGU-L"));
            Assert.True(decoder.isRegCodeValid);
            Assert.Equal("AB", decoder.UserSeed);
            Assert.Equal("X", decoder.Constant);
            Assert.Equal("7", decoder.SequenceNumber);
            // The expected decade digit follows the clock. In 2024, (2024 - 2000) / 10 = 2 gives
            // "February 15,2025".
            Assert.Equal("February 15,20" + (DateTime.Now.Year - 2000) / 10 + "5", decoder.RegDate);

            decoder = NewDecoder();
            // Changing only the last character invalidates the code, and UserSeed stays null.
            decoder.decode("BN8J-895H-R7WQ-VWGU-M");
            Assert.False(decoder.isRegCodeValid);
            Assert.Null(decoder.UserSeed);
        }

        [Fact]
        public void BigIntArithmeticCarriesPastALong()
        {
            // 2^70 is far past long.MaxValue (about 9.2e18). These helpers take and return decimal
            // strings.
            Assert.Equal("1180591620717411303424", BigIntArithmetic.pow("2", 70));
            Assert.Equal("899999999999999999991", BigIntArithmetic.multiply("99999999999999999999", "9"));
            Assert.Equal("100000000000000000000", BigIntArithmetic.add("99999999999999999999", "1"));
        }
    }
}
