using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Godot;
using Xunit;

// The stand-in's Input is static, as Godot's is, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Session
{
    /// <summary>
    /// Builds the main scene as the start does, lets the test set it up before it enters the tree,
    /// then runs its frames on the typed lines. Returns the scene and what it printed.
    /// </summary>
    public static (Application App, string Output) Run(string lines, Action<Application> setUp = null)
    {
        var output = new StringWriter();
        TextWriter stdout = Console.Out, stderr = Console.Error;
        Console.SetOut(output);
        Console.SetError(output);
        try
        {
            Application app = Program.BuildMainScene();
            setUp?.Invoke(app);
            var tree = new SceneTree();
            tree.Root.AddChild(app);
            tree.Run(new StringReader(lines));
            return (app, output.ToString());
        }
        finally
        {
            Console.SetOut(stdout);
            Console.SetError(stderr);
        }
    }

    public static string ProjectFile(string smCode)
    {
        string path = Path.GetTempFileName();
        File.WriteAllText(path, smCode);
        return path;
    }

    public static T Get<T>(this Application app, string path) where T : class => app.GetNode<T>(path);

    /// <summary>A socket on 127.0.0.1 at a free port, which GodOSCClient's exported port is set to.</summary>
    public static UdpClient Receiver(Application app)
    {
        var receiver = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        receiver.Client.ReceiveTimeout = 2000;
        app.GetNode("GodOSCClient").Set("port", ((IPEndPoint)receiver.Client.LocalEndPoint).Port);
        return receiver;
    }

    /// <summary>Reads one OSC packet: its address and its one argument.</summary>
    public static (string Address, object Value) Receive(UdpClient receiver)
    {
        IPEndPoint from = null;
        byte[] packet = receiver.Receive(ref from);
        int position = 0;
        string ReadString()
        {
            int end = Array.IndexOf(packet, (byte)0, position);
            string text = Encoding.UTF8.GetString(packet, position, end - position);
            position = (end + 4) / 4 * 4;
            return text;
        }
        string address = ReadString();
        if (ReadString() == ",s") return (address, ReadString());
        byte[] value = packet[position..(position + 4)];
        Array.Reverse(value);
        return (address, BitConverter.ToSingle(value));
    }
}
