/*
 * Runs the login window and system tray icon for a client of a notifier server, and keeps the
 * user's presence status and the tray display in step with commands from a Connection. The
 * constructor reads startup arguments and stored settings, builds the tray menu and creates two
 * timers. Once the form is shown it may log in automatically. Login goes through a new Connection.
 * Replies reach HandleCommand, possibly from another thread, which re-posts itself onto the UI
 * thread. A reply beginning with "http" marks a successful connection: it becomes the launch URL,
 * the menu switches to its logged-in state and the heartbeat and screensaver timers start. The
 * Setting object holds the current status, unread flag and auto-away flag that every handler reads
 * and writes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace MSGAlert
{
    /// <summary>
    /// Login Form for MSGAlert.
    /// </summary>
    public class LoginForm : Form
    {
        /// <summary>
        /// Action code passed to SystemParametersInfo in CheckScreensaver_Tick to ask whether the
        /// screensaver is running.
        /// </summary>
        private const int SPI_GETSCREENSAVERRUNNING = 0x0072;
        /// <summary>
        /// Seconds allowed since the last heartbeat before CheckPulse_Tick reports the connection
        /// lost. With a 10-second tick, loss is noticed between 120 and 130 seconds after the last
        /// heartbeat.
        /// </summary>
        private static int heartbeatTimeout = 120;

        #region Member Variables

        /// <summary>
        /// Shared state for the whole form: connection parameters, credentials, current status
        /// string, unread-message flag and auto-away flag.
        /// </summary>
        private Setting settings = new Setting();
        private Utils utils = new Utils();
        /// <summary>
        /// Refreshed by the heartbeat and messagesread notifications and by the first "http" reply.
        /// CheckPulse_Tick measures the timeout from this value.
        /// </summary>
        private DateTime heartbeatlastRecd = DateTime.Now;

        /// <summary>
        /// Tray icon whose Icon and tooltip show the current status. UpdateStatus picks the icon
        /// and setToolTip sets the text.
        /// </summary>
        private NotifyIcon m_notifyicon;
        /// <summary>
        /// Created once in the constructor and shared by the Options button and the Options menu
        /// item, so both open the same dialog instance.
        /// </summary>
        private OptionsForm optForm;
        private ContextMenuStrip m_menu;
        private ToolStripMenuItem m_status;
        private ToolStripMenuItem m_open;
        private ToolStripMenuItem m_options;
        private ToolStripMenuItem m_login;
        private ToolStripMenuItem m_logout;
        private ToolStripMenuItem m_map;
        private ToolStripMenuItem m_exit;

        /// <summary>
        /// Status submenu entries. Their Name values, set in CreateMenu, are what SetStatus
        /// switches on.
        /// </summary>
        private ToolStripMenuItem m_status_online;
        private ToolStripMenuItem m_status_away;
        private ToolStripMenuItem m_status_dnd;

        /// <summary>
        /// Ticks every 10 seconds while logged in, to check heartbeat age.
        /// </summary>
        private Timer checkPulse;

        /// <summary>
        /// Ticks every 10 seconds while logged in, to drive auto-away from the screensaver state.
        /// </summary>
        private Timer checkScreensaver;

        #endregion
        
        /// <summary>
        /// Raised from WndProc on minimize and on close. The constructor assigns LoginFormMinimize,
        /// which hides the form.
        /// </summary>
        public event EventHandler Minimize;
        /// <summary>
        /// Replaced by a new Connection on each login and null before the first one. The items and
        /// timers that use it stay disabled or stopped until DisableLogin runs.
        /// </summary>
        Connection conn;

        #region Constructor
        /// <summary>
        /// LoginForm Constructor
        /// </summary>
        /// <param name="startupArgs">Startup arguments captured in Program.cs</param>
        public LoginForm(string[] startupArgs)
        {
            // Must run first: every later step touches controls such as txtUsername and btnLogin
            // that this creates.
            InitializeComponent();

            // Runs before initDebug so that a "debug" startup argument is already in settings when
            // debug output is set up.
            setStartupArgs(startupArgs);

            utils.initDebug(settings.getDebugMode());

            // Plain assignment rather than +=, so this handler replaces any earlier subscriber.
            Minimize = new EventHandler(LoginFormMinimize);

            optForm = new OptionsForm(settings);

            Icon = MSGAlert.Properties.Resources.offline;

            // Must precede the Enabled lines below, because CreateMenu creates these menu items.
            // The items that need a live connection start disabled.
            CreateMenu();
            m_status.Enabled = false;
            m_open.Enabled = false;
            m_logout.Enabled = false;
            m_map.Enabled = false;

            txtUsername.Text = settings.getUsername();
            // The stored password is filled in only when auto-login is on. Otherwise the user must
            // type it.
            if (settings.getAutoLogin())
            {
                txtPassword.Text = settings.getPassword();
            }
            // If a username is already remembered, focus goes to the password box. Otherwise the
            // username box is focused. Select works before the form is shown, where Focus does not.
            if (txtUsername.Text == "")
            {
                txtUsername.Select();
            }
            else
            {
                txtPassword.Select();                
            }

            // Login is deferred to the Shown event so the form's window handle exists before any
            // reply is marshalled back with BeginInvoke.
            Shown += new EventHandler(AutoLogin);

            // WinForms timers tick on the UI thread, so the tick handlers can touch controls and
            // settings directly. They are only started in DisableLogin.
            checkPulse = new Timer();
            checkPulse.Interval = 10000;
            checkPulse.Tick += new EventHandler(CheckPulse_Tick);

            checkScreensaver = new Timer();
            checkScreensaver.Interval = 10000;
            checkScreensaver.Tick += new EventHandler(CheckScreensaver_Tick);
        }


        #endregion


        /// <summary>
        /// Automatically perform login when application starts
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event parameters</param>
        private void AutoLogin(Object sender, EventArgs e)
        {
            // Auto-login needs all three: the setting on, a username and a password. For example,
            // with auto-login on but a blank stored password, the form just waits for input.
            if ((settings.getAutoLogin() == true) && (txtUsername.Text != ""))
            {
                if (txtPassword.Text != "")
                {
                    // Reuses the button handler so auto-login saves settings and disables the
                    // button exactly as a manual click does.
                    btnLogin_Click(sender, e);
                }
            }
        }

        #region Event Handlers

        /// <summary>
        /// Hide the login form
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event parameters</param>
        public void LoginFormMinimize(object sender, EventArgs e)
        {
            // Hiding rather than closing keeps the tray icon, timers and connection alive.
            Hide();
        }

        /// <summary>
        /// When the login button is clicked, setup the socket connection and login.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event parameters</param>
        private void btnLogin_Click(object sender, EventArgs e)
        {
            // Logs the connection parameters, which may have come from startup arguments or saved
            // settings, before each attempt.
            utils.writeDebug("Resource: " + settings.getResource(), settings.getDebugMode());
            utils.writeDebug("Host: " + settings.getHost(), settings.getDebugMode());
            utils.writeDebug("Notify Host: " + settings.getNotifyHost(), settings.getDebugMode());
            utils.writeDebug("Notify Port: " + settings.getNotifyPort(), settings.getDebugMode());

            // The username is always remembered. The password is saved only when auto-login is on,
            // which is what lets the constructor prefill it next time.
            settings.setUsername(txtUsername.Text);
            if (settings.getAutoLogin())
            {
                settings.setPassword(txtPassword.Text);
            }

            // Blocks repeated clicks while connecting. EnableLogin turns it back on after a
            // failure or logout.
            btnLogin.Enabled = false;

            LoginUser();
        }

        /// <summary>
        /// Opens the connection to the notifier and sends the login.
        /// </summary>
        private void LoginUser()
        {
            // Each attempt builds a fresh Connection and hands it this form, whose public
            // HandleCommand, EnableLogin and MessageAlertBalloon are available to it.
            conn = new Connection(settings, this);
            // The password is sent only if StartClient reports that the client started. It is read
            // from the text box, not from settings.
            if (conn.StartClient())
            {
                conn.LoginUser(txtPassword.Text);
            }
        }

        /// <summary>
        /// Sets the interface up for login.
        /// </summary>
        public void EnableLogin()
        {
            // Puts the menu into its offline state: status submenu off and unchecked, Login
            // available and bold as the default action, Open and Map disabled. Stopping both
            // timers prevents heartbeat and screensaver checks from using a closed connection.
            m_status.Enabled = false;
            m_status_online.Checked = false;
            m_status_away.Checked = false;
            m_status_dnd.Checked = false;
            m_login.Enabled = true;
            m_logout.Enabled = false;
            m_open.Enabled = false;
            m_map.Enabled = false;
            btnLogin.Enabled = true;
            Font boldFont = new Font(m_login.Font.FontFamily, m_login.Font.Size, FontStyle.Bold);
            Font regularFont = new Font(m_open.Font.FontFamily, m_open.Font.Size, FontStyle.Regular);
            m_login.Font = boldFont;
            m_open.Font = regularFont;
            checkPulse.Stop();
            checkScreensaver.Stop();
            setToolTip("Offline");
        }

        /// <summary>
        /// Disables login login
        /// </summary>
        public void DisableLogin()
        {
            // Mirror of EnableLogin for the connected state. Open becomes the bold default, Login
            // is disabled, and both monitoring timers start. The form is then hidden, leaving only
            // the tray icon.
            m_status.Enabled = true;
            m_login.Enabled = false;
            m_logout.Enabled = true;
            m_open.Enabled = true;
            m_map.Enabled = true;
            btnLogin.Enabled = false;
            Font boldFont = new Font(m_open.Font.FontFamily, m_open.Font.Size, FontStyle.Bold);
            Font regularFont = new Font(m_login.Font.FontFamily, m_login.Font.Size, FontStyle.Regular);
            m_login.Font = regularFont;
            m_open.Font = boldFont;
            setToolTip("Connected to " + settings.getNotifyHost());
            checkPulse.Start();
            checkScreensaver.Start();
            Hide();
        }

        /// <summary>
        /// Updates the application status to the taskbar icon and to the Status menu item.
        /// </summary>
        private void UpdateStatus()
        {
            // Maps the status string to a tray icon, a Status menu image and one checked submenu
            // item. When unread messages exist, the "Msg" variant of the icon is used. For
            // example, status "away" with unread messages shows awayMsg and checks Away.
            String Status = settings.getCurrentStatus();
            if (Status == "online")
            {
                if (settings.getUnreadMessages()) { m_notifyicon.Icon = MSGAlert.Properties.Resources.onlineMsg; } else { m_notifyicon.Icon = MSGAlert.Properties.Resources.online; }
                m_status_online.Checked = true;
                m_status_away.Checked = false;
                m_status_dnd.Checked = false;
                m_status.Image = MSGAlert.Properties.Resources.online.ToBitmap();
            }
            else if (Status == "away")
            {
                if (settings.getUnreadMessages()) { m_notifyicon.Icon = MSGAlert.Properties.Resources.awayMsg; } else { m_notifyicon.Icon = MSGAlert.Properties.Resources.away; }
                m_status_online.Checked = false;
                m_status_away.Checked = true;
                m_status_dnd.Checked = false;
                m_status.Image = MSGAlert.Properties.Resources.away.ToBitmap();
            }
            else if (Status == "dnd")
            {
                if (settings.getUnreadMessages()) { m_notifyicon.Icon = MSGAlert.Properties.Resources.dndMsg; } else { m_notifyicon.Icon = MSGAlert.Properties.Resources.dnd; }
                m_status_online.Checked = false;
                m_status_away.Checked = false;
                m_status_dnd.Checked = true;
                m_status.Image = MSGAlert.Properties.Resources.dnd.ToBitmap();
            }
            else if (Status == "offline")
            {
                // Offline leaves the checkmarks to EnableLogin, which clears all three and resets
                // the menu.
                m_notifyicon.Icon = MSGAlert.Properties.Resources.offline;
                m_status.Image = MSGAlert.Properties.Resources.offline.ToBitmap();
                EnableLogin();
            }
            else
            {
                // Any unrecognised status string is displayed the same way as "online".
                if (settings.getUnreadMessages()) { m_notifyicon.Icon = MSGAlert.Properties.Resources.onlineMsg; } else { m_notifyicon.Icon = MSGAlert.Properties.Resources.online; }
                m_status_online.Checked = true;
                m_status_away.Checked = false;
                m_status_dnd.Checked = false;
                m_status.Image = MSGAlert.Properties.Resources.online.ToBitmap();
            }
        }

        /// <summary>
        /// Signature used to re-post MessageAlertBalloon onto the UI thread.
        /// </summary>
        public delegate void MessageAlertBalloonDelegate(string msg);
        public void MessageAlertBalloon(string msg)
        {
            // When called from a non-UI thread, the call is queued with BeginInvoke and returns at
            // once. The queued call then takes the else branch on the UI thread.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new MessageAlertBalloonDelegate(MessageAlertBalloon), new object[] { msg });
            }
            else
            {
                // getShowBalloon serves both as an on/off switch (0 means no balloon) and as the
                // timeout passed to ShowBalloonTip.
                if (settings.getShowBalloon() != 0)
                {
                    m_notifyicon.ShowBalloonTip(settings.getShowBalloon(), "MSG Alert", msg, ToolTipIcon.Info);
                }
            }
        }
        #endregion

        #region Button Controls
        public void setToolTip(string msg)
        {
            // Every tooltip is prefixed with the application name on its own line, for example
            // "MSG Alert\nOffline".
            m_notifyicon.Text = "MSG Alert\n" + msg;
        }

        private void btnOptions_Click(object sender, EventArgs e)
        {
            // ShowDialog is modal. If the dialog is already visible, it is brought forward instead
            // of being opened a second time.
            if (!optForm.Visible)
            {
                optForm.ShowDialog();
            }
            else
            {
                optForm.Focus();
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Cancel hides the window. The application keeps running in the tray.
            Hide();
        }
        #endregion

        #region Menu Controls

        /// <summary>
        /// Changes the users status
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event parameters</param>
        protected void SetStatus(Object sender, EventArgs e)
        {
            // The sender is cast to a menu item and matched by the Name set in CreateMenu.
            // Renaming an item without updating this switch silently skips the server message. The
            // server is told first, then the local status is stored, then the display is
            // refreshed.
            ToolStripMenuItem menuItem = (ToolStripMenuItem)sender;
            string name = menuItem.Name;
            switch (name)
            {
                case "m_status_online":
                    conn.SendMessage("status=online");
                    settings.setCurrentStatus("online");
                    break;
                case "m_status_away":
                    conn.SendMessage("status=away");
                    settings.setCurrentStatus("away");
                    break;
                case "m_status_dnd":
                    conn.SendMessage("status=dnd");
                    settings.setCurrentStatus("dnd");
                    break;
            }
            // Runs even when no case matched, in which case it simply redraws the current status.
            UpdateStatus();
        }

        /// <summary>
        /// Launch the MSG Client index page
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event parameters</param>
        protected void Open_Click(Object sender, EventArgs e)
        {
            // Opens the server-supplied launch URL with a url parameter appended that selects the
            // index page.
            utils.launchURL(settings.getLaunchURL() + "&url=/msg/alerter-index.jsp");
        }

        /// <summary>
        /// Launch the MSG map
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event parameters</param>
        protected void Map_Click(Object sender, EventArgs e)
        {
            // Same launch URL with the map path as the url parameter, passed to the Utils map
            // opener.
            utils.openMsgMap(settings.getLaunchURL() + "&url=/msg/map/");
        }

        /// <summary>
        /// Open the MSGAlert options dialog
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event parameters</param>
        protected void Options_Click(Object sender, EventArgs e)
        {
            // Same single-instance dialog logic as btnOptions_Click.
            if (!optForm.Visible)
            {
                optForm.ShowDialog();
            }
            else
            {
                optForm.Focus();
            }
        }

        /// <summary>
        /// Choose this menu option if attempting to login
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event parameters</param>
        protected void Login_Click(Object sender, EventArgs e)
        {
            // Reading Handle makes sure the window handle exists before it is given to
            // focusWindow. The form is then shown.
            IntPtr hwnd = this.Handle;
            Utils.focusWindow(hwnd);
            this.Show();
        }

        /// <summary>
        /// Choose this menu option when logging out
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event parameters</param>
        protected void Logout_Click(Object sender, EventArgs e)
        {
            // Tells the server the user is going offline before closing the socket, then resets
            // the menu, button and timers.
            conn.SendMessage("status=offline");
            conn.CloseClient();
            EnableLogin();
        }

        /// <summary>
        /// Choose this menu option to exit the application
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event parameters</param>
        protected void Exit_Click(Object sender, EventArgs e)
        {
            // The menu's Exit is the way to end the program, because WndProc turns the window's
            // close message into a hide.
            Application.Exit();
        }

        /// <summary>
        /// Create the right-click menu
        /// </summary>
        private void CreateMenu()
        {
            //Creating Menu Items
            m_menu = new ContextMenuStrip();
            // Status starts with the offline image. UpdateStatus replaces it once a status is
            // known.
            m_status = new ToolStripMenuItem("Status", MSGAlert.Properties.Resources.offline.ToBitmap());
            m_open = new ToolStripMenuItem("Open MSG Client", MSGAlert.Properties.Resources.msg.ToBitmap(), Open_Click);
            m_map = new ToolStripMenuItem("Open MSG Map", null, Map_Click);
            m_options = new ToolStripMenuItem("Options", null, Options_Click);
            m_login = new ToolStripMenuItem("Login", null, Login_Click);
            m_logout = new ToolStripMenuItem("Logout", null, Logout_Click);
            ToolStripSeparator sep = new ToolStripSeparator();
            m_exit = new ToolStripMenuItem("Exit", null, Exit_Click);

            //Creating Status Submenu Items
            m_status_online = new ToolStripMenuItem("Online", MSGAlert.Properties.Resources.online.ToBitmap(), SetStatus);
            m_status_away = new ToolStripMenuItem("Away", MSGAlert.Properties.Resources.away.ToBitmap(), SetStatus);
            m_status_dnd = new ToolStripMenuItem("Do not disturb", MSGAlert.Properties.Resources.dnd.ToBitmap(), SetStatus);
            // Names are set explicitly because SetStatus identifies the clicked item by Name, and
            // this constructor overload leaves Name empty.
            m_status_online.Name = "m_status_online";
            m_status_away.Name = "m_status_away";
            m_status_dnd.Name = "m_status_dnd";

            //Add Status Submenu Items to Status Menu Items
            m_status.DropDownItems.Add(m_status_online);
            // Order here is the order shown in the submenu.
            m_status.DropDownItems.Add(m_status_away);
            m_status.DropDownItems.Add(m_status_dnd);

            //Add Menu Items to the rightclick menu
            m_menu.Items.AddRange(new ToolStripItem[] { m_status, m_open, m_map, m_options, m_login, m_logout, sep, m_exit });

            //Make the Login item font bold
            Font boldFont = new Font(m_login.Font.FontFamily, m_login.Font.Size, FontStyle.Bold);
            // Bold marks the default action. EnableLogin and DisableLogin move the bold between
            // Login and Open.
            m_login.Font = boldFont;

            //Setup the NotifyIcon
            m_notifyicon = new NotifyIcon();
            // Tooltip text before login. setToolTip later adds a second line.
            m_notifyicon.Text = "MSG Alert";
            m_notifyicon.Visible = true;
            // Only left clicks are handled in code. Right clicks open the ContextMenuStrip
            // assigned below.
            m_notifyicon.MouseDown += new MouseEventHandler(NotifyIcon_MouseDown);
            m_notifyicon.Icon = MSGAlert.Properties.Resources.offline;
            m_notifyicon.ContextMenuStrip = m_menu;
        }

        /// <summary>
        /// Intercepts window messages so that minimizing or closing the form hides it instead.
        /// </summary>
        protected override void WndProc(ref Message msg)
        {
            //Hide the form when it is minimized
            if (msg.Msg == 0x0005 && (int)msg.WParam == 1)
            {
                // The minimize message still falls through to base.WndProc below, so normal
                // minimize processing happens as well as the hide.
                if (this.Minimize != null)
                {
                    this.Minimize(this, new EventArgs());
                }
            }

            //Hide instead of closing when the close button at top of form is clicked
            if (msg.Msg == 0x0010)
            {
                // For the close message, base.WndProc is skipped entirely, so the form is never
                // closed from the title bar.
                if (this.Minimize != null)
                {
                    this.Minimize(this, new EventArgs());
                }
            }
            else
            {
                // Every message other than the close message reaches the default handler.
                base.WndProc(ref msg);
            }
        }
       
        /// <summary>
        /// Handle left-clicking the system tray icon
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="mea">Event parameters</param>
        private void NotifyIcon_MouseDown(Object sender, MouseEventArgs mea)
        {
            // A left click either shows the login form or opens the client in a browser, depending
            // on state.
            if (mea.Button == MouseButtons.Left)
            {
                // The login form is shown when the user is offline or no launch URL has been
                // received yet, for example after a "fail" reply cleared it. Otherwise the launch
                // URL is opened.
                if ((settings.getCurrentStatus() == "offline") || (settings.getLaunchURL() == ""))
                {
                    IntPtr hwnd = this.Handle;
                    Utils.focusWindow(hwnd);
                    this.Focus();
                    this.Show();
                }
                else
                {
                    utils.launchURL(settings.getLaunchURL());
                }
                // Dismisses the context menu in case it was open when the icon was clicked.
                m_notifyicon.ContextMenuStrip.Hide();
            }
        }
        #endregion

        /// <summary>
        /// Signature used to re-post HandleCommand onto the UI thread.
        /// </summary>
        public delegate void HandleCommandDelegate(String comm);
        /// <summary>
        /// Handle incoming commands from the MSG Server. 
        /// </summary>
        /// <param name="comm">Command from the MSGServer</param>
        public void HandleCommand(String comm)
        {
            // Replies arrive from the connection and may come from another thread, so they are
            // queued onto the UI thread before any control is touched.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new HandleCommandDelegate(HandleCommand), new object[] { comm });
            }
            else
            {
                // Keyword commands have the form key=value. For example, "status=away" splits into
                // "status" and "away". A keyword that needs a value but arrives without '=' makes
                // comms[1] throw, and the outer catch turns that into a disconnect.
                String[] comms = comm.Split('=');
                try
                {
                    switch (comms[0])
                    {
                        case "status":
                            // The value is stored as sent. UpdateStatus displays values it does
                            // not recognise as online.
                            settings.setCurrentStatus(comms[1]);
                            UpdateStatus();
                            break;
                        case "fail":
                            String failMsg = comms[1];
                            // A fail message may itself contain '=', so the whole text after the
                            // first '=' is shown.
                            try
                            {
                                // For example, "fail=bad=pw" gives comms[1] "bad", while this
                                // Substring gives "bad=pw". If it throws, the empty catch keeps
                                // comms[1].
                                failMsg = comm.Substring(comms[0].Length + 1);
                            }
                            catch
                            {
                            }
                            MessageBox.Show(failMsg, "Error");
                            // Clearing the launch URL makes a left click on the tray icon show the
                            // login form again rather than open a browser.
                            settings.setCurrentStatus("offline");
                            settings.setLaunchURL("");
                            UpdateStatus();
                            EnableLogin();
                            break;
                        case "notify":
                            switch (comms[1])
                            {
                                case "openMSG":
                                    utils.launchURL(settings.getLaunchURL());
                                    break;
                                case "heartbeat":
                                    //Received a heartbeat, reset the Pulse Checking
                                    heartbeatlastRecd = DateTime.Now;
                                    break;
                                case "attachcomplete":
                                    // Signals that the client attached, so the window opened by
                                    // the launcher is closed.
                                    utils.closeMSGLaunchWindow();
                                    break;
                                case "messagesread":
                                    // Counts as a heartbeat as well as clearing the unread flag,
                                    // so the tray icon drops its "Msg" variant.
                                    heartbeatlastRecd = DateTime.Now;
                                    settings.setUnreadMessages(false);
                                    UpdateStatus();
                                    break;
                                default:
                                    break;
                            }
                            break;
                        default:
                            String[] msgComms = comm.Split(':');
                            switch (msgComms[0]) 
                            {
                                case "newmsg":
                                    if (settings.getPlaySound())
                                    {
                                        // The sound plays only if enabled. The balloon and the
                                        // unread icon follow either way.
                                        utils.PlaySound();
                                    }
                                    MessageAlertBalloon("New message");
                                    settings.setUnreadMessages(true);
                                    UpdateStatus();
                                    break;
                                case "logout":
                                    // A server-initiated logout is routed through the connection's
                                    // own termination handling.
                                    conn.ConnectionTerminated("Logout received");
                                    break;
                                default:
                                    break;
                            }
                            // Checked after the inner switch for every non-keyword message. Its
                            // first four characters being "http" marks the successful-login reply,
                            // which carries the launch URL.
                            if (msgComms[0].Substring(0, 4) == "http")
                            {
                                //First time connecting to the MSG Notifier
                                heartbeatlastRecd = DateTime.Now;
                                settings.setCurrentStatus("online");
                                // The whole reply, not just the part before ':', is kept as the
                                // launch URL.
                                settings.setLaunchURL(comm);
                                UpdateStatus();
                                DisableLogin();
                                MessageAlertBalloon("Connected to MSG");
                                // Asks the server for the current status. The answer returns as
                                // "status=..." and is handled by the status case.
                                conn.SendMessage("status=?");
                            }
                            break;
                    }
                }
                catch
                {
                    // Any exception while handling a command ends the session: the socket is
                    // closed, the form returns to its login state and the user is told.
                    conn.CloseClient();
                    EnableLogin();
                    MessageBox.Show("Error receiving data from server", "MSG Error");
                }
            }
        }



        /// <summary>
        /// Monitors if the notifier has sent a heartbeat in the specified time.
        /// </summary>
        /// <param name="source">Event sender</param>
        /// <param name="e">Event parameters</param>
        private void CheckPulse_Tick(Object source, System.EventArgs e)
        {
            // If the last heartbeat arrived at time T, chk is T plus 120 seconds, and the first
            // tick after that reports the loss.
            DateTime chk = heartbeatlastRecd.AddSeconds(heartbeatTimeout);
            if (DateTime.Compare(DateTime.Now, chk) > 0)
            {
                conn.ConnectionTerminated("Network connection lost");
            }
        }

        /// <summary>
        /// Binds the Win32 SystemParametersInfo call in User32.dll. The ref bool receives the
        /// answer.
        /// </summary>
        [DllImport("User32.dll")]
        public static extern bool SystemParametersInfo(int Action, int Param, ref bool lpParam, int WinIni);

        /// <summary>
        /// If autoaway is configured, monitor the screensaver to see if the screensaver has been activated
        /// </summary>
        /// <param name="source">Event sender</param>
        /// <param name="e">Event parameters</param>
        private void CheckScreensaver_Tick(Object source, System.EventArgs e)
        {
            bool boolScreensaverRunning = false;            
            // The flag is only read when the call reports success.
            if (SystemParametersInfo(SPI_GETSCREENSAVERRUNNING, 0, ref boolScreensaverRunning, 0) == true)
            {
                if (settings.getAutoAway() == true)
                {
                    if (boolScreensaverRunning == true)
                    {
                        // Auto-away only moves a user from online, so a manually chosen away or
                        // do-not-disturb is left alone.
                        if (settings.getCurrentStatus() == "online")
                        {
                            conn.SendMessage("status=away");
                            settings.setCurrentStatus("away");
                            UpdateStatus();
                            // Records that away was set automatically, so that only this automatic
                            // change is undone later.
                            settings.setAwaySetByAutoAway(true);
                            utils.writeDebug("Screensaver running - setting status to away", settings.getDebugMode());
                        }
                    }
                    else
                    {                        
                        // Back to online only if auto-away set the away status. For example, if
                        // the user chose away by hand, the flag is false and the status stays away
                        // when the screensaver stops.
                        if ((settings.getAwaySetByAutoAway() == true) && (settings.getCurrentStatus() == "away"))
                        {
                            conn.SendMessage("status=online");
                            settings.setCurrentStatus("online");
                            UpdateStatus();
                            settings.setAwaySetByAutoAway(false);
                            utils.writeDebug("Screensaver stopped - setting status back to online", settings.getDebugMode());
                        }
                    }
                }          
            }
        }

        /// <summary>
        /// Sets the global startup arguments
        /// </summary>
        /// <param name="startupArgs">Startup arguments captured in Program.cs</param>
        private void setStartupArgs(string[] startupArgs)
        {
            // Reset first so debug mode is on only when a "debug" argument is present. Only the
            // key is checked, so any value after '=' is ignored.
            settings.setDebugMode(false);
            foreach (String s in startupArgs)
            {
                String[] comms = s.Split('=');
                // Arguments are key=value, such as "notifyport=..." which goes to setNotifyPort.
                // Unknown keys are ignored.
                switch(comms[0])
                {
                    case "debug":
                        settings.setDebugMode(true);
                        break;
                    case "resource":
                        settings.setResource(comms[1]);
                        break;
                    case "host":
                        settings.setHost(comms[1]);
                        break;
                    case "notifyhost":
                        settings.setNotifyHost(comms[1]);
                        break;
                    case "notifyport":
                        settings.setNotifyPort(comms[1]);
                        break;
                }
            }
        }


        #region Windows Form Designer generated code

        /// <summary>
        /// Container for designer-created components, disposed below if present.
        /// </summary>
        private IContainer components = null;
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposing the NotifyIcon removes it from the tray when the form is disposed.
                m_notifyicon.Dispose();
            }
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.Windows.Forms.Button btnLogin;
        private System.Windows.Forms.Button btnOptions;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.PictureBox pictOULogo;
        private System.Windows.Forms.TextBox txtUsername;
        /// <summary>
        /// Masks typed characters. Its text is what LoginUser sends and what btnLogin_Click saves
        /// when auto-login is on.
        /// </summary>
        private System.Windows.Forms.TextBox txtPassword;
        private System.Windows.Forms.Label lblUsername;
        private System.Windows.Forms.Label lblPassword;
        private System.Windows.Forms.Label lblVersion;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LoginForm));
            this.btnLogin = new System.Windows.Forms.Button();
            this.btnOptions = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.pictOULogo = new System.Windows.Forms.PictureBox();
            this.txtUsername = new System.Windows.Forms.TextBox();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.lblUsername = new System.Windows.Forms.Label();
            this.lblPassword = new System.Windows.Forms.Label();
            this.lblVersion = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictOULogo)).BeginInit();
            this.SuspendLayout();
            // 
            // btnLogin
            // 
            this.btnLogin.Location = new System.Drawing.Point(279, 103);
            this.btnLogin.Margin = new System.Windows.Forms.Padding(4);
            this.btnLogin.Name = "btnLogin";
            this.btnLogin.Size = new System.Drawing.Size(79, 27);
            this.btnLogin.TabIndex = 2;
            this.btnLogin.Text = "&Login";
            this.btnLogin.UseVisualStyleBackColor = true;
            this.btnLogin.Click += new System.EventHandler(this.btnLogin_Click);
            // 
            // btnOptions
            // 
            this.btnOptions.Location = new System.Drawing.Point(189, 103);
            this.btnOptions.Margin = new System.Windows.Forms.Padding(4);
            this.btnOptions.Name = "btnOptions";
            this.btnOptions.Size = new System.Drawing.Size(79, 27);
            this.btnOptions.TabIndex = 3;
            this.btnOptions.Text = "&Options";
            this.btnOptions.UseVisualStyleBackColor = true;
            this.btnOptions.Click += new System.EventHandler(this.btnOptions_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(102, 103);
            this.btnCancel.Margin = new System.Windows.Forms.Padding(4);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(79, 27);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // pictOULogo
            // 
            this.pictOULogo.Image = global::MSGAlert.Properties.Resources.oulogo;
            this.pictOULogo.InitialImage = global::MSGAlert.Properties.Resources.oulogo;
            this.pictOULogo.Location = new System.Drawing.Point(12, 12);
            this.pictOULogo.Name = "pictOULogo";
            this.pictOULogo.Size = new System.Drawing.Size(74, 118);
            this.pictOULogo.TabIndex = 3;
            this.pictOULogo.TabStop = false;
            // 
            // txtUsername
            // 
            this.txtUsername.Location = new System.Drawing.Point(172, 19);
            this.txtUsername.Name = "txtUsername";
            this.txtUsername.Size = new System.Drawing.Size(186, 22);
            this.txtUsername.TabIndex = 0;
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new System.Drawing.Point(172, 57);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.Size = new System.Drawing.Size(186, 22);
            this.txtPassword.TabIndex = 1;
            this.txtPassword.UseSystemPasswordChar = true;
            // 
            // lblUsername
            // 
            this.lblUsername.AutoSize = true;
            this.lblUsername.Location = new System.Drawing.Point(92, 22);
            this.lblUsername.Name = "lblUsername";
            this.lblUsername.Size = new System.Drawing.Size(74, 16);
            this.lblUsername.TabIndex = 4;
            this.lblUsername.Text = "Username:";
            // 
            // lblPassword
            // 
            this.lblPassword.AutoSize = true;
            this.lblPassword.Location = new System.Drawing.Point(92, 60);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Size = new System.Drawing.Size(71, 16);
            this.lblPassword.TabIndex = 5;
            this.lblPassword.Text = "Password:";
            // 
            // lblVersion
            // 
            this.lblVersion.AutoSize = true;
            this.lblVersion.Font = new System.Drawing.Font("Microsoft Sans Serif", 6F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblVersion.Location = new System.Drawing.Point(13, 126);
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.Size = new System.Drawing.Size(19, 9);
            this.lblVersion.TabIndex = 6;
            this.lblVersion.Text = "v2.2";
            // 
            // LoginForm
            // 
            this.AcceptButton = this.btnLogin;
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Menu;
            this.ClientSize = new System.Drawing.Size(370, 145);
            this.Controls.Add(this.lblVersion);
            this.Controls.Add(this.lblPassword);
            this.Controls.Add(this.lblUsername);
            this.Controls.Add(this.txtPassword);
            this.Controls.Add(this.txtUsername);
            this.Controls.Add(this.pictOULogo);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOptions);
            this.Controls.Add(this.btnLogin);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.Name = "LoginForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "MSG Alert";
            ((System.ComponentModel.ISupportInitialize)(this.pictOULogo)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
