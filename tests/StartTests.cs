/*
 * Tests of start-up and saved settings. Each test clears the saved state with App.Reset. It then
 * checks what the program stores from its arguments and from the Options dialog, how the password
 * is kept, and how saved flags and values are read back. The values are read by new Setting and
 * Utils objects, which stand for what a restart would see.
 */
using System;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace MSGAlert.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartSavesArgumentsAndShowsLoginWindow()
        {
            App.Reset();
            // A user name saved before start must appear in the login box.
            new Utils().saveKey("username", "alice");
            // resource=R and host=H must be saved under resource and host. notify-host must hold
            // the localhost that App appends.
            using (App app = new App("debug", "resource=R", "host=H"))
            {
                Assert.Equal("R", app.Settings.getResource());
                Assert.Equal("H", new Utils().getKey("host"));
                Assert.Equal("localhost", new Utils().getKey("notify-host"));
                Assert.True(app.Settings.getDebugMode());
                Assert.Contains("Application Started", App.DebugLog);
                Assert.Equal("alice", app.Get<TextBox>("txtUsername").Text);
                // Checks that the map item stays disabled while nobody is logged in.
                Assert.False(app.Get<ToolStripItem>("m_map").Enabled);
                App.WaitFor(() => app.Form.Visible);
            }
        }

        [Fact]
        public void OptionsAreSavedOrDropped()
        {
            App.Reset();
            using (App app = new App())
            {
                app.InOptions(options =>
                {
                    // Choosing a host must also fill the notify host field with the same name,
                    // before Save is clicked.
                    App.Field<ComboBox>(options, "cboHost").SelectedItem = "msg-portal.example";
                    Assert.Equal("msg-portal.example", App.Field<ComboBox>(options, "cboNotifyHost").Text);
                    App.Field<CheckBox>(options, "chkAutoLogin").Checked = true;
                    App.Field<CheckBox>(options, "chkAutoAway").Checked = false;
                    App.Field<CheckBox>(options, "chkPlaySound").Checked = false;
                    // Index 3, the last of the four balloon choices, must be saved as 60 seconds,
                    // as read back below.
                    App.Field<ComboBox>(options, "cboShowBalloon").SelectedIndex = 3;
                    App.Field<Button>(options, "btnSave").PerformClick();
                });
                app.InOptions(options =>
                {
                    // These edits are cancelled, so after a restart the host and auto-login must
                    // still hold the values saved before.
                    Assert.Equal(4, App.Field<ComboBox>(options, "cboShowBalloon").Items.Count);
                    App.Field<ComboBox>(options, "cboHost").Text = "other.example";
                    App.Field<CheckBox>(options, "chkAutoLogin").Checked = false;
                    App.Field<Button>(options, "btnCancel").PerformClick();
                });
                Assert.Equal("msg-portal.example", app.Settings.getHost());
            }
            Setting restarted = new Setting();
            Assert.Equal("msg-portal.example", restarted.getHost());
            Assert.Equal("msg-portal.example", restarted.getNotifyHost());
            Assert.True(restarted.getAutoLogin());
            Assert.False(restarted.getAutoAway());
            Assert.False(restarted.getPlaySound());
            Assert.Equal(60, restarted.getShowBalloon());
        }

        [Fact]
        public void PasswordIsSavedEncryptedAndReadBack()
        {
            App.Reset();
            new Setting().setPassword("secret");
            byte[] saved = new Utils().getBinaryKey("securePassword");
            // The saved bytes must not contain the password as ASCII, and a new Setting must give
            // it back. The accented password checks that characters outside ASCII survive the
            // round trip.
            Assert.DoesNotContain("secret", Encoding.ASCII.GetString(saved));
            Assert.Equal("secret", new Setting().getPassword());
            new Setting().setPassword("pässwörd");
            Assert.Equal("pässwörd", new Setting().getPassword());
        }

        [Theory]
        [InlineData(null, true)]
        [InlineData("", true)]
        [InlineData("0", false)]
        [InlineData("1", true)]
        [InlineData("yes", true)]
        public void FlagsFallBackToTheirDefault(string saved, bool autoAway)
        {
            App.Reset();
            if (saved != null)
            {
                new Utils().saveKey("autoAway", saved);
                new Utils().saveKey("autoLogin", saved);
            }
            Setting setting = new Setting();
            Assert.Equal(autoAway, setting.getAutoAway());
            Assert.Equal(saved == "1", setting.getAutoLogin());
        }

        [Fact]
        public void EmptyOrUnreadableValuesKeepTheDefault()
        {
            App.Reset();
            // An empty host and a non-numeric balloon time must both fall back to their defaults,
            // 10 seconds for the balloon. A number such as 45 is used as given.
            new Utils().saveKey("host", "");
            new Utils().saveKey("showBalloon", "soon");
            Assert.Equal("msg.example", new Setting().getHost());
            Assert.Equal(10, new Setting().getShowBalloon());
            new Utils().saveKey("showBalloon", "45");
            Assert.Equal(45, new Setting().getShowBalloon());
        }
    }
}
