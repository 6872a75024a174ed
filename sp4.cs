using System; using System.IO.Ports;
class P { static void Main(string[] a) { foreach (var par in new[]{Parity.None, Parity.Even, Parity.Odd}) { try { var p = new SerialPort(a[0], 19200, par, 8, StopBits.One); p.Open(); Console.WriteLine("open " + par); p.Close(); } catch (Exception e) { Console.WriteLine(par + " " + e.Message); } } } }
