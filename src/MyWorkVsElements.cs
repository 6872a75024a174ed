namespace E8conf101
{
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>Input filters of the parameter controls; a control the user changed turns yellow (needs saving).</summary>
    public class MyWorkVsElements
    {
        public void ComboBoxAll_TextChanged(object sender)
        {
            ((Control) sender).BackColor = Color.Yellow;
        }

        /// <summary>Keeps digits and one ',' (a '.' becomes ','), cut to length.</summary>
        public void OnlyFloatLength(object sender, int length)
        {
            TextBox tb = (TextBox) sender;
            string str = "";
            foreach (char c in tb.Text.Replace('.', ','))
            {
                if (((c >= '0') && (c <= '9')) || ((c == ',') && !str.Contains(",")))
                {
                    str = str + c;
                }
            }
            if (str.Length > length)
            {
                str = str.Substring(0, length);
            }
            if (str != tb.Text)
            {
                tb.Text = str;
            }
            tb.BackColor = Color.Yellow;
        }

        public string OnlyDigitsLength(string text, int length)
        {
            string str = "";
            foreach (char c in text)
            {
                if ((c >= '0') && (c <= '9') && (str.Length < length))
                {
                    str = str + c;
                }
            }
            return str;
        }
    }
}
