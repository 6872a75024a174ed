/*
 * Checks that indicator frames found in received bytes are shown as text with a decimal point. It
 * also checks that the Pu25 button returns a device whose RS1 protocol was switched away from
 * Modbus, both with the indicator view on and with the 101 flag set.
 */
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;

namespace E8conf101.Tests
{
    /// <summary>The indicator view and returning a port to Modbus.</summary>
    public class IndicatorTests
    {
        /// <summary>
        /// Builds a 12-byte indicator frame. Byte 0 is address 1 and byte 1 is function 0xDD. Five
        /// ASCII characters go at 2 to 6, the point position at 7 and a 1 at 8. crc16 with true
        /// fills the last two bytes, 10 and 11. For example, " 1234" with point 3 shows as 12.34.
        /// </summary>
        private static byte[] Frame(string chars, byte point)
        {
            byte[] frame = new byte[12];
            frame[0] = 1;
            frame[1] = 0xdd;
            Encoding.ASCII.GetBytes(chars).CopyTo(frame, 2);
            frame[7] = point;
            frame[8] = 1;
            new ClassModBusRTU().crc16(ref frame, 0, 12, true);
            return frame;
        }

        [Fact]
        public void IndicatorFramesShowTheirTextInARingOrALine()
        {
            using (BasicFormE8conf101 form = new BasicFormE8conf101(new[] { "-", "/dev/none", "9600", "n", "1" }))
            {
                TextBox text = (TextBox) Rig.Get(form, "Pu25textBox");
                // The frame follows two other bytes and must still be found and shown.
                Assert.True((bool) Rig.Call(form, "ProcessPu25", new byte[] { 7, 1 }.Concat(Frame(" 1234", 3)).ToArray()));
                Assert.Equal("12.34", text.Text);
                // The frame sits at bytes 2 to 13 of a 512-byte buffer, while indexRxInd is set
                // near the end, to 500, and 13 is passed. "  567" with point 4 must still come out
                // as 56.7.
                byte[] ring = new byte[512];
                Frame("  567", 4).CopyTo(ring, 2);
                typeof(BasicFormE8conf101).GetField("indexRxInd", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(form, 500);
                Assert.True((bool) Rig.Call(form, "ProcessPu25", ring, 13));
                Assert.Equal("56.7", text.Text);
                // A frame cut to 10 bytes, which loses its CRC, must be rejected.
                Assert.False((bool) Rig.Call(form, "ProcessPu25", new byte[] { 0, 0 }.Concat(Frame("98765", 0).Take(10)).ToArray()));
            }
        }

        [Fact]
        public void ModbusButtonReturnsTheDeviceFromIndicatorMode()
        {
            using (Rig rig = new Rig(""))
            {
                rig.Open();
                CheckBox indicator = rig.F<CheckBox>("Pu25checkBox");
                ComboBox protocol = rig.F<ComboBox>("RS1ProtComboBox");
                foreach (bool at101 in new[] { false, true })
                {
                    // Each pass first saves protocol index 5 for RS1. Only the first pass also
                    // turns the indicator view on and waits for its text. The second pass sets the
                    // 101 flag instead.
                    protocol.SelectedIndex = 5;
                    Assert.Equal("выполнено", rig.Outcome(() => rig.Click("SaveButton_Click_1")));
                    if (!at101)
                    {
                        indicator.Checked = true;
                        rig.Tick(() => rig.F<TextBox>("Pu25textBox").Text == "57.70");
                    }
                    rig.F<CheckBox>("Prot101CheckBox").Checked = at101;
                    rig.Click("Pu25button_Click");
                    // After the button, the form counts its steps in cntrResProtRs. At 3, the
                    // indicator must be off and the device number must be 254. A read must then
                    // show protocol index 0 again.
                    rig.Tick(() => rig.F<int>("cntrResProtRs") == 3);
                    Assert.False(indicator.Checked);
                    Assert.Equal(254, rig.F<byte>("NumDev"));
                    rig.Click("ReadButton_Click");
                    rig.Tick(() => protocol.SelectedIndex == 0);
                }
            }
        }
    }
}
