/*
 * Drives the tray application's windows end to end and checks what the user would see. Each test
 * builds an App, acts on it through menu items, tray clicks, server notifications or window
 * messages, and then asserts on the results. Those results are the URLs recorded by Browser, the
 * focus or closed state of XWindow instances, and whether the form is visible. Tests that check
 * Browser.Urls call Browser.Register before constructing the App. Every App and XWindow sits in a
 * using block, so each is disposed even when an assertion fails.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using MSGAlert.Properties;
using Xunit;

namespace MSGAlert.Tests
{
    public class WindowTests
    {
        /// <summary>
        /// Calls the form's NotifyIcon_MouseDown handler by name, with a null sender and one
        /// left-button click at zero coordinates, in place of a real tray click.
        /// </summary>
        static void TrayLeftClick(App app)
        {
            app.Call("NotifyIcon_MouseDown", null, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
        }

        [Fact]
        public void OpenClientFocusesItsWindowElseOpensTheBrowser()
        {
            Browser.Register();
            using (App app = App.LoggedIn())
            {
                // The launch URL is read before any clicks because all three expected URLs are
                // built from it.
                string url = app.Settings.getLaunchURL();
                app.Click("m_open");
                TrayLeftClick(app);
                app.Server.Send("notify=openMSG");
                // Three launches are expected: one from the menu item, one from the tray click and
                // one from the openMSG notification. Only the first URL carries the inbox path
                // suffix, so the order of these steps matters.
                App.WaitFor(() => Browser.Urls.Length == 3);
                Assert.Equal(new[] { url + "&url=/msg/alerter-index.jsp", url, url }, Browser.Urls);

                // Once a window with the client's title exists, opening again should focus that
                // window instead of launching the browser, so the count stays at three.
                using (XWindow client = new XWindow("MSG™ - Inbox"))
                {
                    app.Click("m_open");
                    App.WaitFor(() => client.Focused);
                    Assert.Equal(3, Browser.Urls.Length);
                }
            }
        }

        [Fact]
        public void OpenMapFocusesItsWindowElseOpensTheBrowser()
        {
            Browser.Register();
            using (App app = App.LoggedIn())
            {
                app.Click("m_map");
                App.WaitFor(() => Browser.Urls.Length == 1);
                Assert.Equal(app.Settings.getLaunchURL() + "&url=/msg/map/", Browser.Urls[0]);

                // Like the client test, but the map window's title is matched and the second click
                // must not add a URL.
                using (XWindow map = new XWindow("MSG Presence Map"))
                {
                    app.Click("m_map");
                    App.WaitFor(() => map.Focused);
                    Assert.Single(Browser.Urls);
                }
            }
        }

        [Fact]
        public void AttachCompleteClosesEveryLaunchpad()
        {
            // Two launchpad windows share a title, so the test checks that every matching window
            // closes; the inbox window checks that other windows stay open.
            using (App app = App.LoggedIn())
            using (XWindow first = new XWindow("MSG™ - popup launchpad"))
            using (XWindow second = new XWindow("MSG™ - popup launchpad"))
            using (XWindow client = new XWindow("MSG™ - Inbox"))
            {
                app.Server.Send("notify=attachcomplete");
                App.WaitFor(() => first.Closed && second.Closed);
                Assert.False(client.Closed);
            }
        }

        [Fact]
        public void HelpOpensTheHelpPage()
        {
            App.Reset();
            Browser.Register();
            using (App app = new App())
            {
                // Help is pressed inside the options dialog and Cancel follows; the URL is checked
                // only after InOptions returns.
                app.InOptions(options =>
                {
                    App.Field<Button>(options, "btnHelp").PerformClick();
                    App.Field<Button>(options, "btnCancel").PerformClick();
                });
                App.WaitFor(() => Browser.Urls.Length == 1);
                Assert.Equal(Resources.HELP_URL, Browser.Urls[0]);
            }
        }

        static void ScreenSaver(string action)
        {
            // Runs xset with "s activate" or "s reset" and blocks until the command exits.
            Process.Start("xset", "s " + action).WaitForExit();
        }

        [Fact]
        public void ScreenSaverSetsAwayOnlyFromOnline()
        {
            using (App app = App.LoggedIn())
            {
                // The checkScreensaver interval is set on the UI thread through Do; 100 ms lets
                // each status change show up quickly.
                app.Do(() => app.Get<Timer>("checkScreensaver").Interval = 100);
                try
                {
                    ScreenSaver("activate");
                    App.WaitFor(() => app.Settings.getCurrentStatus() == "away" && app.Received.Contains("<< demo: status=away"));
                    ScreenSaver("reset");
                    App.WaitFor(() => app.Settings.getCurrentStatus() == "online" && app.Received.Contains("<< demo: status=online"));

                    // After away or dnd is chosen by hand, a screensaver cycle must leave that
                    // choice unchanged. The expected status is the menu item name minus its
                    // prefix; for example, m_status_dnd gives dnd. Each 500 ms sleep spans several
                    // 100 ms timer ticks.
                    foreach (string chosen in new[] { "m_status_away", "m_status_dnd" })
                    {
                        app.Click(chosen);
                        ScreenSaver("activate");
                        System.Threading.Thread.Sleep(500);
                        ScreenSaver("reset");
                        System.Threading.Thread.Sleep(500);
                        Assert.Equal(chosen.Substring("m_status_".Length), app.Settings.getCurrentStatus());
                    }
                }
                finally
                {
                    // Runs even when an assertion fails, so the screensaver is not left active.
                    ScreenSaver("reset");
                }
            }
        }

        [Fact]
        public void LoginWindowComesToTheFrontAndHidesToTheTray()
        {
            App.Reset();
            using (App app = new App())
            {
                app.Do(() => app.Get<Button>("btnCancel").PerformClick());
                Assert.False(app.Form.Visible);
                app.Click("m_login");
                Assert.True(app.Form.Visible);

                // PostMessage is asynchronous, so the test waits for the form to hide before
                // clicking the tray icon.
                Utils.PostMessage(app.Form.Handle, 0x10, 0, 0);
                App.WaitFor(() => !app.Form.Visible);
                TrayLeftClick(app);
                Assert.True(app.Form.Visible);

                // WndProc is called directly with this message, and the form must be hidden as
                // soon as the call returns.
                app.Call("WndProc", Message.Create(app.Form.Handle, 0x0005, (IntPtr)1, IntPtr.Zero));
                Assert.False(app.Form.Visible);
            }
        }

        [Fact]
        public void ExitEndsTheProgramAndRemovesTheTrayIcon()
        {
            App.Reset();
            using (App app = new App())
            {
                NotifyIcon icon = app.Get<NotifyIcon>("m_notifyicon");
                // BeginInvoke queues the click on the form's thread; Join then fails the test if
                // the app thread is still running after 5000 ms.
                app.Form.BeginInvoke((Action)(() => app.Get<ToolStripItem>("m_exit").PerformClick()));
                Assert.True(app.Thread.Join(5000));
                // The icon's private systray_active field is read by name and must be false once
                // the program has ended.
                Assert.False(App.Field<bool>(icon, "systray_active"));
            }
        }
    }
}
