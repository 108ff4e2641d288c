/*
 * Tests for the form and entry point, which call non-public members through reflection. The Main
 * test clears the browser emulation registry value and then runs Program.Main. While Main runs, an
 * Application.Idle handler records the first open form's title and first control, then closes that
 * form. The test then checks the registry value that Main wrote.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace QrUrlPortable.Tests
{
    public class MainFormTests
    {
        private const string HomeUrl = "https://homepage.example/";
        private const string EmulationKey =
            @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION";

        [Fact]
        public void MainSetsInternetExplorer11ModeAndOpensTheWindow()
        {
            string title = null;
            Control firstControl = null;
            EventHandler closeFirstForm = (sender, e) =>
            {
                // Idle fires many times, so capture only once, and only after a form is open.
                if (title != null || Application.OpenForms.Count == 0)
                    return;
                Form form = Application.OpenForms[0];
                title = form.Text;
                firstControl = form.Controls[0];
                // The test relies on closing this form to end Main's message loop, so that Invoke
                // returns.
                form.Close();
            };

            // Removing any existing value first means the later assertion proves that Main writes
            // it; passing false avoids an exception when the value is absent.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(EmulationKey))
                key.DeleteValue("QrUrlPortable.exe", false);

            Application.Idle += closeFirstForm;
            try
            {
                typeof(Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            }
            finally
            {
                // Idle is a static event, so unsubscribe to keep this handler from running during
                // later tests.
                Application.Idle -= closeFirstForm;
            }

            Assert.Equal("QR - URL", title);
            Assert.IsType<WebBrowser>(firstControl);
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(EmulationKey))
                Assert.Equal(11001, key.GetValue("QrUrlPortable.exe"));
        }

        [Theory]
        [InlineData(Keys.F5, true)]
        [InlineData(Keys.Control | Keys.R, true)]
        [InlineData(Keys.Alt | Keys.Home, true)]
        [InlineData(Keys.F11, true)]
        [InlineData(Keys.Alt | Keys.Enter, true)]
        [InlineData(Keys.R, false)]
        [InlineData(Keys.Home, false)]
        public void KeysAreHandledOrLeftAlone(Keys keyData, bool handled)
        {
            using (MainForm form = new MainForm(HomeUrl))
            {
                KeyEventArgs e = new KeyEventArgs(keyData);
                // OnKeyDown is protected, so reflection calls it; it raises KeyDown and runs any
                // override on the form.
                typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(form, new object[] { e });

                Assert.Equal(handled, e.Handled);
                // Each handled key must also suppress its key press, while bare R and Home without
                // modifiers must pass through untouched.
                Assert.Equal(handled, e.SuppressKeyPress);
            }
        }

        [Fact]
        public void NewWindowIsCancelled()
        {
            using (MainForm form = new MainForm(HomeUrl))
            {
                WebBrowser browser = (WebBrowser)form.Controls[0];
                CancelEventArgs e = new CancelEventArgs();
                // OnNewWindow raises the NewWindow event; the form's handler must set Cancel to
                // block the separate window.
                typeof(WebBrowser).GetMethod("OnNewWindow", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(browser, new object[] { e });

                Assert.True(e.Cancel);
            }
        }
    }
}
