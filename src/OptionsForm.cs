/*
 * Copies a Setting object into the dialog's controls when the form is built and on every show or
 * hide, and writes the controls back through the setters when Save is pressed. Cancel only ends
 * the dialog, and the reload on hide then discards its edits. Balloon entries are matched to the
 * stored value by number on load and by label on save.
 */
using System;
using System.Windows.Forms;

namespace MSGAlert
{
    public partial class OptionsForm : Form
    {
        /// <summary>
        /// Seconds the balloon stays up, with 0 for never. PopulateFields selects the entry whose
        /// Value equals the stored setting.
        /// </summary>
        private AddValue[] balloonChoice = new AddValue[] {
            new AddValue("Never", 0),
            new AddValue("For 10 seconds", 10),
            new AddValue("For 30 seconds", 30),
            new AddValue("For 1 minute", 60)
         };

        Utils utils = new Utils();
        private Setting settings;
        string[] hostChoice = new string[] { "msg-portal.example", "msg.example" };
        string[] notifyHostChoice = new string[] { "msg-portal.example", "msg.example" };

        public OptionsForm(Setting sett)
        {
            InitializeComponent();
            // settings must be assigned before PopulateFields, because PopulateFields reads every
            // value from it.
            settings = sett;
            PopulateFields();
        }

        /// <summary>
        /// Pairs a label with a number for cboShowBalloon. DisplayMember and ValueMember point at
        /// the Display and Value properties, so the list shows the label text.
        /// </summary>
        public class AddValue
        {
            private string m_Display;
            private int m_Value;

            public AddValue(string Display, int Value)
            {
                m_Display = Display;
                m_Value = Value;
            }

            public string Display
            {
                get{return m_Display;}
            }

            public int Value
            {
                get { return m_Value; }
            }

        }

        private void init(Setting sett)
        {
            settings = sett;
            PopulateFields();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // Hiding rather than closing keeps this instance and its settings reference reusable
            // for the next show. Ending the dialog through DialogResult also enables the login
            // window again, which Mono leaves disabled after a plain Hide.
            this.DialogResult = DialogResult.Cancel;
        }

        private void btnHelp_Click(object sender, EventArgs e)
        {
            // Goes through launchURL, so an open window whose title contains the MSG title text is
            // brought forward instead of a new browser window being started.
            utils.launchURL(global::MSGAlert.Properties.Resources.HELP_URL);
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            // Saving before ending the dialog matters. Ending it hides the form, VisibleChanged
            // reloads from settings, and that reload must find the new values.
            SaveSettings();
            this.DialogResult = DialogResult.OK;
        }

        private void PopulateFields()
        {
            cboHost.Items.Clear();
            // Both host combos keep the editable default style, so a stored host that is not in
            // the list still shows, and the user may type any host.
            cboHost.Text = settings.getHost();
            for (int Loop = 0; Loop < hostChoice.Length; Loop++)
            {
                cboHost.Items.Add(hostChoice[Loop]);
            }

            cboNotifyHost.Items.Clear();
            // This is filled after cboHost, so any copy that cboHost_SelectedValueChanged makes
            // while cboHost is refilled is overwritten with the stored notify host.
            cboNotifyHost.Text = settings.getNotifyHost();
            for (int Loop = 0; Loop < notifyHostChoice.Length; Loop++)
            {
                cboNotifyHost.Items.Add(notifyHostChoice[Loop]);
            }

            chkAutoLogin.Checked = settings.getAutoLogin();
            chkAutoAway.Checked = settings.getAutoAway();
            chkPlaySound.Checked = settings.getPlaySound();

            cboShowBalloon.Items.Clear();
            for (int Loop = 0; Loop < balloonChoice.Length; Loop++)
            {
                cboShowBalloon.DisplayMember = "Display";
                cboShowBalloon.ValueMember = "Value";
                cboShowBalloon.Items.Add(balloonChoice[Loop]);
                // A stored value that is none of 0, 10, 30 or 60, such as 45, leaves no entry
                // selected.
                if (settings.getShowBalloon() == balloonChoice[Loop].Value)
                {
                    cboShowBalloon.Text = balloonChoice[Loop].Display;
                }
            }
            
        }

        private void SaveSettings()
        {
            settings.setHost(cboHost.Text);
            settings.setNotifyHost(cboNotifyHost.Text);
            settings.setAutoLogin(chkAutoLogin.Checked);
            settings.setAutoAway(chkAutoAway.Checked);
            settings.setPlaySound(chkPlaySound.Checked);

            for (int Loop = 0; Loop < balloonChoice.Length; Loop++)
            {
                // With no entry selected, no label matches, so the stored balloon setting is left
                // unchanged.
                if (cboShowBalloon.Text == balloonChoice[Loop].Display)
                {
                    settings.setShowBalloon(balloonChoice[Loop].Value);
                }
            }
            
        }

        private void cboHost_SelectedValueChanged(object sender, EventArgs e)
        {
            // Picking a host makes the notify host follow it, and the user can still edit
            // cboNotifyHost afterwards.
            cboNotifyHost.Text = cboHost.Text;
        }

        private void OptionsForm_VisibleChanged(object sender, EventArgs e)
        {
            // This runs on VisibleChanged, as Shown fires only once. Fields are reloaded from
            // settings on every show and hide, so edits left by Cancel are discarded.
            init(settings);
        }
    }
}
