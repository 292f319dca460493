// Stand-in for the Godot engine's main loop (SceneTree) and Input. Frames run about 60 a second;
// the user's input comes as typed lines, one handled between two frames:
//   call <path> <method> [args]   what a button, menu item, dialog or list calls
//   set <path> <text>             text typed into a LineEdit or CodeEdit
//   press <action>                one tap of an input-map action, for the next frame only
//   hold <action> / release <action>
//   click <x> <y>                 the mouse moves there, left button down for the next frame only
//   wait <seconds>   show   quit  (end of input quits too)
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Godot
{
    public enum MouseButton { None = 0, Left = 1, Right = 2 }

    public static class Input
    {
        private static readonly HashSet<string> Held = new HashSet<string>();
        private static readonly HashSet<string> Tapped = new HashSet<string>();
        private static bool _leftClick;
        internal static Vector2 MousePosition;

        public static bool IsActionPressed(StringName action, bool exactMatch = false) => Held.Contains(action) || Tapped.Contains(action);
        public static bool IsActionJustPressed(StringName action, bool exactMatch = false) => Tapped.Contains(action);
        public static bool IsActionJustReleased(StringName action, bool exactMatch = false) => Tapped.Contains(action);
        public static bool IsMouseButtonPressed(MouseButton button) => button == MouseButton.Left && _leftClick;

        internal static void Tap(string action) { Tapped.Add(action); }
        internal static void Hold(string action, bool down) { if (down) Held.Add(action); else Held.Remove(action); }
        internal static void Click(Vector2 position) { MousePosition = position; _leftClick = true; }

        internal static void EndFrame()
        {
            Tapped.Clear();
            _leftClick = false;
        }
    }

    public partial class SceneTree : GodotObject
    {
        private const double FrameTime = 1.0 / 60;
        private bool _quit;
        internal readonly List<Node> FreeQueue = new List<Node>();

        public Window Root { get; }

        public SceneTree()
        {
            Root = new Window { Name = "root", Tree = this };
        }

        public void Quit(int exitCode = 0) { _quit = true; }

        // An exception from a callback is printed, and the program goes on, as in Godot.
        internal static void Guard(Action callback)
        {
            try { callback(); }
            catch (Exception e) { GD.PrintErr("ERROR: " + e); }
        }

        /// <summary>Runs frames and hands each line of the input to the scene until Quit or the end of input.</summary>
        public void Run(TextReader input)
        {
            var lines = new BlockingCollection<string>();
            Task.Run(() =>
            {
                for (string line; (line = input.ReadLine()) != null;) lines.Add(line);
                lines.CompleteAdding();
            });
            var clock = Stopwatch.StartNew();
            double last = 0, waitUntil = 0;
            while (!_quit)
            {
                double now = clock.Elapsed.TotalSeconds;
                if (now >= waitUntil)
                {
                    if (lines.TryTake(out string line)) Guard(() => waitUntil = now + Handle(line));
                    else if (lines.IsCompleted) break;
                }
                Frame(now - last);
                last = now;
                Thread.Sleep(TimeSpan.FromSeconds(Math.Max(0, FrameTime - (clock.Elapsed.TotalSeconds - now))));
            }
        }

        private void Frame(double delta)
        {
            foreach (var (node, _) in Root.Subtree().ToList())
                if (node.Tree == this) Guard(() => node._Process(delta));
            foreach (var (node, _) in Root.Subtree())
            {
                if (node is not CanvasItem item || !item.RedrawQueued) continue;
                item.RedrawQueued = false;
                item.Lines.Clear();
                Guard(item._Draw);
            }
            foreach (Node node in FreeQueue) node.GetParent()?.RemoveChild(node);
            FreeQueue.Clear();
            Input.EndFrame();
        }

        // Returns how long to wait before the next line.
        private double Handle(string line)
        {
            string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return 0;
            switch (words[0])
            {
                case "call":
                    string[] call = words[2].Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    Root.GetNode(words[1]).Call(call[0], call.Skip(1).Select(arg => (Variant)arg).ToArray());
                    break;
                case "set": Root.GetNode(words[1]).Set("Text", words.Length > 2 ? words[2] : ""); break;
                case "press": Input.Tap(words[1]); break;
                case "hold": Input.Hold(words[1], true); break;
                case "release": Input.Hold(words[1], false); break;
                case "click": Input.Click(new Vector2(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture))); break;
                case "wait": return double.Parse(words[1], CultureInfo.InvariantCulture);
                case "show": Show(); break;
                case "quit": Quit(); break;
                default: GD.PrintErr("Unknown command: " + words[0]); break;
            }
            return 0;
        }

        // The screen as text: a line per node, indented by depth, with what it shows.
        private void Show()
        {
            foreach (var (node, depth) in Root.Subtree())
            {
                string shown = node switch
                {
                    Label label => " Text: " + Quote(label.Text),
                    LineEdit edit => " Text: " + Quote(edit.Text),
                    TextEdit edit => " Text: " + Quote(edit.Text),
                    ItemList list => " Items: [" + string.Join(", ", list.Items) + "]",
                    TabContainer tabs => " Hidden tabs: " + string.Join(", ", tabs.HiddenTabs.Select(i => tabs.GetChild(i)?.Name)),
                    AudioStreamPlayer player => " Playing: " + player.Playing,
                    FileDialog dialog => " Visible: " + dialog.Visible,
                    _ => "",
                };
                Vector2 position = node is Node2D node2D ? node2D.Position : node is Control control ? control.Position : Vector2.Zero;
                if (position.X != 0 || position.Y != 0) shown += " Position: " + position;
                if (node is CanvasItem item && item.Lines.Count > 0)
                    shown += " Lines: " + string.Join(" ", item.Lines.Select(l => l.From + "-" + l.To));
                Console.WriteLine(new string(' ', 2 * depth) + node.Name + " (" + node.GetType().Name + ")" + shown);
            }
        }

        private static string Quote(string text) => "\"" + text.Replace("\n", "\\n") + "\"";
    }
}
