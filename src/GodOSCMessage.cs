/*
 * Forwards float or string values to a client node under a configurable OSC address, dropping them
 * while disabled. The address and enabled flag are read at each send.
 */
using Godot;

public partial class GodOSCMessage : Node
{
    [Export] private GodOSCClient targetClient;

    [Export] public string oscAddress = "/example";
    [Export] public bool enabled = true;

    public GodOSCMessage() { }

    /// <summary>
    /// Lets code build the node without the editor by supplying the client that the export would
    /// otherwise assign.
    /// </summary>
    public GodOSCMessage(GodOSCClient client)
    {
        targetClient = client;
    }

    public override void _Process(double delta)
    {
    }

    public void SendFloatMessage(float value)
    {
        if (!enabled) return;

        targetClient.SendFloat(oscAddress, value);
    }

    public void SendStringMessage(string value)
    {
        if (!enabled) return;

        targetClient.SendString(oscAddress, value);
    }
}
