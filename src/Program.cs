using System;
using System.Windows.Forms;

namespace MSGAlert
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.DoEvents();
            // Command-line arguments go to the login form, and the message loop runs until that
            // form closes.
            Application.Run(new LoginForm(args));
        }
    }
}
