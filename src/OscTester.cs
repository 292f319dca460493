/*
 * Test panel that sends whatever is typed in two boxes. _Ready builds a forwarder around the
 * exported client, and each send takes its address from the address box.
 */
using Godot;

public partial class OscTester : Control
{
	[Export] public string channel;
	public GodOSCMessage messenger;
	[Export] public GodOSCClient client;
	[Export] private LineEdit addressEnter;
	[Export] private LineEdit messageEnter;

	public override void _Ready()
	{
		messenger = new GodOSCMessage(client);
		messenger.oscAddress = "/syncmap/test";
	}

	public void SendFloatMessage(float message)
    {
        messenger.SendFloatMessage(message);
    }

	public void SendMessageFromBoxes()
    {
		messenger.oscAddress = addressEnter.Text;
		float result;
		// Text that parses as a float, such as "0.5", is sent as a float; other text, such as
		// "hello", is sent as a string.
		if(float.TryParse(messageEnter.Text, out result))
        {
			GD.Print("Sending float " + result);
			messenger.SendFloatMessage(result);
		} else
        {
			GD.Print("Sending string " + messageEnter.Text);
			messenger.SendStringMessage(messageEnter.Text);
		}
	}
}
