// Stand-in for the traffic detection system ("Flux"), not a rebuild of it: a TCP server on
// 127.0.0.1 that answers the adapter's requests from flux.json, each on the connection it came
// from, and sends what is typed on its standard input to every client.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;

namespace Braroro.Elvovia.TC.Omnia.FluxAdapter.FluxSystem
{
    public static class Program
    {
        private const int IdList = 28, SystemState = 38, DetectorState = 39, IntegratedDataHistory = 45;

        private static readonly List<NetworkStream> Clients = new List<NetworkStream>();
        private static JsonNode system;
        private static bool muted;

        /// <summary>
        /// Commands: event &lt;detector&gt; &lt;eventType&gt; &lt;eventId&gt; &lt;0|1&gt;, zone &lt;zone&gt;,
        /// mute (history requests go unanswered), unmute.
        /// </summary>
        public static void Main(string[] args)
        {
            system = JsonNode.Parse(File.ReadAllText(args.Length > 0 ? args[0] : "flux.json"));
            var listener = new TcpListener(IPAddress.Loopback, (int)system["Port"]);
            listener.Start();
            Console.WriteLine($"Flux stand-in listening on 127.0.0.1:{system["Port"]}");
            new Thread(() => Accept(listener)) { IsBackground = true }.Start();

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                try
                {
                    Command(line.Split(' ', StringSplitOptions.RemoveEmptyEntries));
                }
                catch (Exception ex) when (ex is FormatException || ex is IndexOutOfRangeException || ex is InvalidOperationException)
                {
                    Console.WriteLine($"Not understood: {line} ({ex.Message})");
                }
            }

            // Without standard input the server goes on serving.
            Thread.Sleep(Timeout.Infinite);
        }

        private static void Command(string[] words)
        {
            switch (words.FirstOrDefault())
            {
                case "event":
                    var active = words[4] == "1" ? (byte)1 : (byte)0;
                    Broadcast(Frame(2, int.Parse(words[1]), new byte[] { byte.Parse(words[2]) }.Concat(Word(int.Parse(words[3]))).Concat(new byte[] { active, 0, 0 }).Concat(Timestamp(DateTime.Now)).ToArray()));
                    break;

                case "zone":
                    var zoneId = int.Parse(words[1]);
                    var detector = Detectors().First(d => d["Zones"].AsArray().Any(z => (int)z["Id"] == zoneId));
                    Broadcast(Frame(1, (int)detector["Id"], Word(zoneId).Concat(Timestamp(DateTime.Now)).ToArray()));
                    break;

                case "mute":
                case "unmute":
                    muted = words[0] == "mute";
                    Console.WriteLine(muted ? "History requests now go unanswered" : "History requests answered again");
                    break;

                default:
                    Console.WriteLine("Commands: event <detector> <eventType> <eventId> <0|1>, zone <zone>, mute, unmute");
                    break;
            }
        }

        private static void Accept(TcpListener listener)
        {
            while (true)
            {
                var client = listener.AcceptTcpClient();
                Console.WriteLine($"Client {client.Client.RemoteEndPoint} connected");
                lock (Clients)
                {
                    Clients.Add(client.GetStream());
                }

                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// Splits the bytes read into requests by the length of each request code (bytes 6-7).
        /// </summary>
        private static void Serve(TcpClient client)
        {
            var stream = client.GetStream();
            var pending = new List<byte>();
            var buffer = new byte[4096];
            try
            {
                int size;
                while ((size = stream.Read(buffer)) > 0)
                {
                    pending.AddRange(buffer[..size]);
                    while (pending.Count >= 8)
                    {
                        var code = pending[6] << 8 | pending[7];
                        var length = code switch { IdList => 11, SystemState or DetectorState => 10, IntegratedDataHistory => 24, _ => pending.Count };
                        if (pending.Count < length)
                        {
                            break;
                        }

                        Answer(stream, code, pending.Take(length).ToArray());
                        pending.RemoveRange(0, length);
                    }
                }
            }
            catch (IOException)
            {
            }

            Console.WriteLine("Client disconnected");
            lock (Clients)
            {
                Clients.Remove(stream);
            }
        }

        private static void Answer(NetworkStream stream, int code, byte[] request)
        {
            Console.WriteLine($"Request {code}: {Convert.ToHexString(request)}");
            switch (code)
            {
                case IdList:
                    var type = request[10];
                    var records = type == 4
                        ? Detectors().Select(d => Word(0).Concat(Word((int)d["Id"])).Concat(Text((string)d["Name"], 100)))
                        : Detectors().SelectMany(d => d["Zones"].AsArray().Select(z =>
                            Word((int)d["Id"]).Concat(Word((int)z["Id"])).Concat(Text((string)z["Name"], 30)).Concat(new byte[] { 0, (byte)(int)z["ZoneReference"] })));
                    var list = records.ToList();
                    Send(stream, Frame(23, 0, new[] { type }.Concat(Word(list.Count)).Concat(list.SelectMany(r => r)).ToArray()));
                    break;

                case SystemState:
                    Send(stream, Frame(0, 0, new byte[] { 1 }));
                    break;

                case IntegratedDataHistory when !muted:
                    var detectorId = request[8] << 8 | request[9];
                    var end = request[17..23];
                    var zones = Detectors().Where(d => (int)d["Id"] == detectorId).SelectMany(d => d["Zones"].AsArray()).ToList();
                    var body = request[11..23].Concat(Word(zones.Count)).Concat(zones.SelectMany(z => Record(detectorId, end, z)));
                    Send(stream, Frame(45, detectorId, body.ToArray()));
                    break;
            }
        }

        /// <summary>
        /// One history record of device type 45: the zone's values and classes from flux.json,
        /// then their aggregate (vehicles and squares summed, speed and gap time weighted by
        /// vehicles).
        /// </summary>
        private static IEnumerable<byte> Record(int detectorId, byte[] timestamp, JsonNode zone)
        {
            var classes = zone["Classes"].AsArray().Select(c => new[] { "NumVehicles", "Speed", "GapTime", "SpeedSq", "GapSq" }.Select(k => (int)c[k]).ToArray()).ToList();
            var vehicles = classes.Sum(c => c[0]);
            int Weighted(int field) => vehicles == 0 ? 0 : classes.Sum(c => c[0] * c[field]) / vehicles;
            var aggregate = new[] { vehicles, Weighted(1), Weighted(2), classes.Sum(c => c[3]), classes.Sum(c => c[4]) };

            return new byte[] { 45 }.Concat(Word(detectorId)).Concat(timestamp).Concat(Word((int)zone["Id"]))
                .Concat(new[] { (byte)(int)zone["Occupancy"], (byte)(int)zone["Confidence"] })
                .Concat(Word((int)zone["Length"])).Concat(Word((int)zone["Headway"])).Concat(Word((int)zone["Density"])).Concat(Long((int)zone["HeadwaySq"]))
                .Concat(new[] { (byte)classes.Count })
                .Concat(classes.Append(aggregate).SelectMany(c => Word(c[0]).Concat(Word(c[1])).Concat(Word(c[2])).Concat(Long(c[3])).Concat(Long(c[4]))));
        }

        private static IEnumerable<JsonNode> Detectors() => system["Detectors"].AsArray();

        /// <summary>
        /// The 6-byte header (count of the bytes after its first two, response code, device id)
        /// and the body.
        /// </summary>
        private static byte[] Frame(int code, int deviceId, byte[] body) =>
            Word(body.Length + 4).Concat(Word(code)).Concat(Word(deviceId)).Concat(body).ToArray();

        private static byte[] Word(int value) => new[] { (byte)(value >> 8), (byte)value };

        private static byte[] Long(int value) => new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };

        private static byte[] Text(string text, int size) => Encoding.ASCII.GetBytes(text.PadRight(size, '\0')[..size]);

        private static byte[] Timestamp(DateTime time) =>
            new[] { (byte)time.Day, (byte)time.Month, (byte)(time.Year - 1900), (byte)time.Hour, (byte)time.Minute, (byte)time.Second };

        private static void Send(NetworkStream stream, byte[] frame)
        {
            Console.WriteLine($"Response {frame[2] << 8 | frame[3]}: {frame.Length} bytes");
            lock (stream)
            {
                stream.Write(frame);
            }
        }

        private static void Broadcast(byte[] frame)
        {
            List<NetworkStream> clients;
            lock (Clients)
            {
                clients = Clients.ToList();
            }

            foreach (var stream in clients)
            {
                try
                {
                    Send(stream, frame);
                }
                catch (IOException)
                {
                }
            }
        }
    }
}
