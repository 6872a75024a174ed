namespace E8conf101
{
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>The debug window: the log of requests and answers in hex.</summary>
    public class DebugE8conf101 : Form
    {
        public RichTextBox richTextBox1;

        public DebugE8conf101()
        {
            this.richTextBox1 = new RichTextBox();
            this.richTextBox1.Dock = DockStyle.Fill;
            this.ClientSize = new Size(600, 300);
            this.StartPosition = FormStartPosition.Manual;
            this.Controls.Add(this.richTextBox1);
            this.Text = "Отладка";
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            e.Cancel = e.CloseReason == CloseReason.UserClosing;
            this.Hide();
        }
    }
}
