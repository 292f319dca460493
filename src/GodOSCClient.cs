/*
 * Wraps a GDScript OSC client so C# code can send one float or one string to an OSC address,
 * connecting in _Ready to the exported IP address and port.
 */
using Godot;

/// <summary>
/// OSCクライアント
/// </summary>
public partial class GodOSCClient : Node
{
  GDScript clientGDScript;
  Node clientGD;
  [Export] private string ipAddress = "127.0.0.1";
  [Export] private int port = 8000;

  /// <summary>
  /// コンストラクタ
  /// </summary>
  public GodOSCClient()
  {
    //新しいOSCクライアントの作成
    clientGDScript = GD.Load<GDScript>("res://addons/godOSC/scripts/OSCClient.gd");
    // Created in the constructor so the field is set before _Ready calls connect_socket on it.
    clientGD = (Node)clientGDScript.New();
  }

  /// <summary>
  /// 接続
  /// </summary>
  public override void _Ready()
  {
    //ソケットに接続
    clientGD.Call("connect_socket", ipAddress, port);
  }

  /// <summary>
  /// 指定アドレスに対して、値を一つ送信する
  /// </summary>
  public void SendFloat(string oscAddress, float value)
  {
    // The single value is passed to send_message inside a one-element array.
    clientGD.Call("send_message", oscAddress, new float[] { value });
  }

  /// <summary>
  /// 指定アドレスに対して、文字列一つ送信する
  /// </summary>
  public void SendString(string oscAddress, string value)
  {
    clientGD.Call("send_message", oscAddress, new string[] { value });
  }
}
