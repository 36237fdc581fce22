/*
 * End-to-end tests of a login session. Each test starts the program with App, usually through
 * App.LoggedIn. It drives the tray menu and the login form while the Notifier acts as the server,
 * which sends lines through Server.Send and logs what it receives in Received. Results are read
 * from the saved settings, the tray icon colour, the menu state, balloons, message boxes and the
 * debug log. Tests run one at a time, because the assembly turns off parallel runs and the tests
 * share the registry keys and log file that App.Reset clears.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using System.Windows.Forms;
using MSGAlert.Properties;
using Xunit;

namespace MSGAlert.Tests
{
    public class SessionTests
    {
        [Fact]
        public void LoginGoesOnlineAndTakesTheStoredStatus()
        {
            using (App app = App.LoggedIn())
            {
                // The Notifier builds the launch URL from the host line of the login and the
                // decoded user name. This prefix therefore checks both of them.
                Assert.StartsWith("http://msg.example/msg/launch.jsp?user=demo&", app.Settings.getLaunchURL());
                Assert.False(app.Form.Visible);
                // The tooltip names the notify host, which App sets to localhost.
                Assert.Equal("MSG Alert\nConnected to localhost", app.Get<NotifyIcon>("m_notifyicon").Text);
                app.WaitForBalloon("Connected to MSG");
                Assert.Equal(App.Colour(Resources.online), app.TrayColour);

                // A session that ends without logging out leaves the status stored.
                app.Click("m_status_away");
                app.Server.Send("logout");
                app.WaitForStatus("offline");
                // The same Notifier serves the new connection, so the stored status carries over.
                app.Click("m_login");
                app.Login();
                app.WaitForStatus("away");
                Assert.Equal(App.Colour(Resources.away), app.TrayColour);
            }
        }

        [Fact]
        public void RefusedLoginShowsTheServerTextAndAllowsAnotherTry()
        {
            App.Reset();
            using (App app = new App())
            {
                // The user name contains two '=' characters. The message must still show the whole
                // name, so the check proves the server's fail= reply is split at its first '='
                // only.
                app.Login("x=y=z", "wrong");
                Assert.Equal("Wrong username or password for x=y=z", App.CloseMessageBox());
                // The button is read on the UI thread. The test waits until it is enabled again
                // before trying a second time.
                App.WaitFor(() => (bool)app.Form.Invoke((Func<bool>)(() => app.Get<Button>("btnLogin").Enabled)));
                Assert.Equal("offline", app.Settings.getCurrentStatus());

                app.Login();
                app.WaitForStatus("online");
            }
        }

        [Fact]
        public void UnreachableNotifierIsReported()
        {
            App.Reset();
            using (App app = new App())
            {
                // Once the listener is stopped, connecting to its port is refused.
                app.Server.Stop();
                // BeginInvoke keeps this thread free to find and close the message box that the
                // failed attempt shows.
                IAsyncResult login = app.Form.BeginInvoke((Action)(() => app.Login()));
                Assert.StartsWith("Could not connect to MSG server", App.CloseMessageBox());
                App.WaitFor(() => login.IsCompleted);
                Assert.Equal("offline", app.Settings.getCurrentStatus());

                // A notifier host that resolves to an IPv6 address is reached.
                TcpListener notifier = new TcpListener(IPAddress.IPv6Loopback, 0);
                notifier.Start();
                // The notify host is set to the IPv6 loopback. Accepting a connection on the
                // listener proves the client connects over IPv6. The listener never answers, and
                // it is closed once the connection is seen.
                app.Settings.setNotifyHost("::1");
                app.Settings.setNotifyPort(((IPEndPoint)notifier.LocalEndpoint).Port.ToString());
                Task<TcpClient> accepted = notifier.AcceptTcpClientAsync();
                app.Form.BeginInvoke((Action)(() => app.Login()));
                Assert.True(accepted.Wait(10000));
                accepted.Result.Close();
                notifier.Stop();
            }
        }

        [Fact]
        public void AutoLoginUsesThePasswordSavedAtLogin()
        {
            App.Reset();
            // Auto-login is saved as on before the program starts. The first run saves the
            // password at login, and the second run logs in without any input.
            new Setting().setAutoLogin(true);
            using (App app = new App())
            {
                app.Login();
                app.WaitForStatus("online");
            }
            using (App app = new App())
            {
                app.WaitForStatus("online");
                // Received belongs to the second App's own Notifier, so this login came from the
                // second run.
                Assert.Contains("<< login user=demo", app.Received);
            }
        }

        [Fact]
        public void StatusChosenInTheTrayMenuIsSentAndShown()
        {
            using (App app = App.LoggedIn())
            {
                app.Click("m_status_dnd");
                // Each choice reaches the server as a status= line, and only the chosen menu item
                // stays checked.
                App.WaitFor(() => app.Received.Contains("<< demo: status=dnd"));
                Assert.Equal(App.Colour(Resources.dnd), app.TrayColour);
                Assert.True(app.Get<ToolStripMenuItem>("m_status_dnd").Checked);
                Assert.False(app.Get<ToolStripMenuItem>("m_status_online").Checked);

                app.Click("m_status_online");
                App.WaitFor(() => app.Received.Contains("<< demo: status=online"));
                Assert.Equal(App.Colour(Resources.online), app.TrayColour);
                Assert.False(app.Get<ToolStripMenuItem>("m_status_dnd").Checked);
            }
        }

        [Fact]
        public void StatusPushedByTheServerIsApplied()
        {
            using (App app = App.LoggedIn())
            {
                // Each pushed status is applied in turn, ending with offline. After that, the
                // login menu item is enabled again.
                foreach (string status in new[] { "away", "dnd", "online", "offline" })
                {
                    app.Server.Send("status=" + status);
                    app.WaitForStatus(status);
                }
                Assert.Equal(App.Colour(Resources.offline), app.TrayColour);
                Assert.True(app.Get<ToolStripMenuItem>("m_login").Enabled);
            }
        }

        [Fact]
        public void NewMessageAlertsUntilMessagesAreRead()
        {
            using (App app = App.LoggedIn())
            {
                // A line starting with newmsg: marks messages as unread, which shows a balloon and
                // the online-with-message icon. notify=messagesread later clears both.
                app.Server.Send("newmsg:héllo from zoë");
                App.WaitFor(() => app.Settings.getUnreadMessages());
                app.WaitForBalloon("New message");
                Assert.Equal(App.Colour(Resources.onlineMsg), app.TrayColour);

                app.Server.Send("notify=messagesread");
                App.WaitFor(() => !app.Settings.getUnreadMessages());
                Assert.Equal(App.Colour(Resources.online), app.TrayColour);
            }
        }

        [Fact]
        public void MissingHeartbeatEndsTheSessionOnce()
        {
            // The debug argument makes the program write msgalert.log, which this test reads.
            using (App app = App.LoggedIn("debug"))
            {
                app.Click("m_logout");
                app.WaitForStatus("offline");
                app.Click("m_login");
                app.Login();
                app.WaitForStatus("online");

                // The test waits until this heartbeat has been handled, so the timer check below
                // follows a heartbeat that really arrived.
                app.Server.Send("notify=heartbeat");
                App.WaitFor(() => App.DebugLog.Contains("Handling command: notify=heartbeat"));
                app.Do(() =>
                {
                    // Moving the time of the last heartbeat 121 seconds into the past and the
                    // check interval to 100 ms makes the next check find the heartbeat overdue,
                    // with no real wait.
                    typeof(LoginForm).GetField("heartbeatlastRecd", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(app.Form, DateTime.Now.AddSeconds(-121));
                    app.Get<Timer>("checkPulse").Interval = 100;
                });
                app.WaitForStatus("offline");
                app.WaitForBalloon("Disconnected");
                // The extra half second lets further timer checks run. Any repeated disconnect
                // would then show in the log, and Single requires exactly one.
                System.Threading.Thread.Sleep(500);
                Assert.Single(App.DebugLog.Split('\n').Where(l => l.Contains("Connection Terminated: Network connection lost")));
            }
        }

        [Fact]
        public void ServerLogoutAndServerGoneEndTheSession()
        {
            using (App app = App.LoggedIn())
            {
                // A logout line from the server ends the session with a Disconnected balloon.
                app.Server.Send("logout");
                app.WaitForStatus("offline");
                app.WaitForBalloon("Disconnected");

                app.Click("m_login");
                app.Login();
                app.WaitForStatus("online");
                // Stop closes the connection with no line sent first, and the client must still
                // notice and go offline.
                app.Server.Stop();
                app.WaitForStatus("offline");
            }
        }

        [Fact]
        public void LogoutFromTheTrayMenuClosesTheLink()
        {
            using (App app = App.LoggedIn())
            {
                // Logging out sends status=offline before the link closes. The Notifier logs the
                // disconnect when its read loop ends.
                app.Click("m_logout");
                App.WaitFor(() => app.Received.Contains("-- demo disconnected"));
                Assert.Contains("<< demo: status=offline", app.Received);
                Assert.True(app.Get<ToolStripMenuItem>("m_login").Enabled);

                app.WaitForStatus("offline");
                app.Click("m_login");
                app.Login();
                app.WaitForStatus("online");
            }
        }

        [Fact]
        public void DebugLogRecordsTheConversation()
        {
            using (App app = App.LoggedIn("debug"))
            {
                // With debug on, the log records each line handled and sent: the launch URL, the
                // status=? question and the online answer.
                App.WaitFor(() => App.DebugLog.Contains("Handling command: status=online"));
                Assert.Contains("Handling command: http://msg.example/msg/launch.jsp", App.DebugLog);
                Assert.Contains("Message sent: status=?", App.DebugLog);
            }
        }
    }
}
