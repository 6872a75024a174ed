namespace E8conf101
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>The device form: its name and serial number, read and saved through the owner.</summary>
    public class ConfFormE8conf101 : Form
    {
        internal TextBox NameTextBox;
        internal Label SerialLabel;
        internal Button ReadButton;
        internal Button SaveButton;

        public ConfFormE8conf101()
        {
            this.NameTextBox = new TextBox();
            this.SerialLabel = new Label();
            this.ReadButton = new Button();
            this.SaveButton = new Button();
            this.Controls.Add(new Label { Text = "Имя:", Bounds = new Rectangle(10, 13, 70, 20) });
            this.NameTextBox.SetBounds(80, 10, 160, 20);
            this.NameTextBox.MaxLength = 16;
            this.Controls.Add(new Label { Text = "Зав. №:", Bounds = new Rectangle(10, 43, 70, 20) });
            this.SerialLabel.SetBounds(80, 43, 160, 20);
            this.ReadButton.SetBounds(10, 75, 110, 25);
            this.ReadButton.Text = "Прочитать";
            this.ReadButton.Click += new EventHandler(this.ReadButton_Click);
            this.SaveButton.SetBounds(130, 75, 110, 25);
            this.SaveButton.Text = "Сохранить";
            this.SaveButton.Click += new EventHandler(this.SaveButton_Click);
            this.Controls.AddRange(new Control[] { this.NameTextBox, this.SerialLabel, this.ReadButton, this.SaveButton });
            this.ClientSize = new Size(255, 110);
            this.Text = "Прибор";
        }

        private void ReadButton_Click(object sender, EventArgs e)
        {
            ((BasicFormE8conf101) this.Owner).ConfForm_ReadButtonEvent();
        }

        private void SaveButton_Click(object sender, EventArgs e)
        {
            ((BasicFormE8conf101) this.Owner).ConfForm_SaveButtonEvent();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            e.Cancel = e.CloseReason == CloseReason.UserClosing;
            this.Hide();
        }
    }
}
