using System.Windows.Forms;
using Xunit;

namespace E8conf101.Tests
{
    /// <summary>The analog output calibration panel, and the device name.</summary>
    public class AnalogTests
    {
        [Fact]
        public void PanelSetsTheTestValueAndSavesAndReadsCalibration()
        {
            using (Rig rig = new Rig(""))
            {
                rig.Open();
                AnPanelE8conf101 panel = rig.F<AnPanelE8conf101>("AnPanel");
                ((ComboBox) Rig.Get(panel, "NumComboBox")).SelectedIndex = 1;
                ((TrackBar) Rig.Get(panel, "DacTrackBar")).Value = 2048;
                rig.Tick(() => rig.Log.Contains("-> 01-06-01-37-08-00"));
                TextBox beg = (TextBox) Rig.Get(panel, "BegCodeTextBox");
                TextBox end = (TextBox) Rig.Get(panel, "EndCodeTextBox");
                beg.Text = "100";
                end.Text = "3900";
                Rig.Click(panel, "SaveButton_Click");
                // Function 0x10 writes several registers: here 2 registers starting at 0x012E, one
                // for each calibration code.
                rig.Tick(() => rig.Log.Contains("-> 01-10-01-2E-00-02"));
                Assert.Contains("Запрос : 01 10 01 2E 00 02 04 00", rig.F<DebugE8conf101>("Debug_Window").richTextBox1.Text);
                // Both boxes are cleared before the read, so the waits below can only pass if the
                // values come back from the device rather than from what the test typed.
                beg.Text = end.Text = "";
                Rig.Click(panel, "ReadButton_Click");
                rig.Tick(() => end.Text == "3900");
                Assert.Equal("100", beg.Text);
            }
        }

        [Fact]
        public void ConfFormSavesANewNameThatReadShows()
        {
            using (Rig rig = new Rig(""))
            {
                rig.Open();
                rig.Click("ConfButton_Click");
                ConfFormE8conf101 conf = rig.F<ConfFormE8conf101>("confForm");
                TextBox name = (TextBox) Rig.Get(conf, "NameTextBox");
                rig.Tick(() => name.Text == "E8-3CH");
                name.Text = "NEW NAME";
                Rig.Click(conf, "SaveButton_Click");
                // The save must send a multiple-register write of 8 registers starting at 0x64.
                // Clearing the box afterwards makes the read the only way the name can return.
                rig.Tick(() => rig.Log.Contains("-> 01-10-00-64-00-08"));
                name.Text = "";
                Rig.Click(conf, "ReadButton_Click");
                rig.Tick(() => name.Text == "NEW NAME");
            }
        }
    }
}
