namespace MSGAlert
{
    partial class OptionsForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnHelp = new System.Windows.Forms.Button();
            this.btnSave = new System.Windows.Forms.Button();
            this.chkAutoAway = new System.Windows.Forms.CheckBox();
            this.chkAutoLogin = new System.Windows.Forms.CheckBox();
            this.cboHost = new System.Windows.Forms.ComboBox();
            this.lblHost = new System.Windows.Forms.Label();
            this.chkPlaySound = new System.Windows.Forms.CheckBox();
            this.lblLaunch = new System.Windows.Forms.Label();
            this.lblNewMessage = new System.Windows.Forms.Label();
            this.lblShowB = new System.Windows.Forms.Label();
            this.cboShowBalloon = new System.Windows.Forms.ComboBox();
            this.lblNotifyHost = new System.Windows.Forms.Label();
            this.cboNotifyHost = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(15, 283);
            this.btnCancel.Margin = new System.Windows.Forms.Padding(4);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(77, 28);
            this.btnCancel.TabIndex = 9;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnHelp
            // 
            this.btnHelp.Location = new System.Drawing.Point(132, 283);
            this.btnHelp.Margin = new System.Windows.Forms.Padding(4);
            this.btnHelp.Name = "btnHelp";
            this.btnHelp.Size = new System.Drawing.Size(77, 28);
            this.btnHelp.TabIndex = 8;
            this.btnHelp.Text = "&Help";
            this.btnHelp.UseVisualStyleBackColor = true;
            this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
            // 
            // btnSave
            // 
            this.btnSave.Location = new System.Drawing.Point(259, 283);
            this.btnSave.Margin = new System.Windows.Forms.Padding(4);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(77, 28);
            this.btnSave.TabIndex = 7;
            this.btnSave.Text = "&Save";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // chkAutoAway
            // 
            this.chkAutoAway.AutoSize = true;
            this.chkAutoAway.Location = new System.Drawing.Point(57, 136);
            this.chkAutoAway.Name = "chkAutoAway";
            this.chkAutoAway.Size = new System.Drawing.Size(248, 20);
            this.chkAutoAway.TabIndex = 4;
            this.chkAutoAway.Text = "Show \'away\' when screensaver starts";
            this.chkAutoAway.UseVisualStyleBackColor = true;
            // 
            // chkAutoLogin
            // 
            this.chkAutoLogin.AutoSize = true;
            this.chkAutoLogin.Location = new System.Drawing.Point(57, 110);
            this.chkAutoLogin.Name = "chkAutoLogin";
            this.chkAutoLogin.Size = new System.Drawing.Size(242, 20);
            this.chkAutoLogin.TabIndex = 3;
            this.chkAutoLogin.Text = "Auto-login when MSG Alert launched";
            this.chkAutoLogin.UseVisualStyleBackColor = true;
            // 
            // cboHost
            // 
            this.cboHost.FormattingEnabled = true;
            this.cboHost.Location = new System.Drawing.Point(88, 12);
            this.cboHost.Name = "cboHost";
            this.cboHost.Size = new System.Drawing.Size(219, 24);
            this.cboHost.TabIndex = 1;
            this.cboHost.SelectedValueChanged += new System.EventHandler(this.cboHost_SelectedValueChanged);
            // 
            // lblHost
            // 
            this.lblHost.AutoSize = true;
            this.lblHost.Location = new System.Drawing.Point(12, 17);
            this.lblHost.Name = "lblHost";
            this.lblHost.Size = new System.Drawing.Size(39, 16);
            this.lblHost.TabIndex = 10;
            this.lblHost.Text = "Host:";
            // 
            // chkPlaySound
            // 
            this.chkPlaySound.AutoSize = true;
            this.chkPlaySound.Location = new System.Drawing.Point(57, 210);
            this.chkPlaySound.Name = "chkPlaySound";
            this.chkPlaySound.Size = new System.Drawing.Size(94, 20);
            this.chkPlaySound.TabIndex = 5;
            this.chkPlaySound.Text = "Play sound";
            this.chkPlaySound.UseVisualStyleBackColor = true;
            // 
            // lblLaunch
            // 
            this.lblLaunch.AutoSize = true;
            this.lblLaunch.Location = new System.Drawing.Point(12, 82);
            this.lblLaunch.Name = "lblLaunch";
            this.lblLaunch.Size = new System.Drawing.Size(158, 16);
            this.lblLaunch.TabIndex = 15;
            this.lblLaunch.Text = "Launching and presence:";
            // 
            // lblNewMessage
            // 
            this.lblNewMessage.AutoSize = true;
            this.lblNewMessage.Location = new System.Drawing.Point(12, 178);
            this.lblNewMessage.Name = "lblNewMessage";
            this.lblNewMessage.Size = new System.Drawing.Size(188, 16);
            this.lblNewMessage.TabIndex = 16;
            this.lblNewMessage.Text = "When a new message arrives:";
            // 
            // lblShowB
            // 
            this.lblShowB.AutoSize = true;
            this.lblShowB.Location = new System.Drawing.Point(54, 243);
            this.lblShowB.Name = "lblShowB";
            this.lblShowB.Size = new System.Drawing.Size(155, 16);
            this.lblShowB.TabIndex = 17;
            this.lblShowB.Text = "Show notification balloon";
            // 
            // cboShowBalloon
            // 
            this.cboShowBalloon.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboShowBalloon.FormattingEnabled = true;
            this.cboShowBalloon.Location = new System.Drawing.Point(215, 240);
            this.cboShowBalloon.Name = "cboShowBalloon";
            this.cboShowBalloon.Size = new System.Drawing.Size(121, 24);
            this.cboShowBalloon.TabIndex = 6;
            // 
            // lblNotifyHost
            // 
            this.lblNotifyHost.AutoSize = true;
            this.lblNotifyHost.Location = new System.Drawing.Point(12, 47);
            this.lblNotifyHost.Name = "lblNotifyHost";
            this.lblNotifyHost.Size = new System.Drawing.Size(76, 16);
            this.lblNotifyHost.TabIndex = 20;
            this.lblNotifyHost.Text = "Notify Host:";
            // 
            // cboNotifyHost
            // 
            this.cboNotifyHost.FormattingEnabled = true;
            this.cboNotifyHost.Location = new System.Drawing.Point(88, 42);
            this.cboNotifyHost.Name = "cboNotifyHost";
            this.cboNotifyHost.Size = new System.Drawing.Size(219, 24);
            this.cboNotifyHost.TabIndex = 2;
            // 
            // OptionsForm
            // 
            this.AcceptButton = this.btnSave;
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.ClientSize = new System.Drawing.Size(361, 321);
            this.Controls.Add(this.lblNotifyHost);
            this.Controls.Add(this.cboNotifyHost);
            this.Controls.Add(this.cboShowBalloon);
            this.Controls.Add(this.lblShowB);
            this.Controls.Add(this.lblNewMessage);
            this.Controls.Add(this.lblLaunch);
            this.Controls.Add(this.chkPlaySound);
            this.Controls.Add(this.lblHost);
            this.Controls.Add(this.cboHost);
            this.Controls.Add(this.chkAutoLogin);
            this.Controls.Add(this.chkAutoAway);
            this.Controls.Add(this.btnSave);
            this.Controls.Add(this.btnHelp);
            this.Controls.Add(this.btnCancel);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "OptionsForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Options";
            this.VisibleChanged += new System.EventHandler(this.OptionsForm_VisibleChanged);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnHelp;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.CheckBox chkAutoAway;
        private System.Windows.Forms.CheckBox chkAutoLogin;
        private System.Windows.Forms.ComboBox cboHost;
        private System.Windows.Forms.Label lblHost;
        private System.Windows.Forms.CheckBox chkPlaySound;
        private System.Windows.Forms.Label lblLaunch;
        private System.Windows.Forms.Label lblNewMessage;
        private System.Windows.Forms.Label lblShowB;
        private System.Windows.Forms.ComboBox cboShowBalloon;
        private System.Windows.Forms.Label lblNotifyHost;
        private System.Windows.Forms.ComboBox cboNotifyHost;
    }
}
