/*
 * Drives the program for tests. Each App starts a Notifier on a loopback port the system picks,
 * appends that host and port to the arguments, and runs Program.Main by reflection on an STA
 * thread of its own. Test code on other threads reaches the login form through Form.Invoke (Do,
 * Call, Click, Login) and reads private fields by name. WaitFor polls a condition every 50 ms for
 * up to 10 seconds and fails the test when time runs out. Received and DebugLog show what the
 * server saw and what the program logged. Dispose ends the UI thread before it stops the server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using NotifierStub;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MSGAlert.Tests
{
    /// <summary>
    /// The program as Program.Main runs it, on a UI thread of its own, with a notifier stand-in
    /// on loopback. Private members are reached by name.
    /// </summary>
    public class App : IDisposable
    {
        /// <summary>
        /// Matches members of any visibility, static or instance, so private fields and methods of
        /// the program's forms can be found by name.
        /// </summary>
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        /// <summary>
        /// The Notifier writes every line it logs here through a synchronized wrapper, from its
        /// accept and connection threads.
        /// </summary>
        public readonly StringWriter ServerLog = new StringWriter();
        public Notifier Server;
        public LoginForm Form;
        public Thread Thread;

        /// <summary>Starts afresh: no saved settings, no log.</summary>
        public static void Reset()
        {
            // The false argument makes a missing key no error. File.Delete also does nothing when
            // the log is absent, so Reset works from any state.
            Registry.CurrentUser.DeleteSubKeyTree("SOFTWARE\\MSGAlert", false);
            File.Delete("msgalert.log");
        }

        public App(params string[] args)
        {
            // Port 0 lets the system choose a free port, which is read back through Server.Port.
            // The only account is demo with password secret, and the hour-long heartbeat period
            // keeps timer heartbeats out of a test run.
            Server = new Notifier(0, new Dictionary<string, string> { { "demo", "secret" } }, 3600, ServerLog);
            Server.Start();
            // These two arguments follow the test's own, so new App("debug") passes debug,
            // notifyhost=localhost and notifyport=<port>.
            args = args.Concat(new[] { "notifyhost=localhost", "notifyport=" + Server.Port }).ToArray();
            MethodInfo main = typeof(LoginForm).Assembly.GetType("MSGAlert.Program").GetMethod("Main", Any);
            // Main belongs to a static class of the program's assembly and is reached by
            // reflection. This thread becomes the form's UI thread, and Main returns only when its
            // message loop ends.
            Thread = new Thread(() => main.Invoke(null, new object[] { args }));
            // Windows Forms needs a single-threaded apartment, as [STAThread] asks for on Main. It
            // must be set before Start.
            Thread.SetApartmentState(ApartmentState.STA);
            Thread.Start();
            // InvokeRequired is true only once the form has a handle owned by another thread, so
            // Invoke is usable after this. The empty Do then waits until that thread is pumping
            // messages.
            WaitFor(() => (Form = Application.OpenForms.OfType<LoginForm>().FirstOrDefault()) != null && Form.InvokeRequired);
            Do(() => { });
        }

        /// <summary>msgalert.log, read without keeping the program from writing it.</summary>
        public static string DebugLog
        {
            get
            {
                // FileShare.ReadWrite lets the file open while the program still holds it for
                // writing. FileMode.Open throws if the log has not been created yet.
                using (StreamReader reader = new StreamReader(new FileStream("msgalert.log", FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        public T Get<T>(string name)
        {
            return Field<T>(Form, name);
        }

        public static T Field<T>(object owner, string name)
        {
            // A name with no matching field makes GetField return null, so GetValue throws
            // NullReferenceException. A wrong T throws InvalidCastException.
            return (T)owner.GetType().GetField(name, Any).GetValue(owner);
        }

        public string Received
        {
            get { return ServerLog.ToString(); }
        }

        /// <summary>The colour of the tray icon, which tells the placeholder icons apart.</summary>
        public static System.Drawing.Color Colour(System.Drawing.Icon icon)
        {
            // Only one pixel is compared, so two icons that share that pixel's colour count as
            // equal.
            return icon.ToBitmap().GetPixel(8, 8);
        }

        public System.Drawing.Color TrayColour
        {
            get { return Colour(Get<NotifyIcon>("m_notifyicon").Icon); }
        }

        public Setting Settings
        {
            get { return Get<Setting>("settings"); }
        }

        public object Call(string method, params object[] args)
        {
            // The method runs on the form's thread and its result comes back through Invoke. An
            // exception it throws arrives wrapped in TargetInvocationException.
            return Form.Invoke((Func<object>)(() => typeof(LoginForm).GetMethod(method, Any).Invoke(Form, args)));
        }

        public void Do(Action action)
        {
            // Invoke blocks until the action has run on the UI thread. An empty action therefore
            // waits for the work already queued there.
            Form.Invoke(action);
        }

        public void Click(string item)
        {
            Do(() => Get<ToolStripItem>(item).PerformClick());
        }

        /// <summary>Opens Options from the login window, and edits and closes it there.</summary>
        public void InOptions(Action<OptionsForm> edit)
        {
            // The click is posted with BeginInvoke and not waited for, so this thread stays free
            // to wait for the options form and edit it while the click handler is still running.
            OptionsForm options = Get<OptionsForm>("optForm");
            Form.BeginInvoke((Action)(() => Get<Button>("btnOptions").PerformClick()));
            App.WaitFor(() => options.Visible && options.IsHandleCreated);
            // The edit runs on the options form's thread. It must close the form, for example by
            // clicking Save or Cancel, or the wait below times out.
            options.Invoke((Action)(() => edit(options)));
            App.WaitFor(() => !options.Visible);
        }

        public void Login(string user = "demo", string password = "secret")
        {
            Do(() =>
            {
                Get<TextBox>("txtUsername").Text = user;
                Get<TextBox>("txtPassword").Text = password;
                // The click runs in the same Invoke as the two field edits, so the login handler
                // sees both values.
                Get<Button>("btnLogin").PerformClick();
            });
        }

        /// <summary>Waits for the status, and for the handler that set it to end.</summary>
        public void WaitForStatus(string status)
        {
            WaitFor(() => Settings.getCurrentStatus() == status);
            Do(() => { });
        }

        /// <summary>Starts afresh and logs in; the answer to "status=?" has been applied.</summary>
        public static App LoggedIn(params string[] args)
        {
            Reset();
            App app = new App(args);
            app.Login();
            // Waits until the server has logged at least two lines from demo that begin with OK.
            // Splitting on that text gives more than two pieces only when it occurs twice or more.
            WaitFor(() => app.Received.Split(new[] { "<< demo: OK" }, StringSplitOptions.None).Length > 2);
            // Each App has a new Notifier. A user's first login stores online there, and the
            // server gives that status in its answer to status=?.
            app.WaitForStatus("online");
            return app;
        }

        public static void WaitFor(Func<bool> condition, [CallerLineNumber] int line = 0)
        {
            // Uses wall-clock time. The condition is polled every 50 ms, and Assert fails the test
            // once 10 seconds have passed.
            DateTime end = DateTime.Now.AddSeconds(10);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out waiting at line " + line);
                Thread.Sleep(50);
            }
        }

        /// <summary>Waits for a balloon with this text.</summary>
        public void WaitForBalloon(string text)
        {
            // The open forms are read on the UI thread through Invoke. A balloon is matched by its
            // type name and by a Text property declared on its own type, which DeclaredOnly picks
            // over the inherited Form.Text.
            WaitFor(() => (bool)Form.Invoke((Func<bool>)(() => Application.OpenForms.Cast<Form>().Any(f =>
                f.GetType().Name == "BalloonWindow" && (string)f.GetType().GetProperty("Text", Any | BindingFlags.DeclaredOnly).GetValue(f) == text))));
        }

        /// <summary>Waits for a message box, closes it, and gives its text.</summary>
        public static string CloseMessageBox()
        {
            Form box = null;
            // The message box is found by its type name. Its text is then read from a private
            // field by name.
            WaitFor(() => (box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == "MessageBoxForm")) != null && box.Visible);
            string text = Field<string>(box, "msgbox_text");
            // Close must run on the box's own thread, so it goes through Invoke. The wait after it
            // makes sure the box is gone before the text is returned.
            box.Invoke((Action)box.Close);
            WaitFor(() => !box.Visible);
            return text;
        }

        public void Dispose()
        {
            // When the program has already ended, its thread is no longer alive. Only the server
            // is stopped then.
            if (Thread.IsAlive)
            {
                Do(() =>
                {
                    // Disposing the form and ending this thread's message loop let Application.Run
                    // return, so Main and the thread finish. Join waits at most 5 seconds for
                    // that.
                    Form.Dispose();
                    Application.ExitThread();
                });
                Thread.Join(5000);
            }
            // The server is stopped even when the join timed out.
            Server.Stop();
        }
    }
}
