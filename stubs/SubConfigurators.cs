// Stand-ins for the five sub-configurators that the main form starts (relays and inputs, IEC 101
// trimming, clock, indicator, Ethernet settings). Each shows the port, baud, parity and device
// number it was given, sends one request (0x03, register 108, count 1, to the device number)
// through its write event and shows the answer that its read event brings in hex. Closing it
// shows the owner again.
namespace E8conf101
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    public abstract class SubConfiguratorStandIn : Form
    {
        internal Label ParamLabel;
        internal Button RequestButton;
        internal Label AnswerLabel;
        private Form ownerForm;
        private byte numDev;
        private Timer answerTimer = new Timer { Interval = 100 };

        protected SubConfiguratorStandIn(Form owner, string[] args, string title)
        {
            this.ownerForm = owner;
            byte.TryParse(args[5], out this.numDev);
            this.ParamLabel = new Label();
            this.RequestButton = new Button();
            this.AnswerLabel = new Label();
            this.ParamLabel.SetBounds(10, 10, 330, 20);
            this.ParamLabel.Text = "Порт " + args[2] + ", " + args[3] + ", " + args[4] + ", устройство " + args[5];
            this.RequestButton.SetBounds(10, 35, 100, 25);
            this.RequestButton.Text = "Запрос";
            this.RequestButton.Click += new EventHandler(this.RequestButton_Click);
            this.AnswerLabel.SetBounds(10, 70, 330, 20);
            this.Controls.AddRange(new Control[] { this.ParamLabel, this.RequestButton, this.AnswerLabel });
            this.answerTimer.Tick += new EventHandler(this.AnswerTimer_Tick);
            this.ClientSize = new Size(350, 100);
            this.Text = title;
        }

        public delegate void ComPortWrite(byte[] buffer, int offset, int count);

        public delegate int ComPortRead(ref byte[] buffer, int offset, int count, int lenRd);

        protected abstract void Write(byte[] buffer, int offset, int count);

        protected abstract int Read(ref byte[] buffer, int offset, int count, int lenRd);

        /// <summary>Drops what is left on the line, then sends the request.</summary>
        internal void RequestButton_Click(object sender, EventArgs e)
        {
            byte[] buffer = new byte[64];
            while (this.Read(ref buffer, 0, 64, 64) > 0)
            {
            }
            byte[] frame = new byte[] { this.numDev, 3, 0, 108, 0, 1, 0, 0 };
            new ClassModBusRTU().crc16(ref frame, 0, 8, true);
            this.AnswerLabel.Text = "";
            this.Write(frame, 0, 8);
            this.answerTimer.Start();
        }

        /// <summary>Shows what has come in hex; true when something came.</summary>
        internal bool ShowAnswer()
        {
            byte[] buffer = new byte[64];
            int num = this.Read(ref buffer, 0, 64, 7);
            for (int i = 0; i < num; i++)
            {
                this.AnswerLabel.Text = this.AnswerLabel.Text + buffer[i].ToString("X2") + " ";
            }
            return num > 0;
        }

        private void AnswerTimer_Tick(object sender, EventArgs e)
        {
            if (this.ShowAnswer())
            {
                this.answerTimer.Stop();
            }
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            this.answerTimer.Stop();
            base.OnFormClosed(e);
            this.ownerForm.Show();
            this.ownerForm.Activate();
        }
    }
}

namespace E8_SetRelay
{
    using System.Windows.Forms;

    public class Form1 : E8conf101.SubConfiguratorStandIn
    {
        public event ComPortWrite Event_ComPortWriteForm1;

        public event ComPortRead Event_ComPortReadForm1;

        public Form1(Form owner, string[] args) : base(owner, args, "Реле, входы")
        {
        }

        protected override void Write(byte[] buffer, int offset, int count)
        {
            this.Event_ComPortWriteForm1(buffer, offset, count);
        }

        protected override int Read(ref byte[] buffer, int offset, int count, int lenRd)
        {
            return this.Event_ComPortReadForm1(ref buffer, offset, count, lenRd);
        }
    }
}

namespace E8_Trimm_101
{
    using System.Windows.Forms;

    public class FormIEC101 : E8conf101.SubConfiguratorStandIn
    {
        public event ComPortWrite Event_ComPortWriteFormIEC101;

        public event ComPortRead Event_ComPortReadFormIEC101;

        public FormIEC101(Form owner, string[] args) : base(owner, args, "МЭК 60870-5-101")
        {
        }

        protected override void Write(byte[] buffer, int offset, int count)
        {
            this.Event_ComPortWriteFormIEC101(buffer, offset, count);
        }

        protected override int Read(ref byte[] buffer, int offset, int count, int lenRd)
        {
            return this.Event_ComPortReadFormIEC101(ref buffer, offset, count, lenRd);
        }
    }
}

namespace TrimmRTC
{
    using System.Windows.Forms;

    public class FormRTC1 : E8conf101.SubConfiguratorStandIn
    {
        public event ComPortWrite Event_ComPortWriteFormIEC101;

        public event ComPortRead Event_ComPortReadFormIEC101;

        public FormRTC1(Form owner, string[] args) : base(owner, args, "Часы")
        {
        }

        protected override void Write(byte[] buffer, int offset, int count)
        {
            this.Event_ComPortWriteFormIEC101(buffer, offset, count);
        }

        protected override int Read(ref byte[] buffer, int offset, int count, int lenRd)
        {
            return this.Event_ComPortReadFormIEC101(ref buffer, offset, count, lenRd);
        }
    }
}

namespace TrimmInd_3c
{
    using System.Windows.Forms;

    public class FormIND1 : E8conf101.SubConfiguratorStandIn
    {
        public event ComPortWrite Event_ComPortWriteFormIND1;

        public event ComPortRead Event_ComPortReadFormIND1;

        public FormIND1(Form owner, string[] args) : base(owner, args, "Индикация")
        {
        }

        protected override void Write(byte[] buffer, int offset, int count)
        {
            this.Event_ComPortWriteFormIND1(buffer, offset, count);
        }

        protected override int Read(ref byte[] buffer, int offset, int count, int lenRd)
        {
            return this.Event_ComPortReadFormIND1(ref buffer, offset, count, lenRd);
        }
    }
}

namespace SettingEthernet
{
    using System.Windows.Forms;

    public class SetEthernet : E8conf101.SubConfiguratorStandIn
    {
        public event ComPortWrite Event_ComPortWriteFormEthernet;

        public event ComPortRead Event_ComPortReadFormEthernet;

        public SetEthernet(Form owner, string[] args) : base(owner, args, "Ethernet")
        {
        }

        protected override void Write(byte[] buffer, int offset, int count)
        {
            this.Event_ComPortWriteFormEthernet(buffer, offset, count);
        }

        protected override int Read(ref byte[] buffer, int offset, int count, int lenRd)
        {
            return this.Event_ComPortReadFormEthernet(ref buffer, offset, count, lenRd);
        }
    }
}
