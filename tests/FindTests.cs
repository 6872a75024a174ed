using System.Windows.Forms;
using E8ConfBluetooth;
using Xunit;

namespace E8conf101.Tests
{
    /// <summary>Search for a device by its serial number.</summary>
    public class FindTests
    {
        /// <summary>
        /// Types the serial and presses Find. The result label is returned rather than read here,
        /// because its text only changes once ticks carry the search.
        /// </summary>
        private static Label Find(Rig rig, string serial)
        {
            FindDev find = rig.F<FindDev>("findDev");
            ((TextBox) Rig.Get(find, "SerialTextBox")).Text = serial;
            Rig.Click(find, "FindButton_Click");
            return (Label) Rig.Get(find, "ResultLabel");
        }

        [Fact]
        public void SearchFindsTheAddressOfTheSerialNumber()
        {
            using (Rig rig = new Rig("--address 9 --serial 4321"))
            {
                rig.Open();
                Label result = Find(rig, "4321");
                rig.Tick(() => result.Text.StartsWith("Найден"));
                Assert.Equal(9, rig.F<byte>("NumDev"));
                Assert.Equal("9", rig.F<ComboBox>("NumDev1ComboBox").Text);
                rig.Click("ReadButton_Click");
                rig.Tick(() => rig.F<ComboBox>("RS1NumComboBox").Text == "9");
            }
        }

        [Fact]
        public void SearchForAnotherSerialRestoresTheBaudAndAnEmptyOneStartsNothing()
        {
            using (Rig rig = new Rig("--serial 4321"))
            {
                rig.Open("19200");
                // An empty serial is answered at once with a prompt instead of starting a search.
                Assert.Equal("Введите зав. номер", Find(rig, "").Text);
                Assert.NotEqual(17, rig.F<int>("next_cntr_send"));
                Label result = Find(rig, "1111");
                rig.Tick(() => result.Text == "не найден");
                // An unsuccessful search must leave the baud the form was opened with, 19200, in
                // both the field and the label, and the port must still be open.
                Assert.Equal(19200, rig.F<int>("BaudRate"));
                Assert.Equal("Скорость: 19200", rig.F<Label>("BaudLabel").Text);
                Assert.True(rig.F<ClassModBusRTU>("ModBus").isOpenPort());
            }
        }
    }
}
