/*
 * Shows debug text in this code editor, one frame at a time: callers add to or replace textBuffer,
 * and _Process copies it to Text each frame.
 */
using Godot;
public partial class Debugger : CodeEdit
{
    string textBuffer = "";
    string oldTextBuffer;

    public override void _Process(double delta)
    {
        ShowText(textBuffer);
        // When the buffer changed since last frame, the new text is shown and the buffer emptied,
        // so the next frame shows blank unless more text arrives.
        if(textBuffer != oldTextBuffer)
        {
            ClearBuffer();
        }
        oldTextBuffer = textBuffer;
    }
    public void ShowText(string text)
    {
        Text = text;
    }
    public void NewBuffer(string text)
    {
        textBuffer = text;
    }
    public void AddToBuffer(string text)
    {
        textBuffer = textBuffer + text;
    }
    public void ClearBuffer()
    {
        textBuffer = "";
    }
    public void OnGraphControllerAddToDebugBuffer(string message)
    {
        AddToBuffer(message);
    }
}
