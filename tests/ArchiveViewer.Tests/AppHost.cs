/*
 * Starts the program's main form once on a background STA thread and lets the tests act on it
 * through that thread. Start waits until Main.applicationIsRun is signalled and then closes any
 * message boxes left from startup. OnUi marshals work through Form1.SelfRef.Invoke, and WaitFor,
 * TakeMessages, OpenForm and Click are built on it. Run starts a program worker thread and waits
 * for its close event and for the wait screen to close. OpenArchive and Chart use Run to reach the
 * preview and the chart as a user would. Test parallelization is off because every test shares
 * this UI thread and the program's static state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using ArchiveViewer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ArchiveViewer.Tests
{
    /// <summary>
    /// Runs the program's main window (Form1) on its own UI thread, as Program.Main does, for the tests to drive.
    /// </summary>
    public static class AppHost
    {
        /// <summary>
        /// With the lock, started makes Start run once; concurrent callers block until the first
        /// startup is done.
        /// </summary>
        private static readonly object sync = new object();
        private static bool started;

        public static readonly string SettingsPath = AppDomain.CurrentDomain.BaseDirectory + "Data\\\\settings.dat";

        public static void Start()
        {
            lock (sync)
            {
                if (started)
                {
                    return;
                }
                started = true;
                // STA is required for Windows Forms. A background thread lets the test process
                // exit with the form still open.
                Thread thread = new Thread(delegate () { Application.Run(new Form1()); });
                thread.SetApartmentState(ApartmentState.STA);
                thread.IsBackground = true;
                thread.Start();
                Assert.True(Main.applicationIsRun.WaitOne(TimeSpan.FromSeconds(30)), "the settings were not read");
                Thread.Sleep(500);
                TakeMessages();
            }
        }

        public static T OnUi<T>(Func<T> func)
        {
            // Invoke blocks until the UI thread runs func, so Start must have set up Form1.SelfRef
            // first.
            return (T)Form1.SelfRef.Invoke(func);
        }

        public static void OnUi(Action action)
        {
            Form1.SelfRef.Invoke(action);
        }

        /// <summary>
        /// Waits until the condition holds on the UI thread
        /// </summary>
        public static void WaitFor(Func<bool> condition, string what, int seconds = 30)
        {
            DateTime stop = DateTime.Now.AddSeconds(seconds);
            while (!OnUi(condition))
            {
                // The timeout message lists each open form's type, caption and visibility.
                Assert.True(DateTime.Now < stop, "timed out waiting for " + what + " " + OnUi(() => string.Join("|", Application.OpenForms.Cast<Form>().Select(f => f.GetType().Name + ":" + f.Text + ":" + f.Visible))));
                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Texts of the message boxes that are open; closes them
        /// </summary>
        public static List<string> TakeMessages()
        {
            return OnUi(delegate
            {
                List<string> texts = new List<string>();
                // ToList copies the collection because closing forms changes
                // Application.OpenForms.
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    // A form counts as a message box when its type declares a non-public instance
                    // field msgbox_text; that field holds the text.
                    FieldInfo field = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                    if (field != null)
                    {
                        texts.Add((string)field.GetValue(form));
                        form.Close();
                    }
                }
                return texts;
            });
        }

        /// <summary>
        /// Waits for the message boxes that the program shows
        /// </summary>
        public static List<string> WaitMessages(int count = 1)
        {
            List<string> texts = new List<string>();
            DateTime stop = DateTime.Now.AddSeconds(30);
            // Returns whatever was collected by 30 seconds, which may be fewer than count, or more
            // when several boxes close in one pass.
            while (texts.Count < count && DateTime.Now < stop)
            {
                texts.AddRange(TakeMessages());
                Thread.Sleep(100);
            }
            return texts;
        }

        public static T OpenForm<T>() where T : Form
        {
            // Returns null when no form of type T is open.
            return OnUi(() => Application.OpenForms.OfType<T>().FirstOrDefault());
        }

        public static void Click(Form form, string buttonText)
        {
            OnUi(delegate
            {
                // Searches the form's controls and their direct children only; First throws if no
                // button has that text.
                Control[] all = form.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(c.Controls.Cast<Control>())).ToArray();
                all.OfType<Button>().First(b => b.Text == buttonText).PerformClick();
            });
        }

        /// <summary>
        /// Runs a program thread and waits for its close event
        /// </summary>
        public static void Run(ParameterizedThreadStart start, object parameter, ManualResetEvent closeEvent)
        {
            // The event is reset before the thread starts, so an earlier signal cannot satisfy the
            // wait.
            closeEvent.Reset();
            Thread thread = new Thread(start);
            thread.IsBackground = true;
            thread.Start(parameter);
            Assert.True(closeEvent.WaitOne(TimeSpan.FromSeconds(60)), "the thread did not end");
            Assert.True(Interface.waitScreenThreadClose.WaitOne(TimeSpan.FromSeconds(10)), "the wait screen did not close");
        }

        /// <summary>
        /// Opens an archive as Form1 does and returns the preview form's error list; the preview stays open
        /// </summary>
        public static List<string> OpenArchive(string path)
        {
            Start();
            FileIO.readArchiveThreadExit.Reset();
            Run(FileIO.ReadArchiveThread, path, FileIO.readArchiveThreadClose);
            // Checking Preview.filePath ensures that the preview belongs to this archive and not a
            // previous one.
            WaitFor(() => Form2.SelfRef != null && Form2.SelfRef.Visible && Preview.filePath == path, "the preview");
            return OnUi(() => Form2.SelfRef.listBox1.Items.Cast<string>().ToList());
        }

        /// <summary>
        /// Opens an archive and charts the block chosen in the preview, as the user does
        /// </summary>
        public static void Chart(string path)
        {
            OpenArchive(path);
            Click(Form2.SelfRef, "Построить график");
            // Charting is done when the preview is hidden, the grid has rows and the toolbar
            // button is enabled.
            WaitFor(() => !Form2.SelfRef.Visible && Form1.SelfRef.dataGridView2.Rows.Count > 0 && Form1.SelfRef.toolStripButton1.Enabled, "the chart");
        }

        public static string TempFile(string name)
        {
            // A fixed folder under the temp path; files with the same name are reused across runs.
            string dir = Path.Combine(Path.GetTempPath(), "av-tests");
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, name);
        }
    }
}
