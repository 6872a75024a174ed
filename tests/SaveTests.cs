/*
 * Drives the main configurator form through the Rig harness, which is started with device
 * arguments, and checks two things. First, edited parameters are highlighted until saved, written
 * to the device, and read back. Second, a password setting controls whether saving is allowed.
 * Each test opens the rig, uses Tick to wait for asynchronous reads, calls private event handlers
 * by name, and asserts on the outcome text, field colors and the traffic log.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace E8conf101.Tests
{
    /// <summary>Saving the configuration, and the password.</summary>
    public class SaveTests
    {
        [Theory]
        [InlineData("", "10000")]
        [InlineData("--sqrt3", "5774")]
        public void SaveWritesChangedParametersAndReadsThemBack(string deviceArgs, string nominal)
        {
            using (Rig rig = new Rig(deviceArgs))
            {
                rig.Open();
                rig.Click("ReadButton_Click");
                TextBox nom = rig.F<TextBox>("Ch1NomTextBox");
                TextBox end = rig.F<TextBox>("An1EndTextBox");
                TextBox denom = rig.F<TextBox>("Ch1DenomTextBox");
                // The read completes asynchronously, so Tick waits until the expected nominal
                // value appears before any field is edited.
                rig.Tick(() => nom.Text == nominal);
                nom.Text = "12345.0";
                // Setting Text does not raise Leave unless focus changes, so each Leave handler is
                // invoked directly to commit the edit.
                Rig.Call(rig.Form, "Ch1NomTextBox_Leave", nom, EventArgs.Empty);
                denom.Text = "250";
                Rig.Call(rig.Form, "Ch1DenomTextBox_Leave", denom, EventArgs.Empty);
                end.Text = "20";
                Rig.Call(rig.Form, "An1EndTextBox_Leave", end, EventArgs.Empty);
                rig.F<ComboBox>("An1TypeComboBox").SelectedIndex = 2;
                // A field that has been edited but not saved is painted yellow, and a successful
                // save turns it white again.
                Assert.Equal(Color.Yellow, nom.BackColor);
                Assert.Equal("выполнено", rig.Outcome(() => rig.Click("SaveButton_Click_1")));
                Assert.Equal(Color.White, nom.BackColor);
                // Saving must have sent both outgoing frames, which are identified in the log by
                // these byte prefixes.
                Assert.Contains("-> 01-06-00-00-", rig.Log);
                Assert.Contains("-> 01-06-00-01-", rig.Log);
                rig.Tick();
                // The boxes are emptied so the second read can be seen: once the nominal box is
                // non-empty again, fresh values have arrived.
                nom.Text = denom.Text = end.Text = "";
                rig.Click("ReadButton_Click");
                rig.Tick(() => nom.Text != "");
                // The entered 12345.0 comes back as 12345.
                Assert.Equal("12345", nom.Text);
                Assert.Equal("250", denom.Text);
                Assert.Equal("20", end.Text);
                // Index 2 of the type box is read back as the 4-20мА entry.
                Assert.Equal("4-20мА", rig.F<ComboBox>("An1TypeComboBox").Text);
            }
        }

        [Fact]
        public void PasswordLocksSavingUntilEnteredAndCanBeChangedAndReset()
        {
            using (Rig rig = new Rig(""))
            {
                rig.Open();
                // Types a password into the entry box, clicks the enter button and returns the
                // resulting outcome text.
                Func<string, string> enter = pass =>
                {
                    rig.F<TextBox>("PassEnterTextBox").Text = pass;
                    return rig.Outcome(() => rig.Click("PassEnterButton_Click"));
                };
                // Choosing index 1 and saving turns password protection on, so later saves are
                // refused until a password is entered.
                rig.F<ComboBox>("PasswEnComboBox").SelectedIndex = 1;
                Assert.Equal("выполнено", rig.Outcome(() => rig.Click("SaveButton_Click_1")));
                rig.Tick();
                TextBox bright = rig.F<TextBox>("BrightTextBox");
                bright.Text = "20";
                // With no password entered, the device rejects the save with code 4 and the field
                // stays yellow because it is still unsaved.
                Assert.Equal("ошибка прибора, код 4", rig.Outcome(() => rig.Click("SaveButton_Click_1")));
                Assert.Equal(Color.Yellow, bright.BackColor);
                // A wrong password gives code 3, while 12345 is accepted.
                Assert.Equal("ошибка прибора, код 3", enter("1111"));
                Assert.Equal("выполнено", enter("12345"));
                Assert.Equal("выполнено", rig.Outcome(() => rig.Click("SaveButton_Click_1")));
                // The save is confirmed once the field turns white, and its value is kept.
                rig.Tick(() => bright.BackColor == Color.White);
                Assert.Equal("20", bright.Text);
                rig.F<TextBox>("PassNewTextBox").Text = "777";
                Assert.Equal("выполнено", rig.Outcome(() => rig.Click("PassNewButton_Click")));
                // After the password is changed to 777, the old one is refused; resetting makes
                // 12345 valid again.
                Assert.Equal("ошибка прибора, код 3", enter("12345"));
                Assert.Equal("выполнено", enter("777"));
                Assert.Equal("выполнено", rig.Outcome(() => rig.Click("PassResetButton_Click")));
                Assert.Equal("выполнено", enter("12345"));
            }
        }
    }
}
