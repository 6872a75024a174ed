// Stand-in for the three-channel measuring device: a Modbus RTU slave on one end of a virtual
// serial pair, with the register map and behaviour of shared/DESIGN.md. It keeps everything in
// memory and logs each frame. A pty carries no baud rate or parity, so it answers at any setting.
// Usage: mono DeviceStandIn.exe DEVICE_END [--address N] [--serial N] [--name TEXT]
//        [--values v1;v2;...;v12] [--sqrt3]
namespace DeviceStandIn
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO.Ports;
    using System.Linq;
    using System.Text;
    using System.Threading;

    public class Device
    {
        private const int Universal = 254;
        private readonly Dictionary<int, ushort> regs = new Dictionary<int, ushort>();
        private ushort password = 12345;
        private bool unlocked;
        private int newAddress = -1;

        public Device(byte address, ushort serial, string name, float[] values, bool sqrt3)
        {
            this.Address = address;
            foreach (int reg in Enumerable.Range(0, 49).Concat(Enumerable.Range(100, 9)).Concat(Enumerable.Range(200, 24))
                .Concat(Enumerable.Range(300, 6)).Concat(Enumerable.Range(310, 3)).Concat(new[] { 400, 401, 402, 500 }))
            {
                this.regs[reg] = 0;
            }
            for (int ch = 0; ch < 3; ch++)
            {
                this.SetFloat(4 * ch, 10000f);
                this.SetFloat((4 * ch) + 2, 100f);
                int rs = 29 + (6 * ch);
                this.regs[rs] = (ch == 0) ? address : (ushort) 255;
                this.regs[rs + 2] = 3;
                this.regs[rs + 4] = (ushort) (ch + 1);
                this.regs[rs + 5] = 1;
            }
            this.regs[13] = (ushort) (sqrt3 ? 1 : 0);
            this.regs[47] = 31;
            byte[] text = Encoding.ASCII.GetBytes(name.PadRight(16).Substring(0, 16));
            for (int i = 0; i < 8; i++)
            {
                this.regs[100 + i] = (ushort) ((text[2 * i] << 8) | text[(2 * i) + 1]);
            }
            this.regs[108] = serial;
            for (int i = 0; i < 12; i++)
            {
                this.SetFloat(200 + (2 * i), values[i]);
            }
        }

        public byte Address { get; private set; }

        public bool IndicatorMode
        {
            get { return this.regs[30] == 5; }
        }

        /// <summary>Milliseconds between indicator frames: RS1 indicator period (×10 s) × 100, at least 100.</summary>
        public int IndicatorPeriod
        {
            get { return Math.Max(100, this.regs[34] * 100); }
        }

        public ushort this[int reg]
        {
            get { return this.regs[reg]; }
        }

        public static ushort Crc(byte[] buf, int len)
        {
            ushort crc = 0xffff;
            for (int i = 0; i < len; i++)
            {
                crc ^= buf[i];
                for (int j = 0; j < 8; j++)
                {
                    crc = ((crc & 1) != 0) ? (ushort) ((crc >> 1) ^ 0xa001) : (ushort) (crc >> 1);
                }
            }
            return crc;
        }

        /// <summary>The answer to a request frame, or null where the device stays silent.</summary>
        public byte[] Handle(byte[] frame)
        {
            int len = frame.Length;
            if ((len < 4) || (Crc(frame, len - 2) != (frame[len - 2] | (frame[len - 1] << 8))))
            {
                return null;
            }
            if ((frame[0] != this.Address) && (frame[0] != Universal))
            {
                return null;
            }
            byte func = frame[1];
            if (func == 0xe8)
            {
                // Set-Modbus: RS1 protocol and parity back to 0, no answer.
                this.regs[30] = 0;
                this.regs[32] = 0;
                return null;
            }
            if (this.IndicatorMode)
            {
                return null;
            }
            int start = (len >= 6) ? ((frame[2] << 8) | frame[3]) : -1;
            int count = (len >= 6) ? ((frame[4] << 8) | frame[5]) : 0;
            List<byte> answer = new List<byte> { frame[0], func };
            byte error = 0;
            if ((func == 3) && (len == 8))
            {
                if ((count < 1) || (count > 125) || Enumerable.Range(start, count).Any(r => !this.regs.ContainsKey(r)))
                {
                    error = 2;
                }
                else
                {
                    answer.Add((byte) (2 * count));
                    for (int r = start; r < (start + count); r++)
                    {
                        answer.Add((byte) (this.regs[r] >> 8));
                        answer.Add((byte) this.regs[r]);
                    }
                }
            }
            else if ((func == 6) && (len == 8))
            {
                if (start == 500)
                {
                    // Find by serial number: only the device with that serial answers, with its own address.
                    if (count != this.regs[108])
                    {
                        return null;
                    }
                    answer[0] = this.Address;
                }
                error = this.Check(start, 1) ?? this.Write(start, (ushort) count);
                answer.AddRange(frame.Skip(2).Take(4));
            }
            else if ((func == 0x10) && (len == 9 + frame[6]) && (frame[6] == 2 * count))
            {
                error = this.Check(start, count) ?? 0;
                for (int i = 0; (i < count) && (error == 0); i++)
                {
                    error = this.Write(start + i, (ushort) ((frame[7 + (2 * i)] << 8) | frame[8 + (2 * i)]));
                }
                answer.AddRange(frame.Skip(2).Take(4));
            }
            else
            {
                error = 1;
            }
            if (error != 0)
            {
                answer = new List<byte> { frame[0], (byte) (func | 0x80), error };
            }
            byte[] result = answer.Concat(new byte[2]).ToArray();
            ushort crc = Crc(result, result.Length - 2);
            result[result.Length - 2] = (byte) crc;
            result[result.Length - 1] = (byte) (crc >> 8);
            return result;
        }

        /// <summary>After an answer: a write of RS1's address takes effect now.</summary>
        public void AfterAnswer()
        {
            if (this.newAddress >= 0)
            {
                this.Address = (byte) this.newAddress;
                this.newAddress = -1;
            }
        }

        /// <summary>12 bytes: 0x01 0xDD, five characters (leading blanks 32), point position, parameter, 0, CRC.</summary>
        public byte[] IndicatorFrame()
        {
            int par = Math.Max(1, Math.Min(3, (int) this.regs[33]));
            double value = Math.Abs(this.GetFloat(200 + (2 * (par - 1))));
            int intDigits = (value >= 1) ? ((int) Math.Floor(Math.Log10(value)) + 1) : 1;
            int dec = Math.Max(0, Math.Min(2, 5 - intDigits));
            string digits = Math.Min(99999, Math.Round(value * Math.Pow(10, dec))).ToString(CultureInfo.InvariantCulture);
            digits = digits.PadLeft(dec + 1, '0').PadLeft(5, ' ');
            byte[] frame = new byte[12];
            frame[0] = 1;
            frame[1] = 0xdd;
            Encoding.ASCII.GetBytes(digits, 0, 5, frame, 2);
            frame[7] = (byte) ((dec > 0) ? (5 - dec) : 0);
            frame[8] = (byte) par;
            ushort crc = Crc(frame, 10);
            frame[10] = (byte) crc;
            frame[11] = (byte) (crc >> 8);
            return frame;
        }

        private byte? Check(int start, int count)
        {
            for (int reg = start; reg < (start + count); reg++)
            {
                if (!this.regs.ContainsKey(reg) || (reg == 13) || (reg == 108) || ((reg >= 200) && (reg < 224)))
                {
                    return 2;
                }
                if ((this.regs[48] == 1) && !this.unlocked && (reg != 400) && (reg != 500))
                {
                    return 4;
                }
            }
            return null;
        }

        private byte Write(int reg, ushort value)
        {
            bool address = (reg == 29) || (reg == 35) || (reg == 41);
            if ((address && ((value < 1) || (value > 247))) || ((reg == 47) && ((value < 1) || (value > 31))) || ((reg == 48) && (value > 1)))
            {
                return 3;
            }
            if (reg == 400)
            {
                if (value != this.password)
                {
                    return 3;
                }
                this.unlocked = true;
            }
            else if (reg == 401)
            {
                this.password = value;
            }
            else if (reg == 402)
            {
                this.password = 12345;
            }
            else if (reg == 29)
            {
                this.newAddress = value;
            }
            if (reg < 400)
            {
                this.regs[reg] = value;
            }
            return 0;
        }

        private void SetFloat(int reg, float value)
        {
            byte[] b = BitConverter.GetBytes(value);
            this.regs[reg] = (ushort) ((b[0] << 8) | b[1]);
            this.regs[reg + 1] = (ushort) ((b[2] << 8) | b[3]);
        }

        private float GetFloat(int reg)
        {
            byte[] b = new byte[] { (byte) (this.regs[reg] >> 8), (byte) this.regs[reg], (byte) (this.regs[reg + 1] >> 8), (byte) this.regs[reg + 1] };
            return BitConverter.ToSingle(b, 0);
        }
    }

    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: DeviceStandIn.exe DEVICE_END [--address N] [--serial N] [--name TEXT] [--values v1;...;v12] [--sqrt3]");
                return 2;
            }
            byte address = 1;
            ushort serial = 1001;
            string name = "E8-3CH";
            float[] values = new float[] { 57.7f, 57.8f, 57.9f, 100.1f, 100.2f, 100.3f, 1.01f, 1.02f, 1.03f, 50f, 0.98f, 173.4f };
            bool sqrt3 = false;
            for (int i = 1; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--address": address = byte.Parse(args[++i]); break;
                    case "--serial": serial = ushort.Parse(args[++i]); break;
                    case "--name": name = args[++i]; break;
                    case "--values": values = args[++i].Split(';').Select(v => float.Parse(v, CultureInfo.InvariantCulture)).ToArray(); break;
                    case "--sqrt3": sqrt3 = true; break;
                    default: Console.Error.WriteLine("unknown argument " + args[i]); return 2;
                }
            }
            Device device = new Device(address, serial, name, values, sqrt3);
            SerialPort port = new SerialPort(args[0], 9600, Parity.None, 8, StopBits.One);
            port.Open();
            Console.WriteLine("device at " + args[0] + ", address " + address + ", serial " + serial);
            List<byte> rx = new List<byte>();
            DateTime lastRx = DateTime.Now;
            DateTime nextInd = DateTime.Now;
            bool indicator = false;
            while (true)
            {
                int num = port.BytesToRead;
                if (num > 0)
                {
                    byte[] buf = new byte[num];
                    rx.AddRange(buf.Take(port.Read(buf, 0, num)));
                    lastRx = DateTime.Now;
                }
                else if ((rx.Count > 0) && ((DateTime.Now - lastRx).TotalMilliseconds > 8))
                {
                    byte[] frame = rx.ToArray();
                    rx.Clear();
                    byte[] answer = device.Handle(frame);
                    Console.WriteLine("<- " + BitConverter.ToString(frame) + ((answer != null) ? ("  -> " + BitConverter.ToString(answer)) : "  (no answer)"));
                    if (answer != null)
                    {
                        port.Write(answer, 0, answer.Length);
                    }
                    device.AfterAnswer();
                    if (!indicator && device.IndicatorMode)
                    {
                        // The first indicator frame follows a switch to the indicator protocol after a second.
                        nextInd = DateTime.Now.AddSeconds(1);
                    }
                }
                indicator = device.IndicatorMode;
                if (indicator && (DateTime.Now >= nextInd))
                {
                    port.Write(device.IndicatorFrame(), 0, 12);
                    nextInd = DateTime.Now.AddMilliseconds(device.IndicatorPeriod);
                }
                Thread.Sleep(2);
            }
        }
    }
}
