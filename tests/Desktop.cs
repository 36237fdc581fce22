/*
 * Helpers for tests of the program's desktop side. XWindow opens a real window on the X display
 * through libX11, with a UTF-8 title and a fixed WM_CLASS. It reports whether a close request has
 * arrived and whether it holds the input focus. Browser copies a helper executable into a
 * temporary folder, registers it as the open command for HTTP, and reads back the URLs it logged.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;

namespace MSGAlert.Tests
{
    /// <summary>
    /// A window of another program on the X display, with a title and a WM_CLASS, that closes
    /// when it is asked to (WM_DELETE_WINDOW).
    /// </summary>
    public class XWindow : IDisposable
    {
        /// <summary>
        /// Every call below goes to this shared library, so these tests need X11 and a running
        /// display.
        /// </summary>
        const string X = "libX11.so.6";
        [DllImport(X)] static extern IntPtr XOpenDisplay(IntPtr name);
        [DllImport(X)] static extern IntPtr XDefaultRootWindow(IntPtr d);
        [DllImport(X)] static extern IntPtr XCreateSimpleWindow(IntPtr d, IntPtr parent, int x, int y, uint w, uint h, uint border, UIntPtr borderColour, UIntPtr background);
        [DllImport(X)] static extern IntPtr XInternAtom(IntPtr d, string name, bool onlyIfExists);
        [DllImport(X)] static extern int XChangeProperty(IntPtr d, IntPtr w, IntPtr property, IntPtr type, int format, int mode, byte[] data, int count);
        [DllImport(X)] static extern int XSetWMProtocols(IntPtr d, IntPtr w, IntPtr[] protocols, int count);
        [DllImport(X)] static extern int XMapWindow(IntPtr d, IntPtr w);
        [DllImport(X)] static extern int XSync(IntPtr d, bool discard);
        [DllImport(X)] static extern int XPending(IntPtr d);
        [DllImport(X)] static extern int XNextEvent(IntPtr d, long[] e);
        [DllImport(X)] static extern int XGetInputFocus(IntPtr d, out IntPtr focus, out int revert);
        [DllImport(X)] static extern int XCloseDisplay(IntPtr d);

        /// <summary>
        /// All three are set once, in the constructor. deleteWindow is the atom that close requests
        /// carry.
        /// </summary>
        readonly IntPtr display, window, deleteWindow;
        /// <summary>
        /// Stays true once a close request has been seen, because reading the events removes them
        /// from the queue.
        /// </summary>
        bool closed;

        public XWindow(string title)
        {
            // IntPtr.Zero opens the display named by the DISPLAY environment variable.
            display = XOpenDisplay(IntPtr.Zero);
            window = XCreateSimpleWindow(display, XDefaultRootWindow(display), 0, 0, 200, 100, 0, UIntPtr.Zero, UIntPtr.Zero);
            byte[] name = Encoding.UTF8.GetBytes(title);
            // The length passed is the UTF-8 byte count, not the character count. For example, a
            // title of "é" has one character but a length of 2.
            XChangeProperty(display, window, XInternAtom(display, "_NET_WM_NAME", false), XInternAtom(display, "UTF8_STRING", false), 8, 0, name, name.Length);
            // WM_CLASS holds two NUL-terminated strings, the instance name and then the class
            // name.
            byte[] windowClass = Encoding.ASCII.GetBytes("browser\0Browser\0");
            XChangeProperty(display, window, (IntPtr)67, (IntPtr)31, 8, 0, windowClass, windowClass.Length); // WM_CLASS, STRING
            deleteWindow = XInternAtom(display, "WM_DELETE_WINDOW", false);
            // Taking part in WM_DELETE_WINDOW makes the window manager send a ClientMessage
            // instead of destroying the window, and Closed watches for that message.
            XSetWMProtocols(display, window, new[] { deleteWindow }, 1);
            XMapWindow(display, window);
            // XSync flushes the requests and waits until the server has handled them, so the
            // window exists and has been asked to map when the constructor returns.
            XSync(display, false);
        }

        /// <summary>Whether it was asked to close.</summary>
        public bool Closed
        {
            get
            {
                long[] e = new long[24];
                // Reads only events that are already queued, so the getter never blocks.
                while (XPending(display) > 0)
                {
                    XNextEvent(display, e);
                    closed |= (int)e[0] == 33 && e[7] == (long)deleteWindow; // ClientMessage
                }
                return closed;
            }
        }

        public bool Focused
        {
            get
            {
                IntPtr focus;
                int revert;
                XGetInputFocus(display, out focus, out revert);
                // True only while this exact window has the focus. Focus on any other window, or
                // on none, compares unequal.
                return focus == window;
            }
        }

        public void Dispose()
        {
            // Closing the display connection also frees the window, because X releases a client's
            // resources when the client disconnects.
            XCloseDisplay(display);
        }
    }

    /// <summary>The browser stand-in, registered as the default browser, and what it was asked to open.</summary>
    public static class Browser
    {
        const string Folder = "/tmp/msgalert-test-browser/";

        public static void Register()
        {
            Directory.CreateDirectory(Folder);
            // The helper is copied from stubs/browser.exe, four directories above the test
            // binaries. Overwrite is on, so each run takes the latest build.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/browser.exe"), Folder + "browser.exe", true);
            // Empties the log, so Urls lists only what this test opened.
            File.WriteAllText(Folder + "browser.log", "");
            // The default value of HTTP\shell\open\command becomes the command used for http
            // links. The quoted URL replaces %1.
            Registry.ClassesRoot.CreateSubKey(@"HTTP\shell\open\command").SetValue(null, "\"" + Folder + "browser.exe\" \"%1\"");
        }

        public static string[] Urls
        {
            // Gives one entry per line the helper wrote. It throws if the log does not exist.
            get { return File.ReadAllLines(Folder + "browser.log"); }
        }
    }
}
