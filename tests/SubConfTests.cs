/*
 * Tests the RTC sub-configurator and the BLE link of the main form. Opening the RTC window hides
 * the main form and stops its polling timer. The RTC form then queries the device through the same
 * port, and reactivating the main form restores polling. The BLE test starts from a nonexistent
 * port, runs a scan that finds nothing, and then fails to connect to a device entry it injects.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace E8conf101.Tests
{
    /// <summary>Sub-configurators and the BLE link.</summary>
    public class SubConfTests
    {
        [Fact]
        public void RtcFormAsksThroughTheMainPortAndClosingBringsTheMainFormBack()
        {
            using (Rig rig = new Rig(""))
            {
                rig.Open();
                rig.Form.Show();
                rig.Click("RtcButton_Click");
                // While the RTC form is open, the main form is hidden and SendTimer is stopped.
                Assert.False(rig.Form.Visible);
                Timer timer = rig.F<Timer>("SendTimer");
                Assert.False(timer.Enabled);
                // Single asserts that exactly one RTC form is open, and its parameter label must
                // show the main form's port settings.
                TrimmRTC.FormRTC1 rtc = Application.OpenForms.OfType<TrimmRTC.FormRTC1>().Single();
                Assert.Equal("Порт " + rig.Port + ", 9600, n, устройство 1", ((Label) Rig.Get(rtc, "ParamLabel")).Text);
                Label answer = (Label) Rig.Get(rtc, "AnswerLabel");
                Rig.Click(rtc, "RequestButton_Click");
                // Waits until ShowAnswer reports a reply and the label holds at least 21
                // characters, enough for the checked prefix plus the bytes after it.
                Rig.Until(() => (bool) Rig.Call(rtc, "ShowAnswer") && (answer.Text.Length >= 21));
                Assert.StartsWith("01 03 02 03 E9 ", answer.Text);
                rtc.Close();
                Assert.True(rig.Form.Visible);
                // Xvfb has no window manager to activate the form again, so the test does.
                rig.Click("BasicForm_Activated");
                // Activating the form restarts polling, with the send counter back at 0.
                Assert.True(timer.Enabled);
                Assert.Equal(0, rig.F<int>("next_cntr_send"));
            }
        }

        [Fact]
        public void BleScanFindsNothingAndAConnectionFails()
        {
            // The serial path does not exist, so the form has no device to talk to; the timer is
            // then disabled so polling does not run during the test.
            using (BasicFormE8conf101 form = new BasicFormE8conf101(new[] { "-", "/dev/none", "9600", "n", "1" }))
            {
                form.Show();
                ((Timer) Rig.Get(form, "SendTimer")).Enabled = false;
                BleForm ble = (BleForm) Rig.Get(form, "bleForm");
                Label com = (Label) Rig.Get(form, "ComLabel");
                ble.Show();
                // Starting the bar at 50 means its return to 0 marks the end of the scan, and
                // DoEvents pumps messages while the test waits.
                ble.ScanProgressBar.Value = 50;
                Rig.Click(ble, "SearchButton_Click");
                Assert.Equal("Bluetooth wait", com.Text);
                Rig.Until(() => { Application.DoEvents(); return ble.ScanProgressBar.Value == 0; });
                Assert.Empty(ble.BleListBox.Items);
                ((System.Collections.Generic.List<DevBle_Name_Id>) Rig.Get(form, "devBleNameIdList")).Add(new DevBle_Name_Id { Name = "C9254T", Id = "1" });
                Rig.Call(form, "BleForm_Event_SelectBleDev", "C9254T", true);
                Rig.Until(() => { Application.DoEvents(); return com.Text == "No connection."; });
                Rig.Call(form, "BleForm_Event_BleStopScaning");
                ble.Close();
            }
        }
    }
}
