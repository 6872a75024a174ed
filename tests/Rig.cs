using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace E8conf101.Tests
{
    /// <summary>
    /// One test's device: a socat pair, the device stand-in (or, with deviceArgs null, the test
    /// itself through Raw) on one end and the main form, built with the pair's program end in its
    /// args, on the other. The form is driven as its timer would: SendTimer_Tick, then a pause.
    /// </summary>
    internal sealed class Rig : IDisposable
    {
        private const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        /// <summary>
        /// Each rig gets its own number, so its pty link names differ from those of earlier rigs in
        /// the same run.
        /// </summary>
        private static int counter;
        private readonly Process socat;
        private readonly Process device;
        private readonly StringBuilder log = new StringBuilder();
        internal readonly string Port;
        internal readonly string DevEnd;
        internal BasicFormE8conf101 Form;
        internal SerialPort Raw;

        internal Rig(string deviceArgs = "")
        {
            int n = Interlocked.Increment(ref counter);
            this.Port = "/dev/ttyUSB-t" + n;
            this.DevEnd = Path.Combine(Path.GetTempPath(), "e8-device-" + n);
            // Stale links are removed first, so the wait below can only succeed once socat has
            // made new ones.
            File.Delete(this.Port);
            File.Delete(this.DevEnd);
            this.socat = Start("socat", "pty,raw,echo=0,link=" + this.Port + " pty,raw,echo=0,link=" + this.DevEnd);
            // socat creates the links after it starts, so the constructor waits for both links to
            // exist.
            Until(() => File.Exists(this.Port) && File.Exists(this.DevEnd));
            if (deviceArgs == null)
            {
                this.Raw = new SerialPort(this.DevEnd);
                this.Raw.Open();
                return;
            }
            this.device = Start("mono", Path.Combine(Path.GetDirectoryName(typeof(Rig).Assembly.Location), "DeviceStandIn.exe") + " " + this.DevEnd + " " + deviceArgs);
            this.device.OutputDataReceived += (s, e) => { lock (this.log) { this.log.AppendLine(e.Data); } };
            this.device.BeginOutputReadLine();
            Until(() => this.Log.Contains("device at"));
        }

        /// <summary>The settings file that the form reads and writes, named after the running program.</summary>
        internal static string Settings
        {
            // GetUninitializedObject skips the form constructor, which reads settings and builds
            // controls, just to ask for the file name.
            get { return Call(FormatterServices.GetUninitializedObject(typeof(BasicFormE8conf101)), "GetNameParamXml") + ".xml"; }
        }

        internal string Log
        {
            get { lock (this.log) { return this.log.ToString(); } }
        }

        internal static Process Start(string file, string args)
        {
            return Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true });
        }

        internal static void Until(Func<bool> done, int seconds = 10)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!done())
            {
                // Past the deadline the assertion fails the test instead of looping forever.
                Assert.True(DateTime.Now < end, "timed out");
                Thread.Sleep(20);
            }
        }

        internal static object Get(object obj, string name)
        {
            // Base types are walked because GetField does not return private fields declared in a
            // base class.
            for (Type t = obj.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, All);
                if (f != null)
                {
                    return f.GetValue(obj);
                }
            }
            throw new MissingFieldException(name);
        }

        internal static object Call(object obj, string name, params object[] args)
        {
            // The overload is chosen by the runtime types of the args, so every arg must be
            // non-null.
            return obj.GetType().GetMethod(name, All, null, Array.ConvertAll(args, a => a.GetType()), null).Invoke(obj, args);
        }

        internal static void Click(object obj, string name)
        {
            Call(obj, name, obj, EventArgs.Empty);
        }

        internal BasicFormE8conf101 Open(string baud = "9600", string number = "1")
        {
            // The args follow the form's layout: "-", port, baud, parity letter, device number.
            this.Form = new BasicFormE8conf101(new[] { "-", this.Port, baud, "n", number });
            this.Click("BasicForm_Load");
            return this.Form;
        }

        internal T F<T>(string name)
        {
            return (T) Get(this.Form, name);
        }

        internal void Set(string name, object value)
        {
            // Unlike Get, this only looks at fields declared on BasicFormE8conf101 itself.
            typeof(BasicFormE8conf101).GetField(name, All).SetValue(this.Form, value);
        }

        internal void Click(string handler)
        {
            Call(this.Form, handler, this.Form, EventArgs.Empty);
        }

        internal void Tick(Func<bool> done = null)
        {
            DateTime end = DateTime.Now.AddSeconds(15);
            // The loop always ticks at least once. The 60 ms pause gives the answer time to arrive
            // before the condition is checked, and after 15 seconds the test fails.
            do
            {
                Assert.True(DateTime.Now < end, "timed out");
                this.Click("SendTimer_Tick");
                Thread.Sleep(60);
            }
            while ((done != null) && !done());
        }

        internal string Status
        {
            get { return this.F<ToolStripStatusLabel>("SostToolStripStatusLabel").Text; }
        }

        /// <summary>Runs a user's action and ticks until the status label tells its outcome.</summary>
        internal string Outcome(Action action)
        {
            // The label is cleared so an earlier message cannot end the wait. "нет ответа" is also
            // skipped, since it can show while the action is still being answered.
            this.F<ToolStripStatusLabel>("SostToolStripStatusLabel").Text = "";
            action();
            this.Tick(() => (this.Status != "") && (this.Status != "нет ответа"));
            return this.Status;
        }

        public void Dispose()
        {
            if (this.Form != null)
            {
                this.F<ClassModBusRTU>("ModBus").CloseComPort();
                this.Form.Dispose();
            }
            if (this.Raw != null)
            {
                this.Raw.Close();
            }
            if (this.device != null)
            {
                this.device.Kill();
            }
            Start("kill", this.socat.Id.ToString()).WaitForExit();
            this.socat.WaitForExit();
        }
    }
}
