/*
 * Checks the serial link of the main form: choosing the port and baud from the menus, and parity
 * and device number reaching the port. It also covers finding the port on start, reading device
 * info and measured values, and filling every parameter control. Further tests cover status
 * messages for bad answers, nominal scaling, the Modbus CRC and the input filters.
 */
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace E8conf101.Tests
{
    /// <summary>The serial link and reading the device.</summary>
    public class LinkTests
    {
        [Fact]
        public void ComAndBaudMenusParityAndNumberReachThePort()
        {
            using (Rig rig = new Rig(null))
            {
                // No settings file exists, so the form starts with no port chosen.
                File.Delete(Rig.Settings);
                rig.Form = new BasicFormE8conf101(new string[0]);
                // The COM menu is filled from the ports present, which include Rig's pty link.
                // Choosing that item connects.
                Rig.Call(rig.Form, "ShowExComPorts");
                ToolStripItem item = rig.F<ToolStripMenuItem>("ComToolStripMenuItem").DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == rig.Port);
                Rig.Call(rig.Form, "ComPortToolStripMenuItem_Click", item, EventArgs.Empty);
                Assert.Equal(rig.Port + ": Connected", rig.F<Label>("ComLabel").Text);
                ToolStripMenuItem baud = rig.F<ToolStripMenuItem>("BaudToolStripMenuItem").DropDownItems.Cast<ToolStripMenuItem>().Single(i => i.Text == "19200");
                baud.Checked = true;
                Assert.Equal(19200, rig.F<int>("BaudRate"));
                Assert.Equal("Скорость: 19200", rig.F<Label>("BaudLabel").Text);
                // The send timer interval is 100 plus 1200000 divided by the baud. At 19200 that
                // is 100 + 62 = 162 ms, using integer division.
                Assert.Equal(100 + (1200000 / 19200), rig.F<Timer>("SendTimer").Interval);
                rig.F<ComboBox>("ParityComboBox").SelectedIndex = 1;
                // The private SerialPort inside ClassModBusRTU is read to check that parity index
                // 1 became Odd and the baud 19200.
                SerialPort port = (SerialPort) Rig.Get(rig.F<ClassModBusRTU>("ModBus"), "port");
                Assert.Equal(Parity.Odd, port.Parity);
                Assert.Equal(19200, port.BaudRate);
                rig.F<ComboBox>("NumDev1ComboBox").Text = "42";
                Assert.Equal(42, rig.F<byte>("NumDev"));
            }
        }

        [Fact]
        public void StartFindsThePortAndReadsDeviceInfo()
        {
            // Without args or settings, the load must find Rig's port by itself and read device
            // info. The request reads 9 registers from 0x64, and the answer's byte count is 0x12,
            // 18, two per register.
            using (Rig rig = new Rig("--serial 4242 --name METER-7"))
            {
                File.Delete(Rig.Settings);
                rig.Form = new BasicFormE8conf101(new string[0]);
                rig.Click("BasicForm_Load");
                Assert.Equal(rig.Port, rig.F<string>("NameComPort"));
                ConfFormE8conf101 conf = rig.F<ConfFormE8conf101>("confForm");
                rig.Tick(() => ((Label) Rig.Get(conf, "SerialLabel")).Text == "4242");
                Assert.Equal("METER-7", ((TextBox) Rig.Get(conf, "NameTextBox")).Text);
                string log = rig.F<DebugE8conf101>("Debug_Window").richTextBox1.Text;
                Assert.Contains("Запрос : 01 03 00 64 00 09", log);
                Assert.Contains("Ответ : 01 03 12 4D 45", log);
            }
        }

        [Fact]
        public void TicksReadTheMeasuredValues()
        {
            using (Rig rig = new Rig("--values 230.5;1;2;3;4;5;6;7;8;9;10;0.25"))
            {
                rig.Open();
                TextBox[] u = rig.F<TextBox[]>("UtextBoxArr");
                rig.Tick(() => u[11].Text == "0,25");
                Assert.Equal("230,5", u[0].Text);
                Assert.Equal(230.5f, rig.F<float[]>("UdevMgArr")[0]);
            }
        }

        [Fact]
        public void ReadButtonFillsEveryParameterControl()
        {
            using (Rig rig = new Rig("--address 3"))
            {
                rig.Open("9600", "3");
                rig.Click("ReadButton_Click");
                rig.Tick(() => rig.F<TextBox>("Ch3NomTextBox").Text != "");
                Assert.Equal("10000", rig.F<TextBox>("Ch1NomTextBox").Text);
                Assert.Equal("100", rig.F<TextBox>("Ch2DenomTextBox").Text);
                Assert.Equal(0, rig.F<ComboBox>("Ch1MultComboBox").SelectedIndex);
                Assert.Equal("    -", rig.F<ComboBox>("ShemeComboBox").Text);
                Assert.Equal("3", rig.F<ComboBox>("RS1NumComboBox").Text);
                Assert.Equal("9600", rig.F<ComboBox>("RS2BaudComboBox").Text);
                Assert.Equal("MODBUS RTU", rig.F<ComboBox>("RS3ProtComboBox").Text);
                Assert.Equal("Без", rig.F<ComboBox>("RS1ConfComboBox").Text);
                Assert.Equal("I2", rig.F<ComboBox>("Pu25ParRs2comboBox").Text);
                Assert.Equal("0,1", rig.F<TextBox>("Pu25TimeRs3TextBox").Text);
                Assert.Equal("выкл.", rig.F<ComboBox>("An1ParComboBox").Text);
                Assert.Equal("0", rig.F<TextBox>("An3EndTextBox").Text);
                Assert.Equal("31", rig.F<TextBox>("BrightTextBox").Text);
                Assert.Equal("выкл.", rig.F<ComboBox>("PasswEnComboBox").Text);
                Assert.Equal(System.Drawing.Color.White, rig.F<TextBox>("BrightTextBox").BackColor);
            }
        }

        [Fact]
        public void NoAnswerBadCrcOtherAddressAndErrorShowInStatus()
        {
            using (Rig rig = new Rig(null))
            {
                // With null args the test plays the device itself through Raw. The first tick gets
                // no answer at all.
                rig.Open();
                rig.Tick();
                Assert.Equal("нет ответа", rig.Status);
                ClassModBusRTU crc = new ClassModBusRTU();
                string[] expected = { "ошибка CRC", "ответ другого устройства: 9", "ошибка прибора, код 2" };
                // The first answer keeps its zero CRC, because the loop skips crc16 when i is 0,
                // which gives a CRC error. The second has a valid CRC but address 9. The third
                // sets 0x80 on function 3, an error reply carrying code 2.
                byte[][] answers = { new byte[] { 1, 3, 2, 0, 5, 0, 0 }, new byte[] { 9, 3, 2, 0, 5, 0, 0 }, new byte[] { 1, 0x83, 2, 0, 0 } };
                for (int i = 0; i < 3; i++)
                {
                    if (i > 0)
                    {
                        crc.crc16(ref answers[i], 0, answers[i].Length, true);
                    }
                    rig.Raw.Write(answers[i], 0, answers[i].Length);
                    // The pause lets the bytes reach the form's end of the pty before the tick
                    // reads them.
                    System.Threading.Thread.Sleep(100);
                    rig.Tick();
                    Assert.Equal(expected[i], rig.Status);
                }
            }
        }

        [Fact]
        public void NominalIsDividedBySqrt3OnlyWhenTheFlagIsSet()
        {
            using (BasicFormE8conf101 form = new BasicFormE8conf101(new[] { "-", "/dev/none", "9600", "n", "1" }))
            {
                // A 103-byte config with 17320.5 at offset 3 comes back as a whole number, 17320.
                // Setting byte 30 divides by √3 first: 17320.5 / 1.732 is about 10000.3, which
                // gives 10000.
                byte[] rc = new byte[103];
                BitConverter.GetBytes(17320.5f).CopyTo(rc, 3);
                Assert.Equal(17320f, Rig.Call(form, "getFloatFromRxConfig", rc, 3));
                rc[30] = 1;
                Assert.Equal(10000f, Rig.Call(form, "getFloatFromRxConfig", rc, 3));
            }
        }

        [Fact]
        public void Crc16AddsChecksAndRefusesAFramePastTheBuffer()
        {
            ClassModBusRTU modBus = new ClassModBusRTU();
            // crc16 with true writes the CRC into the last two bytes, and with false checks them.
            // For 01 03 00 00 00 0A the CRC bytes are C5 CD.
            byte[] frame = { 1, 3, 0, 0, 0, 10, 0, 0 };
            Assert.True(modBus.crc16(ref frame, 0, 8, true));
            Assert.Equal(new byte[] { 0xC5, 0xCD }, frame.Skip(6).ToArray());
            Assert.True(modBus.crc16(ref frame, 0, 8, false));
            frame[3] = 1;
            Assert.False(modBus.crc16(ref frame, 0, 8, false));
            // From offset 2, a length of 8 runs past the 8-byte array, so the check must return
            // false instead of throwing.
            Assert.False(modBus.crc16(ref frame, 2, 8, false));
        }

        [Fact]
        public void InputFiltersKeepDigitsAndOneComma()
        {
            MyWorkVsElements work = new MyWorkVsElements();
            // With a limit of 6, the dot becomes a comma, only the first separator is kept, the
            // letter is dropped and the text is cut to 6 characters, giving 12,345. The box turns
            // yellow.
            TextBox tb = new TextBox { Text = "12.3.4a5678" };
            work.OnlyFloatLength(tb, 6);
            Assert.Equal("12,345", tb.Text);
            Assert.Equal(System.Drawing.Color.Yellow, tb.BackColor);
            // OnlyDigitsLength returns the first 5 digits and drops the letters.
            Assert.Equal("12345", work.OnlyDigitsLength("a1b2345678", 5));
        }
    }
}
