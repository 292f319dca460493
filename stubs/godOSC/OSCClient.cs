// Replacement for the godOSC add-on's res://addons/godOSC/scripts/OSCClient.gd (outside code that
// no registry serves): sends each message as one OSC 1.0 packet over UDP to the address and port
// given, without connecting the socket, so no receiver listening is no error.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Godot;

[ScriptPath("res://addons/godOSC/scripts/OSCClient.gd")]
public partial class OSCClient : Node
{
    private readonly UdpClient _socket = new UdpClient();
    private IPEndPoint _target;

    public void connect_socket(string ipAddress, int port)
    {
        _target = new IPEndPoint(IPAddress.Parse(ipAddress), port);
    }

    public void send_message(string oscAddress, IList args)
    {
        var packet = new List<byte>();
        var typeTags = new StringBuilder(",");
        var arguments = new List<byte>();
        foreach (object arg in args)
        {
            if (arg is float value)
            {
                typeTags.Append('f');
                byte[] bytes = BitConverter.GetBytes(value);
                if (BitConverter.IsLittleEndian) Array.Reverse(bytes);
                arguments.AddRange(bytes);
            }
            else
            {
                typeTags.Append('s');
                AddPadded(arguments, arg.ToString());
            }
        }
        AddPadded(packet, oscAddress);
        AddPadded(packet, typeTags.ToString());
        packet.AddRange(arguments);
        _socket.Send(packet.ToArray(), packet.Count, _target);
    }

    // An OSC string ends with a null and is padded with nulls to a multiple of four bytes.
    private static void AddPadded(List<byte> packet, string text)
    {
        packet.AddRange(Encoding.UTF8.GetBytes(text));
        do packet.Add(0); while (packet.Count % 4 != 0);
    }
}
