// Stand-in for the Godot engine's C# API (GodotSharp 4.4.1): the node tree, the widgets the scene
// uses, audio and resources. Only the members that the project calls; no renderer or audio device:
// DrawLine records the line, and AudioStreamPlayer only keeps Playing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Godot.Collections;

namespace Godot
{
    public partial class Node : GodotObject
    {
        public enum InternalMode { Disabled = 0, Front = 1, Back = 2 }

        private readonly List<Node> _children = new List<Node>();
        private Node _parent;
        private bool _isReady;
        internal SceneTree Tree;

        private StringName _name;
        public StringName Name { get => _name ?? GetType().Name; set => _name = value; }

        public virtual void _Ready() { }
        public virtual void _Process(double delta) { }

        /// <summary>
        /// A node that already has a parent is added again without leaving its old parent's list,
        /// and a clashing name is kept; Godot refuses the first with an error and renames the
        /// second.
        /// </summary>
        public void AddChild(Node node, bool forceReadableName = false, InternalMode @internal = InternalMode.Disabled)
        {
            node._parent = this;
            _children.Add(node);
            if (Tree == null) return;
            // The whole subtree is inside first, then _Ready runs on children before their parent.
            node.Enter(Tree);
            node.Ready();
        }

        private void Enter(SceneTree tree)
        {
            Tree = tree;
            foreach (Node child in _children) child.Enter(tree);
        }

        private void Ready()
        {
            foreach (Node child in _children.ToArray()) child.Ready();
            if (_isReady || Tree == null) return;
            _isReady = true;
            SceneTree.Guard(_Ready);
        }

        public void RemoveChild(Node node)
        {
            _children.Remove(node);
            node._parent = null;
            node.Enter(null);
        }

        public Node GetChild(int idx, bool includeInternal = false)
        {
            if (idx < 0) idx += _children.Count;
            if (idx >= 0 && idx < _children.Count) return _children[idx];
            GD.PrintErr("Index p_index = " + idx + " is out of bounds (" + _children.Count + ").");
            return null;
        }

        public T GetChild<T>(int idx, bool includeInternal = false) where T : class => (T)(object)GetChild(idx, includeInternal);
        public Array<Node> GetChildren(bool includeInternal = false) => new Array<Node>(_children.ToArray());
        public int GetChildCount(bool includeInternal = false) => _children.Count;
        public int GetIndex(bool includeInternal = false) => _parent?._children.IndexOf(this) ?? -1;
        public Node GetParent() => _parent;
        public T GetParent<T>() where T : class => (T)(object)GetParent();

        /// <summary>
        /// Only plain child names split on '/' are walked, so "..", a leading "/" or a "%" unique
        /// name, which Godot resolves, finds nothing here and prints the not-found error.
        /// </summary>
        public Node GetNode(NodePath path)
        {
            Node node = this;
            foreach (string name in path.ToString().Split('/'))
            {
                node = node?._children.FirstOrDefault(child => (string)child.Name == name);
            }
            if (node == null) GD.PrintErr("Node not found: \"" + path + "\" (relative to \"" + Name + "\").");
            return node;
        }

        public T GetNode<T>(NodePath path) where T : class => (T)(object)GetNode(path);
        public SceneTree GetTree() => Tree;
        public Viewport GetViewport() => Tree?.Root;
        // The node leaves its parent at the end of the frame.
        public void QueueFree() { Tree?.FreeQueue.Add(this); }

        internal IEnumerable<(Node Node, int Depth)> Subtree(int depth = 0)
        {
            yield return (this, depth);
            foreach (Node child in _children.ToArray())
                foreach (var entry in child.Subtree(depth + 1)) yield return entry;
        }
    }

    public partial class CanvasItem : Node
    {
        internal bool RedrawQueued;
        internal readonly List<(Vector2 From, Vector2 To)> Lines = new List<(Vector2, Vector2)>();

        public virtual void _Draw() { }
        public void QueueRedraw() { RedrawQueued = true; }
        public void DrawLine(Vector2 from, Vector2 to, Color color, float width = -1f, bool antialiased = false) { Lines.Add((from, to)); }
    }

    public partial class Node2D : CanvasItem
    {
        public Vector2 Position { get; set; }
    }

    public partial class Control : CanvasItem
    {
        public Vector2 Position { get; set; }
    }

    public partial class Label : Control
    {
        public string Text { get; set; } = "";
    }

    public partial class LineEdit : Control
    {
        public string Text { get; set; } = "";
    }

    public partial class TextEdit : Control
    {
        public string Text { get; set; } = "";
    }

    public partial class CodeEdit : TextEdit { }

    public partial class Texture2D : GodotObject { }

    public partial class ItemList : Control
    {
        internal readonly List<string> Items = new List<string>();

        public int AddItem(string text, Texture2D icon = null, bool selectable = true)
        {
            Items.Add(text);
            return Items.Count - 1;
        }

        public void Clear() { Items.Clear(); }
    }

    public partial class TabContainer : Control
    {
        internal readonly SortedSet<int> HiddenTabs = new SortedSet<int>();

        public void SetTabHidden(int tabIdx, bool hidden)
        {
            if (hidden) HiddenTabs.Add(tabIdx);
            else HiddenTabs.Remove(tabIdx);
        }
    }

    public partial class Viewport : Node
    {
        public Vector2 GetMousePosition() => Input.MousePosition;
    }

    public partial class Window : Viewport
    {
        public bool Visible { get; set; }
        public void Popup(Rect2I? rect = null) { Visible = true; }
    }

    public partial class FileDialog : Window { }

    public partial class AudioStream : GodotObject { }

    public partial class AudioStreamWav : AudioStream
    {
        public byte[] Data { get; set; }

        public static AudioStreamWav LoadFromFile(string path, Dictionary options = null)
        {
            if (File.Exists(path)) return new AudioStreamWav { Data = File.ReadAllBytes(path) };
            GD.PrintErr("Cannot open file '" + path + "'.");
            return null;
        }
    }

    public partial class AudioStreamPlayer : Node
    {
        public AudioStream Stream { get; set; }
        public bool Playing { get; private set; }

        // No audio device: playing is only a state, and without a stream nothing plays.
        public void Play(float fromPosition = 0f) { Playing = Stream != null; }
        public void Stop() { Playing = false; }
    }

    public partial class PackedScene : GodotObject
    {
        public enum GenEditState { Disabled = 0, Instance = 1, Main = 2, MainInherited = 3 }

        // What a .tscn file holds: the host registers how the scene at a path is built.
        internal static readonly System.Collections.Generic.Dictionary<string, Func<Node>> Registered = new();
        public static void Register(string path, Func<Node> build) { Registered[path] = build; }

        private readonly Func<Node> _build;
        internal PackedScene(Func<Node> build) { _build = build; }

        public T Instantiate<T>(GenEditState editState = GenEditState.Disabled) where T : class => (T)(object)_build();
    }

    public partial class GDScript : GodotObject
    {
        private readonly Type _class;
        internal GDScript(Type scriptClass) { _class = scriptClass; }

        /// <summary>
        /// The arguments are dropped and the class's parameterless constructor runs, so a class
        /// without one throws; Godot passes the arguments to the script's _init.
        /// </summary>
        public Variant New(params Variant[] args) => Variant.From(Activator.CreateInstance(_class));
    }
}
