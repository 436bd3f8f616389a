// Stand-in for the SbeApp converter (SbeApp.SbeAppClass, a COM server; not rebuilt). CONVERT copies the
// input's 188-byte transport-stream packets unchanged to INFILE plus the extension of FORMAT: it does not remux.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace SbeApp
{
    public class SbeAppClass
    {
        private const int PacketSize = 188;
        private readonly Dictionary<string, string> _properties = new Dictionary<string, string>();
        private Thread _thread;
        private volatile bool _stop;

        public void set_SbeProperty(string name, string value)
        {
            lock (_properties)
                _properties[name] = value;
        }

        public string get_SbeProperty(string name)
        {
            lock (_properties)
                return _properties.TryGetValue(name, out string value) ? value : "";
        }

        public void SbeExecute(string command, string argument)
        {
            if (command == "CONVERT")
                Convert();
            else if (command == "SHOW")
                Console.WriteLine("SbeApp: the converter's window is shown");
            else if (command == "STOP" || command == "CLOSE")
                Stop();
        }

        private void Stop()
        {
            _stop = true;
            _thread?.Join();
        }

        private void Convert()
        {
            _thread?.Join();
            string input = get_SbeProperty("INFILE");
            string format = get_SbeProperty("FORMAT");
            string output = input + (format == "1" ? ".mpg" : format == "2" ? ".ts" : ".dvr-ms");
            set_SbeProperty("MAXPACKET", ((new FileInfo(input).Length + PacketSize - 1) / PacketSize).ToString());
            set_SbeProperty("CURPACKET", "0");
            set_SbeProperty("STATUS", "1");
            Console.WriteLine("SbeApp: {0} -> {1} (FORMAT={2}, AUDIOTRACK={3})", input, output, format, get_SbeProperty("AUDIOTRACK"));
            _stop = false;
            _thread = new Thread(() => Copy(input, output));
            _thread.IsBackground = true;
            _thread.Start();
        }

        private void Copy(string input, string output)
        {
            byte[] packet = new byte[PacketSize];
            using (FileStream source = File.OpenRead(input))
            using (FileStream target = new FileStream(output, FileMode.Create, FileAccess.Write, FileShare.Read, 1))
            {
                int read;
                for (long count = 1; !_stop && (read = source.ReadAtLeast(packet, PacketSize, false)) > 0; count++)
                {
                    // Unbuffered: what CURPACKET counts is in the output.
                    target.Write(packet, 0, read);
                    set_SbeProperty("CURPACKET", count.ToString());
                }
            }
            set_SbeProperty("STATUS", "0");
        }
    }
}
