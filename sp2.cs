using System; using System.IO.Ports;
class P { static void Main(string[] a) { var p = new SerialPort(a[0]); p.Open(); Console.WriteLine("open " + a[0]); } }
