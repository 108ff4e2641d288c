/*
 * Opens one fixed web address in an embedded WebBrowser control inside a fixed-size window. Before
 * the form is built, Main writes a per-user registry value under the executable's file name that
 * asks for IE11 emulation. MainForm navigates once the window is shown, and it keeps pages that
 * would open a new window inside the same control. Keyboard handling swallows full-screen keys and
 * adds reload and return-home shortcuts.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;

namespace QrUrlPortable
{
    internal static class Program
    {
        private const string HomeUrl = "https://homepage.example/";

        /// <summary>
        /// The WebBrowser ActiveX control needs a single-threaded apartment, so Main must keep this
        /// attribute.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            // Called before MainForm creates the WebBrowser, so the emulation value is already in
            // the registry when the control loads.
            BrowserEmulation.EnableInternetExplorer11Mode();

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm(HomeUrl));
        }
    }

    internal static class BrowserEmulation
    {
        public static void EnableInternetExplorer11Mode()
        {
            try
            {
                // The registry entry is keyed by the bare file name, such as "App.exe", not the
                // full path, so a renamed executable gets a new entry.
                string exeName = Path.GetFileName(Assembly.GetExecutingAssembly().Location);

                // CreateSubKey opens the key or creates it under HKEY_CURRENT_USER, so no
                // administrator rights are needed; the value is rewritten on every start.
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(
                    @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION"))
                {
                    if (key != null)
                        key.SetValue(exeName, 11001, RegistryValueKind.DWord);
                }
            }
            catch
            {
                // Если реестр недоступен, сайт всё равно попробует открыться,
                // но лучше работать в режиме IE11.
            }
        }
    }

    internal sealed class MainForm : Form
    {
        private readonly string homeUrl;
        private readonly WebBrowser browser;

        public MainForm(string url)
        {
            homeUrl = url;

            Text = "QR - URL";
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = true;
            ShowIcon = true;
            SetWindowIcon();

            KeyPreview = true;
            ClientSize = new Size(1100, 680);

            browser = new WebBrowser();
            browser.Dock = DockStyle.Fill;
            browser.AllowWebBrowserDrop = false;
            browser.IsWebBrowserContextMenuEnabled = true;
            browser.ScriptErrorsSuppressed = true;
            browser.WebBrowserShortcutsEnabled = true;
            browser.NewWindow += BrowserNewWindow;

            Controls.Add(browser);

            // Navigation waits for Shown, so the window is on screen before the page starts
            // loading.
            Shown += (sender, e) => NavigateHome();
            KeyDown += MainFormKeyDown;
        }

        private void SetWindowIcon()
        {
            try
            {
                Icon icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath);
                if (icon != null)
                    Icon = icon;
            }
            catch
            {
                // Если иконка не встроена, окно откроется со стандартной иконкой Windows.
            }
        }

        private void NavigateHome()
        {
            try
            {
                browser.Navigate(homeUrl);
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Не удалось открыть сайт. Проверьте подключение к интернету.\r\n\r\n" + ex.Message,
                    "QR - URL",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// The popup is always cancelled, and the link of the focused element is loaded in this
        /// control instead. If there is no document, no focused element or no href, the request is
        /// simply dropped.
        /// </summary>
        private void BrowserNewWindow(object sender, CancelEventArgs e)
        {
            // Внешние ссылки по возможности остаются внутри приложения.
            e.Cancel = true;

            try
            {
                if (browser.Document == null || browser.Document.ActiveElement == null)
                    return;

                string href = browser.Document.ActiveElement.GetAttribute("href");
                if (!String.IsNullOrEmpty(href))
                    browser.Navigate(href);
            }
            catch
            {
            }
        }

        private void MainFormKeyDown(object sender, KeyEventArgs e)
        {
            // F11 and Alt+Enter are consumed and do nothing, so they cannot trigger full-screen
            // behaviour.
            if (e.KeyCode == Keys.F11 || (e.Alt && e.KeyCode == Keys.Enter))
            {
                e.Handled = true;
                e.SuppressKeyPress = true;
                return;
            }

            if ((e.Control && e.KeyCode == Keys.R) || e.KeyCode == Keys.F5)
            {
                // The Completely option reloads the page without using cached content.
                browser.Refresh(WebBrowserRefreshOption.Completely);
                e.Handled = true;
                e.SuppressKeyPress = true;
                return;
            }

            // Alt+Home reuses NavigateHome, so a failure here shows the same error box as at
            // startup.
            if (e.Alt && e.KeyCode == Keys.Home)
            {
                NavigateHome();
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Any load still in progress is stopped before the form closes, and errors from the
            // control are ignored so they cannot block closing.
            try { browser.Stop(); } catch { }
            base.OnFormClosing(e);
        }
    }
}
