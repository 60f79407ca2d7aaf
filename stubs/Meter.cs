// Meter stand-in: not the dissolved-oxygen meter itself, a plain replacement for it. socat makes a
// pseudo-terminal pair and links the program's end at the path given; this answers the line
// protocol of the design (shared/DESIGN.md) from its own state: the records it is sent, the remote
// codes it has learned, a simulated DO reading for the calibration and a screen that shows it.
// Run: mono meter.exe /tmp/meter   (the program needs ptyserial.so preloaded to open that path)
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;

namespace MeterStandIn
{
    public class Meter : IDisposable
    {
        /// <summary>Each record by its two-character code, as the whole line the meter answers.</summary>
        public readonly Dictionary<string, string> Records = new Dictionary<string, string>();
        public readonly HashSet<string> Learned = new HashSet<string>();
        /// <summary>Whether a remote control sends while a code is learned.</summary>
        public bool RemoteInRange = true;
        /// <summary>Simulated DO reading in % saturation.</summary>
        public double Reading = 98.7;
        public string LastKey = "-";
        /// <summary>Percent of the running 100 % calibration, -1 when none runs.</summary>
        public int Progress = -1;
        readonly Process socat;
        readonly object gate = new object();
        Timer calibration;

        public Meter(string path)
        {
            foreach (string record in new[] {
                "RI\tOD\t000417\t1.05",
                "RT\t0\t0\t0",
                "AR\t1\t5000",
                "RD\t0\t0\t0\t0\t600\t7\t0\t43200\t14\t12\t26\t2\t120\t2\t50\t50",
                "RC\t0\t0",
                "RA\t1\t0\t1\t128\t5000\t0\t0\t128\t0\t0\t0\t0\t128\t0\t0\t0\t128\t0" +
                    "\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0\t0",
                "RM\t0\t0\t28800\t15\t12\t26\t61200\t15\t12\t26" })
                Records[record.Substring(0, 2)] = record;
            File.Delete(path);
            socat = Process.Start(new ProcessStartInfo("socat", "STDIO pty,raw,echo=0,link=" + path)
                { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true });
            for (int i = 0; i < 100 && !File.Exists(path); i++)
                Thread.Sleep(50);
            new Thread(Listen) { IsBackground = true }.Start();
        }

        void Listen()
        {
            StringBuilder line = new StringBuilder();
            int c;
            while ((c = socat.StandardOutput.Read()) >= 0)
            {
                // A bare X aborts at once; every other command ends with a new line.
                if (c == 'X' && line.Length == 0)
                    lock (gate) StopCalibration("X");
                else if (c == '\n')
                {
                    lock (gate) Answer(line.ToString());
                    line.Clear();
                }
                else
                    line.Append((char)c);
            }
        }

        void Answer(string line)
        {
            string[] fields = line.Split('\t');
            string code = fields[0];
            if (line.Length == 1 && (char.IsDigit(line[0]) || line == "R"))
                LastKey = line;
            else if (line == "RS")
                Send("RS\tDO " + Reading.ToString("0.0", CultureInfo.InvariantCulture) + " %\tKey " + LastKey);
            else if (code.StartsWith("URL"))
            {
                if (RemoteInRange)
                    Learned.Add(code.Substring(3));
                Send(RemoteInRange ? "UR1" : "UR0");
            }
            else if (code.StartsWith("URT"))
                Send(Learned.Contains(code.Substring(3)) ? "UR1" : "UR0");
            else if (line == "UL0")
                Send("UL" + (Reading < 90 ? 2 : Reading > 110 ? 3 : 0));
            else if (line == "UL11")
            {
                Progress = 0;
                calibration = new Timer(Calibrate, null, 300, 300);
            }
            else if (code == "AW" && fields.Length > 1)
            {
                Records["AR"] = "AR" + line.Substring(2);
                Send("AW");
            }
            else if (Records.ContainsKey(code) && fields.Length > 1)
            {
                Records[code] = line;
                Send(code);
            }
            else if (Records.ContainsKey(line))
                Send(Records[line]);
        }

        void Calibrate(object state)
        {
            lock (gate)
            {
                if (Progress < 0)
                    return;
                Progress += 10;
                Reading += (100 - Reading) / 2;
                Send("UP" + Progress);
                if (Progress >= 100)
                {
                    Reading = 100;
                    StopCalibration(null);
                }
            }
        }

        void StopCalibration(string answer)
        {
            if (calibration != null)
                calibration.Dispose();
            Progress = -1;
            if (answer != null)
                Send(answer);
        }

        void Send(string line)
        {
            socat.StandardInput.Write(line + "\n");
            socat.StandardInput.Flush();
        }

        public void Dispose()
        {
            if (!socat.HasExited)
                socat.Kill();
        }

        public static void Main(string[] args)
        {
            using (Meter meter = new Meter(args[0]))
            {
                Console.WriteLine("Meter stand-in on " + args[0]);
                meter.socat.WaitForExit();
            }
        }
    }
}
