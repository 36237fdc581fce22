/*
 * Provides helpers for string and binary values under HKCU SOFTWARE\MSGAlert, for opening a URL,
 * for closing the launchpad window, for a bit encoder, for sound playback and for debug logging to
 * a file. To open a URL it first searches the top-level windows by title and focuses a match, and
 * starts the default browser only when nothing matches. Each window search passes EnumWindows a
 * static callback, which writes a hit flag through a pointer to the caller's stack int and stops
 * at the first match.
 */
using System;
using System.Text;
using Microsoft.Win32;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;
using System.Media;

using MSGAlert;
using MSGAlert.Properties;

namespace MSGAlert
{
    /// <summary>
    /// Returning true continues EnumWindows and false stops it. lParam carries whatever the caller
    /// passed, here the address of a flag.
    /// </summary>
    delegate Boolean EnumCallBack(int hwnd, IntPtr lParam);

    class Utils
    {
        private const int SW_HIDE = 0;
        private const int SW_SHOWNORMAL = 1;
        private const int SW_SHOWMINIMIZED = 2;
        private const int SW_SHOWMAXIMIZED = 3;
        private const int SW_SHOWNOACTIVATE = 4;
        private const int SW_SHOW = 5;
        private const int SW_RESTORE = 9;
        private const int SW_SHOWDEFAULT = 10;

        [DllImport("user32.Dll")]
        public static extern int EnumWindows(EnumCallBack callback, IntPtr lParam);
        [DllImport("User32.Dll")]
        public static extern void GetWindowText(int hWnd, StringBuilder lpString, int nMaxCount);
        [DllImport("User32.Dll")]
        public static extern void GetClassName(int hWnd, StringBuilder lpClassName, int nMaxCount);
        [DllImport("User32.Dll", EntryPoint = "PostMessage")]
        public static extern IntPtr PostMessage(IntPtr hWnd, int msg, int wParam, int lParam);
        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        private static extern IntPtr GetWindowThreadProcessId(IntPtr hWnd, IntPtr ProcessId);

        [DllImport("user32.dll")]
        private static extern IntPtr AttachThreadInput(IntPtr idAttach, IntPtr idAttachTo, int fAttach);

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool IsIconic(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);

        /// <summary>
        /// Static, so every Utils instance shares it. launchURL and openMsgMap set it before
        /// enumerating and read it when starting the browser.
        /// </summary>
        private static string targetURL = "";

        public string getKey(string name)
        {
            String returnValue = null;

            RegistryKey rk = Registry.CurrentUser.OpenSubKey("SOFTWARE\\MSGAlert");

            if (rk != null)
            {
                // Null when the subkey is missing. "" when the subkey exists but the value does
                // not, because "" is the GetValue default. LoadDefaults treats both as unset.
                returnValue = rk.GetValue(name, "").ToString();
                rk.Close();
            }

            return returnValue;
        }

        public byte[] getBinaryKey(string name)
        {
            byte[] returnValue = null;

            RegistryKey rk = Registry.CurrentUser.OpenSubKey("SOFTWARE\\MSGAlert");

            if (rk != null)
            {
                // Null if either the subkey or the value is missing. A value that is not binary
                // makes the cast throw.
                returnValue = (byte[])rk.GetValue(name, null);
                rk.Close();
            }

            return returnValue;
        }

        public bool saveKey(string name, string value)
        {
            // CreateSubKey opens the key or creates it, so the first save also works when the key
            // does not exist yet. The method returns true whenever it returns, and registry errors
            // surface as exceptions.
            RegistryKey rk = Registry.CurrentUser.CreateSubKey("SOFTWARE\\MSGAlert");

            rk.SetValue(name, value);
            rk.Close();

            return true;

        }

        public bool saveBinaryKey(string name, byte[] value)
        {
            RegistryKey rk = Registry.CurrentUser.CreateSubKey("SOFTWARE\\MSGAlert");

            rk.SetValue(name, value);
            rk.Close();

            return true;

        }

        unsafe public void launchURL(string URL)
        {
            targetURL = URL;
            int i = 0;
            // Passing the address of the local i works because EnumWindows calls the callback
            // synchronously, before returning, while i is still on the stack. The callback sets i
            // to 1 on a match, so 0 afterwards means no window was found.
            EnumWindows(new EnumCallBack(msgWindowOpenCallback), (IntPtr)(&i));

            if (i == 0)
            {
                Process p = new Process();
                p.StartInfo.FileName = getDefaultBrowser();
                // Firefox gets -new-window so the URL opens in a window of its own; any other
                // browser gets the bare URL.
                if (p.StartInfo.FileName.IndexOf("firefox.exe") > 0)
                    p.StartInfo.Arguments = " -new-window " + targetURL;
                else
                    p.StartInfo.Arguments = targetURL;
                p.Start();
            }
        }

        public void closeMSGLaunchWindow()
        {
            // The callback always returns true, so every matching window gets the message, not
            // just the first one.
            EnumWindows(new EnumCallBack(EnumWindowCallBack), IntPtr.Zero);
        }

        unsafe public void openMsgMap(string URL)
        {
            targetURL = URL;
            int i = 0;

            EnumWindows(new EnumCallBack(msgMapWindowOpenCallback), (IntPtr)(&i));

            if (i == 0)
            {
                Process p = new Process();
                p.StartInfo.FileName = getDefaultBrowser();
                if (p.StartInfo.FileName.IndexOf("firefox.exe") > 0)
                    p.StartInfo.Arguments = " -new-window " + targetURL;
                else
                    p.StartInfo.Arguments = targetURL;
                p.Start();
            }
        }

        private static Boolean EnumWindowCallBack(int hwnd, IntPtr lParam)
        {
            IntPtr windowHandle = (IntPtr)hwnd;
            StringBuilder windowTitle = new StringBuilder(1024);
            StringBuilder className = new StringBuilder(256);

            GetClassName(hwnd, className, className.Capacity);
            GetWindowText(hwnd, windowTitle, windowTitle.Capacity);

            // Windows with an empty class name are skipped. The title test is a substring match,
            // so surrounding text still matches.
            if (className.Length > 0)
            {
                if (windowTitle.ToString().IndexOf("MSG™ - popup launchpad") >= 0)
                {
                    // PostMessage queues message 0x10 for the window's thread and returns without
                    // waiting for the window to act on it.
                    PostMessage(windowHandle, 0x10, 0, 0);
                }
            }

            return true;
        }

        unsafe private static Boolean msgWindowOpenCallback(int hwnd, IntPtr lParam)
        {
            Process p = new Process();
            p.StartInfo.FileName = getDefaultBrowser();

            IntPtr windowHandle = (IntPtr)hwnd;
            StringBuilder windowTitle = new StringBuilder(1024);
            StringBuilder className = new StringBuilder(256);
            
            GetClassName(hwnd, className, className.Capacity);
            GetWindowText(hwnd, windowTitle, windowTitle.Capacity);

            string pageTitle = "MSG™";

            if (className.Length > 0)
            {
                // A substring match on "MSG™", so the popup launchpad window, whose title also
                // contains it, can be the one focused.
                if (windowTitle.ToString().IndexOf(pageTitle) >= 0)
                {
                    focusWindow(windowHandle);
                    *(int*)lParam = 1;
                    return false;
                }
            }
            return true;
        }

        unsafe private static Boolean msgMapWindowOpenCallback(int hwnd, IntPtr lParam)
        {
            Process p = new Process();
            p.StartInfo.FileName = getDefaultBrowser();

            IntPtr windowHandle = (IntPtr)hwnd;
            StringBuilder windowTitle = new StringBuilder(1024);
            StringBuilder className = new StringBuilder(256);

            GetClassName(hwnd, className, className.Capacity);
            GetWindowText(hwnd, windowTitle, windowTitle.Capacity);

            string pageTitle = "MSG Presence Map";

            if (className.Length > 0)
            {
                if (windowTitle.ToString().IndexOf(pageTitle) >= 0)
                {
                    focusWindow(windowHandle);
                    *(int*)lParam = 1;
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Turns each input char into eight printable chars, one for each bit from bit 0 upward.
        /// Bit 0x4 of each output char carries the input bit and the other bits are random. Only
        /// the low eight bits of each input char are carried.
        /// </summary>
        public string encode(String input)
        {
            int inputLength = input.Length;
            int retPos = 0;

            char[] retVal = new char[(inputLength * 8)+1];

            Random rnd = new Random();

            for (int Loop = 0; Loop < inputLength; Loop++)
            {
                int theChr = input[Loop];
                for (int Loop2 = 0; Loop2 < 8; Loop2++)
                {
                    // Next(32, 95) gives 32 to 94. After 0x4 is set or cleared the value stays
                    // within 32 to 95, so every output char is printable ASCII.
                    int rand = rnd.Next(32, 95);

                    // Example: 'A' is 65, which has bits 0 and 6 set. Output chars 0 and 6 of its
                    // group get 0x4 set and the other six have it cleared.
                    int test = theChr & (1 << Loop2);
                    if (test != 0) // if the bit is set
                    {
                        rand |= 0x4;
                    }
                    else
                    {
                        rand &= ~0x4;
                    }

                    retVal[retPos++] = (char)rand;
                }
                
            }
            // The buffer has one spare slot, so the result is 8 × length + 1 chars long and ends
            // in a '\0' char. An empty input gives "\0" alone.
            retVal[retPos] = '\0';

            return new string(retVal);
        }

        private static string getDefaultBrowser()
        {
            string browser = string.Empty;
            RegistryKey key = null;
            try
            {
                // Reads the default value of HKCR HTTP\shell\open\command. If the key is absent,
                // key is null and GetValue throws out of this method; finally closes the key only
                // if it was opened.
                key = Registry.ClassesRoot.OpenSubKey(@"HTTP\shell\open\command", false);

                //trim off quotes
                browser = key.GetValue(null).ToString().ToLower().Replace("\"", "");
                // Example: "C:\Apps\B.exe" -url "%1" becomes c:\apps\b.exe -url %1 after
                // lowercasing and quote removal. It is then cut just after the last ".exe", giving
                // c:\apps\b.exe.
                if (!browser.EndsWith("exe"))
                {
                    //get rid of everything after the ".exe"
                    browser = browser.Substring(0, browser.LastIndexOf(".exe") + 4);
                }

            }
            finally
            {
                if (key != null) key.Close();
            }
            return browser;
        }

        /// <summary>
        /// Play the message sound
        /// </summary>
        public void PlaySound()
        {
            SoundPlayer player = new SoundPlayer();
            player.Stream = Resources.vigilanter;
            // SoundPlayer.Play plays asynchronously, so this returns at once. A new player is
            // created on each call.
            player.Play();
        }

        public void initDebug(bool write)
        {
            // A relative name, so the log is written to the process's current working directory.
            const string FILENAME = "msgalert.log";

            try
            {
                if (write)
                {
                    StreamWriter sw;

                    // write trace output to a file
                    lock (this)
                    {
                        // lock(this) serialises writers only within one Utils instance; separate
                        // instances do not share the lock.
                        sw = File.AppendText(FILENAME);
                        sw.WriteLine(DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + " Application Started");
                        sw.Flush();
                        sw.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error initDebug");
            }

        }

        public void writeDebug(string message, bool write)
        {
            const string FILENAME = "msgalert.log";

            try
            {
                if (write)
                {
                    StreamWriter sw;

                    // write trace output to a file
                    lock (this)
                    {
                        sw = File.AppendText(FILENAME);
                        // Uses the same format as initDebug plus milliseconds after a colon.
                        // Unlike initDebug, errors here are not caught, so they reach the caller.
                        sw.WriteLine(DateTime.Now.ToShortDateString() + " " + DateTime.Now.ToLongTimeString() + ":" + DateTime.Now.Millisecond + " " + message);
                        sw.Flush();
                        sw.Close();
                    }
                }

            }
            finally
            {
            }
        }

        public static void focusWindow(IntPtr m_hWnd)
        {
            if (m_hWnd == Utils.GetForegroundWindow())
            {
                return;
            }

            // The return value is the window's thread id. IntPtr.Zero skips fetching the process
            // id.
            IntPtr foreThread = Utils.GetWindowThreadProcessId(Utils.GetForegroundWindow(), IntPtr.Zero);
            IntPtr appThread = Utils.GetWindowThreadProcessId(m_hWnd, IntPtr.Zero);

            if (foreThread != appThread)
            {
                // Attaching the foreground thread's input to the target thread lets
                // SetForegroundWindow take effect from a process that is not in the foreground.
                // Detaching right afterwards separates the two input queues again.
                Utils.AttachThreadInput(foreThread, appThread, 1);
                Utils.SetForegroundWindow(m_hWnd);
                Utils.AttachThreadInput(foreThread, appThread, 0);
            }
            else
            {
                Utils.SetForegroundWindow(m_hWnd);
            }

            // A minimized window needs SW_RESTORE. Any other window is shown in its current size,
            // so a maximized one stays maximized.
            if (Utils.IsIconic(m_hWnd))
            {
                Utils.ShowWindowAsync(m_hWnd, SW_RESTORE);
            }
            else
            {
                Utils.ShowWindowAsync(m_hWnd, SW_SHOW);
            }
        }


    }
}
