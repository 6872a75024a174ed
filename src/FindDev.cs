namespace E8ConfBluetooth
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>Search for a device by its serial number: Find raises Event_StartFind, the result shows in ResultLabel.</summary>
    public class FindDev : Form
    {
        public delegate void StartFind();

        public event StartFind Event_StartFind;

        internal TextBox SerialTextBox;
        internal Button FindButton;
        internal Label ResultLabel;

        public FindDev()
        {
            this.SerialTextBox = new TextBox();
            this.FindButton = new Button();
            this.ResultLabel = new Label();
            this.Controls.Add(new Label { Text = "Зав. №:", Bounds = new Rectangle(10, 13, 60, 20) });
            this.SerialTextBox.SetBounds(70, 10, 90, 20);
            this.FindButton.SetBounds(170, 8, 80, 25);
            this.FindButton.Text = "Найти";
            this.FindButton.Click += new EventHandler(this.FindButton_Click);
            this.ResultLabel.SetBounds(10, 45, 240, 20);
            this.Controls.AddRange(new Control[] { this.SerialTextBox, this.FindButton, this.ResultLabel });
            this.ClientSize = new Size(260, 75);
            this.Text = "Поиск";
        }

        internal void FindButton_Click(object sender, EventArgs e)
        {
            ushort serial;
            if (!ushort.TryParse(this.SerialTextBox.Text, out serial))
            {
                this.ResultLabel.Text = "Введите зав. номер";
                return;
            }
            this.ResultLabel.Text = "Поиск...";
            if (this.Event_StartFind != null)
            {
                this.Event_StartFind();
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            e.Cancel = e.CloseReason == CloseReason.UserClosing;
            this.Hide();
        }
    }
}
