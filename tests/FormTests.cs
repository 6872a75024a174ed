/*
 * Checks how the main form keeps state between runs. Its closing handler writes a settings file
 * that a later argument-less form reads back. Command-line args are used only when there are more
 * than four of them. On close, the form may start the program named in the first arg, passing the
 * current port, baud, parity and device number.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace E8conf101.Tests
{
    /// <summary>The settings file and the command-line rules of the main form.</summary>
    public class FormTests
    {
        [Fact]
        public void SettingsWrittenOnCloseAreReadBack()
        {
            // The file is deleted first, so every value asserted below must come from this test's
            // close.
            File.Delete(Rig.Settings);
            using (Rig rig = new Rig(null))
            {
                rig.Open("19200");
                rig.Form.Location = new Point(120, 80);
                rig.F<DebugE8conf101>("Debug_Window").Size = new Size(400, 250);
                // Calling the closing handler directly writes the settings file. There is no
                // device on the pty because the rig was built with null args.
                Rig.Call(rig.Form, "BasicForm_FormClosing", rig.Form, new FormClosingEventArgs(CloseReason.UserClosing, false));
            }
            // A form given no args takes its settings from the file. The port name starts with
            // Rig's pty prefix because the first form was opened on Rig's pty.
            using (BasicFormE8conf101 form = new BasicFormE8conf101(new string[0]))
            {
                Assert.StartsWith("/dev/ttyUSB-t", (string) Rig.Get(form, "NameComPort"));
                Assert.Equal(19200, Rig.Get(form, "BaudRate"));
                Assert.Equal(new Point(120, 80), form.Location);
                Assert.Equal(new Size(400, 250), ((Form) Rig.Get(form, "Debug_Window")).Size);
            }
            // This hand-written file has a port and window position but no baud attribute, so the
            // form must fall back to 9600. The root element name is Parameters followed by the
            // settings file's base name.
            File.WriteAllText(Rig.Settings, "<Parameters" + Path.GetFileNameWithoutExtension(Rig.Settings) + " COMport=\"/dev/none\" BaseWindowX=\"5\" BaseWindowY=\"5\" />");
            using (BasicFormE8conf101 form = new BasicFormE8conf101(new string[0]))
            {
                Assert.Equal(9600, Rig.Get(form, "BaudRate"));
            }
            File.Delete(Rig.Settings);
        }

        [Fact]
        public void ArgsAreKeptOnlyWhenMoreThanFour()
        {
            File.Delete(Rig.Settings);
            // Four args are too few, so inArgs stays null.
            using (BasicFormE8conf101 form = new BasicFormE8conf101(new[] { "-", "/dev/none", "19200", "e" }))
            {
                Assert.Null(Rig.Get(form, "inArgs"));
                Rig.Call(form, "BasicForm_FormClosing", form, new FormClosingEventArgs(CloseReason.UserClosing, false));
            }
            File.Delete(Rig.Settings);
            using (Rig rig = new Rig(null))
            {
                // With five args, the parity letter e must map to parity combo index 2, and 4800
                // and 7 must become the baud and the device number.
                rig.Form = new BasicFormE8conf101(new[] { "-", rig.Port, "4800", "e", "7" });
                rig.Click("BasicForm_Load");
                Assert.Equal(rig.Port, rig.F<string>("NameComPort"));
                Assert.Equal(4800, rig.F<int>("BaudRate"));
                Assert.Equal(2, rig.F<ComboBox>("ParityComboBox").SelectedIndex);
                Assert.Equal(7, rig.F<byte>("NumDev"));
                Assert.Equal(rig.Port + ": Connected", rig.F<Label>("ComLabel").Text);
            }
        }

        [Fact]
        public void ClosingStartsTheCallerWithTheCurrentDeviceNumber()
        {
            // caller.exe is a shell script that writes the arguments it is started with to
            // caller.out.
            string dir = Path.Combine(Path.GetTempPath(), "e8-caller");
            Directory.CreateDirectory(dir);
            string caller = Path.Combine(dir, "caller");
            File.WriteAllText(caller + ".exe", "#!/bin/sh\necho \"$@\" > " + caller + ".out\n");
            Rig.Start("chmod", "+x " + caller + ".exe").WaitForExit();
            File.Delete(caller + ".out");
            // With "-" as the first arg, the close must start nothing. With the script's path, the
            // close must start the script. Parity is changed to index 1 and the number from 3 to
            // 12 after load, so the recorded args must carry o and 12.
            foreach (string first in new[] { "-", caller })
            {
                using (BasicFormE8conf101 form = new BasicFormE8conf101(new[] { first, "/dev/none", "9600", "n", "3" }))
                {
                    Rig.Click(form, "BasicForm_Load");
                    ((ComboBox) Rig.Get(form, "ParityComboBox")).SelectedIndex = 1;
                    ((ComboBox) Rig.Get(form, "NumDev1ComboBox")).Text = "12";
                    Rig.Call(form, "BasicForm_FormClosing", form, new FormClosingEventArgs(CloseReason.UserClosing, false));
                }
                // The script runs as a separate process, so its output may appear only after the
                // close returns.
                System.Threading.Thread.Sleep(500);
                Assert.Equal(first != "-", File.Exists(caller + ".out"));
            }
            Assert.Equal(caller + " /dev/none 9600 o 12", File.ReadAllText(caller + ".out").Trim());
            File.Delete(Rig.Settings);
        }
    }
}
