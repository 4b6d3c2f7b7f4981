// Stand-in for the YB27 laser scanner. The scanner is a device and is not rebuilt here: this
// console program only answers the program's own protocol (FE 5A A5 55 frames) from state it
// keeps, so that the program's device jobs can run without a scanner.
//   UDP 2001   search B0/01 and address change B0/02
//   UDP 2002   command frames (and the same frames on a serial port with --serial, 115200 8N1)
//   TCP 2112   06/02 starts the scan stream: one 06/03 frame per motor-speed period
// Options:
//   --model YB27-15CE   one of YB27-15CE, 25CE, 40HE, 15CS, 25CS, 40HS (default YB27-15CE)
//   --ip 127.0.0.1      the address it reports in the search (default 127.0.0.1)
//   --serial COM3       also answer on this serial port
//   --scene file        targets, one per line "fromDegree toDegree distanceMm intensity"
//                       (later lines win; they replace the default targets, the room stays)
//   --inputs 2,2,2,2    the four inputs for the diagnosis state, 1 ON, 2 OFF (default all OFF)
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Diagnostics;
using DeviceStandIn;

var opts = new Dictionary<string, string>();
for (int i = 0; i + 1 < args.Length; i += 2)
    opts[args[i].TrimStart('-')] = args[i + 1];
if (args.Length % 2 != 0 || opts.Keys.Any(k => k is not ("model" or "ip" or "serial" or "scene" or "inputs")))
{
    Console.WriteLine("usage: DeviceStandIn [--model YB27-15CE] [--ip 127.0.0.1] [--serial COMx] [--scene file] [--inputs 2,2,2,2]");
    return 1;
}
string model = opts.GetValueOrDefault("model", "YB27-15CE");
if (!Device.Models.Contains(model))
{
    Console.WriteLine("model must be one of " + string.Join(", ", Device.Models));
    return 1;
}
var scene = opts.TryGetValue("scene", out var sceneFile) ? Scene.Load(sceneFile) : Scene.Default();
var inputs = opts.GetValueOrDefault("inputs", "2,2,2,2").Split(',').Select(byte.Parse).ToArray();
var device = new Device(model, IPAddress.Parse(opts.GetValueOrDefault("ip", "127.0.0.1")), inputs, scene);

// 按请求回答：同一命令/子命令回显
byte[] Answer(byte[] frame, string from)
{
    byte cmd = frame[7], sub = frame[8];
    Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {from} {cmd:X2}/{sub:X2} data {frame.Length - 9} bytes");
    try
    {
        byte[] payload;
        lock (device)
            payload = device.Handle(cmd, sub, frame[9..]);
        return payload == null ? null : Frame.Build(cmd, sub, payload);
    }
    catch (Exception e)
    {
        Console.WriteLine("  not answered: " + e.Message);
        return null;
    }
}

void ServeUdp(int port)
{
    var udp = new UdpClient(new IPEndPoint(IPAddress.Any, port));
    while (true)
    {
        var from = new IPEndPoint(IPAddress.Any, 0);
        byte[] dgram;
        try { dgram = udp.Receive(ref from); }
        catch (SocketException) { continue; }   // e.g. an ICMP "port unreachable" from an earlier reply
        foreach (var frame in new FrameReader().Feed(dgram, dgram.Length))
        {
            var reply = Answer(frame, $"udp {port} {from}");
            if (reply != null)
                udp.Send(reply, reply.Length, from);
        }
    }
}

void ServeSerial(string name)
{
    using var port = new SerialPort(name, 115200);
    port.Open();
    var reader = new FrameReader();
    var buf = new byte[4096];
    while (true)
    {
        int n = port.Read(buf, 0, buf.Length);
        foreach (var frame in reader.Feed(buf, n))
        {
            var reply = Answer(frame, $"serial {name}");
            if (reply != null)
                port.Write(reply, 0, reply.Length);
        }
    }
}

// 一个连接：读请求，06/02 之后按电机周期发 06/03 扫描帧
void ServeTcpClient(TcpClient client)
{
    string from = $"tcp 2112 {client.Client.RemoteEndPoint}";
    var stream = client.GetStream();
    var reader = new FrameReader();
    var buf = new byte[4096];
    bool streaming = false;
    int n;
    try
    {
        while ((n = stream.Read(buf, 0, buf.Length)) > 0)
            foreach (var frame in reader.Feed(buf, n))
            {
                Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {from} {frame[7]:X2}/{frame[8]:X2}");
                if (frame[7] == 0x06 && frame[8] == 0x02 && !streaming)
                {
                    streaming = true;
                    new Thread(() => SendScans(stream)) { IsBackground = true }.Start();
                }
            }
    }
    catch (IOException) { }
    client.Close();
}

void SendScans(NetworkStream stream)
{
    var clock = Stopwatch.StartNew();
    double due = 0;
    uint scanNumber = 0;
    try
    {
        while (true)
        {
            byte[] frame;
            double period;
            lock (device)
            {
                frame = device.ScanFrame(++scanNumber);
                period = 1000.0 / device.SpeedHz;
            }
            stream.Write(frame);
            due += period;
            double wait = due - clock.Elapsed.TotalMilliseconds;
            if (wait > 0)
                Thread.Sleep((int)wait);
            else if (wait < -period)
                due = clock.Elapsed.TotalMilliseconds;
        }
    }
    catch (Exception) { }   // the connection is gone
}

void ServeTcp()
{
    var listener = new TcpListener(IPAddress.Any, 2112);
    listener.Start();
    while (true)
    {
        var client = listener.AcceptTcpClient();
        new Thread(() => ServeTcpClient(client)) { IsBackground = true }.Start();
    }
}

var threads = new List<Thread>
{
    new(() => ServeUdp(2001)), new(() => ServeUdp(2002)), new(ServeTcp)
};
if (opts.TryGetValue("serial", out var serialName))
    threads.Add(new Thread(() => ServeSerial(serialName)));
foreach (var t in threads)
{
    t.IsBackground = true;
    t.Start();
}
Console.WriteLine($"YB27 stand-in {model} at {device.IpText}: UDP 2001/2002, TCP 2112" +
    (serialName != null ? $", serial {serialName}" : "") + ". Ctrl+C ends it.");
threads.ForEach(t => t.Join());
return 0;
