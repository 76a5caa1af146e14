/*
 * Checks the billing wrapper's purchase and serial answers against the billing control's static
 * results, the registration answer, the options engine's preferences with their defaults, and the
 * hint behaviour of TextBoxWithHint on a live form. The billing test changes shared static answers
 * and puts them back. The preferences test wipes the program's registry key first. Both therefore
 * depend on tests not running in parallel.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DSGraphLibs;
using ESELLERATECONTROL350Lib;
using Microsoft.Win32;
using was.controls;
using was.eswrapper;
using was.evtevo.optionsengine;
using was.protect;
using Xunit;

namespace was.tests
{
    public class DesktopJobsTests
    {
        [Fact]
        public void PurchaseAndSerialAnswerWhatTheBillingServiceSays()
        {
            ECWrapper wrapper = new ECWrapper();
            // With the default control results, the wrapper reports no purchase and an invalid
            // serial.
            Assert.False(wrapper.Purchase("PUB", "ESELLER", "PREVIEW", "http://127.0.0.1/error"));
            Assert.False(wrapper.ValidateSerialNumber("SN-1", "name", "KEY"));
            try
            {
                // A purchase result of 0 and a validation result of 3 both turn into true.
                eSellerClass.PurchaseResult = 0;
                eSellerClass.ValidateResult = 3;
                Assert.True(wrapper.Purchase("PUB", "ESELLER", "PREVIEW", "http://127.0.0.1/error"));
                Assert.True(wrapper.ValidateSerialNumber("SN-1", "name", "KEY"));
            }
            finally
            {
                // The unpaid defaults are put back even when an assertion fails, because the
                // fields are static and every test shares them.
                eSellerClass.PurchaseResult = 1;
                eSellerClass.ValidateResult = -1;
            }
        }

        [Fact]
        public void RegisterInHouseAnswersNotRegistered()
        {
            // The registration call leaves registered false, so in-house registration answers
            // false.
            Assert.False(KRMRegistration.RegisterInHouse(false));
        }

        [Fact]
        public void PreferencesHaveDefaultsAndReadBack()
        {
            // Removing the key, with no error if it is absent, makes each getter below fall back
            // to its default.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\BraroMex\Evtevo", false);
            Assert.True(OptionsEngine.GetSavePreferenceToDisk());
            Assert.False(OptionsEngine.GetSavePreferenceToITunes());
            Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), OptionsEngine.GetSavePath());
            Assert.Equal(EVideoDevice.PC, OptionsEngine.GetVideoFormat());
            Assert.Equal(EResolution.W640xH480, OptionsEngine.GetPSPResolution());
            Assert.Equal(EResolution.W640xH480, OptionsEngine.GetIPODResolution());
            Assert.Equal(EFormat.FORMAT_MPEG4, OptionsEngine.GetPCVideoFormat());
            Assert.Equal(EFormat.FORMAT_H264, OptionsEngine.GetIPODVideoFormat());
            Assert.False(OptionsEngine.GetDoNotShowWiFiMessage());
            Assert.False(OptionsEngine.GetOptOut());
            Assert.False(OptionsEngine.GetShowScanner());

            // Turning disk saving off turns iTunes saving on, and back again; in each case here
            // the two getters answer as opposites.
            OptionsEngine.SetSavePreferenceToDisk(false);
            Assert.False(OptionsEngine.GetSavePreferenceToDisk());
            Assert.True(OptionsEngine.GetSavePreferenceToITunes());
            OptionsEngine.SetSavePreferenceToDisk(true);
            Assert.True(OptionsEngine.GetSavePreferenceToDisk());
            Assert.False(OptionsEngine.GetSavePreferenceToITunes());
            // A folder that need not exist is read back unchanged.
            OptionsEngine.SetSavePath("/videos/saved");
            Assert.Equal("/videos/saved", OptionsEngine.GetSavePath());
            OptionsEngine.SetVideoFormat(EVideoDevice.PSP);
            Assert.Equal(EVideoDevice.PSP, OptionsEngine.GetVideoFormat());
            OptionsEngine.SetPSPResolution(EResolution.W368xH208);
            Assert.Equal(EResolution.W368xH208, OptionsEngine.GetPSPResolution());
            OptionsEngine.SetIPODResolution(EResolution.QVGA);
            Assert.Equal(EResolution.QVGA, OptionsEngine.GetIPODResolution());
            OptionsEngine.SetPCVideoFormat(EFormat.FORMAT_WMV);
            Assert.Equal(EFormat.FORMAT_WMV, OptionsEngine.GetPCVideoFormat());
            OptionsEngine.SetIPODVideoFormat(EFormat.FORMAT_3GPP);
            Assert.Equal(EFormat.FORMAT_3GPP, OptionsEngine.GetIPODVideoFormat());
            OptionsEngine.SetDoNotShowWiFiMessage(true);
            Assert.True(OptionsEngine.GetDoNotShowWiFiMessage());
            OptionsEngine.SetOptOut(true);
            Assert.True(OptionsEngine.GetOptOut());
            OptionsEngine.SetShowScanner(true);
            Assert.True(OptionsEngine.GetShowScanner());
            // Setting the flag false after true shows it is written both ways, not only set.
            OptionsEngine.SetShowScanner(false);
            Assert.False(OptionsEngine.GetShowScanner());
        }

        [Fact]
        public void TextBoxWithHintShowsTheHintWhileEmpty()
        {
            // The box shows its hint only while empty and unfocused, so focus starts on the other
            // box. The form must be shown for Focus to take, and DoEvents lets the focus events
            // run before each check.
            using (Form form = new Form())
            {
                TextBoxWithHint box = new TextBoxWithHint();
                TextBox other = new TextBox();
                form.Controls.Add(other);
                form.Controls.Add(box);
                form.Show();
                other.Focus();
                Application.DoEvents();

                // Setting the hint puts it into Text in gray, while GetText still reports empty.
                box.Hint = "Search";
                Assert.Equal("Search", box.Text);
                Assert.Equal(Color.Gray, box.ForeColor);
                Assert.Equal("", box.GetText());

                // Entering the empty box clears the hint and turns the text black.
                box.Focus();
                Application.DoEvents();
                Assert.Equal("", box.Text);
                Assert.Equal(Color.Black, box.ForeColor);

                // Leaving the box while it is empty brings the hint back.
                other.Focus();
                Application.DoEvents();
                Assert.Equal("Search", box.Text);
                Assert.Equal(Color.Gray, box.ForeColor);

                // Real text turns black at once, even without focus, and survives a focus round
                // trip.
                box.SetText("cats");
                Assert.Equal(Color.Black, box.ForeColor);
                Assert.Equal("cats", box.GetText());
                box.Focus();
                Application.DoEvents();
                other.Focus();
                Application.DoEvents();
                Assert.Equal("cats", box.GetText());

                // ClearToHint drops the text and shows the hint again.
                box.ClearToHint();
                Assert.Equal("Search", box.Text);
                Assert.Equal(Color.Gray, box.ForeColor);
                Assert.Equal("", box.GetText());
            }
        }
    }
}
