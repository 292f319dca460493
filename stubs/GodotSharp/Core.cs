// Stand-in for the Godot engine's C# API (GodotSharp 4.4.1): the core types, GD, FileAccess, Time
// and OS. Only the members that the project calls, with GodotSharp's signatures; no engine behind.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using FileAccess_ = System.IO.FileAccess;

namespace Godot
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class ExportAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Delegate)]
    public sealed class SignalAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ScriptPathAttribute : Attribute
    {
        public string Path { get; }
        public ScriptPathAttribute(string path) { Path = path; }
    }

    public sealed class StringName
    {
        private readonly string _name;
        public StringName(string name) { _name = name; }
        public static implicit operator StringName(string from) => new StringName(from);
        public static implicit operator string(StringName from) => from?._name;
        public override string ToString() => _name;
    }

    public sealed class NodePath
    {
        private readonly string _path;
        public NodePath(string path) { _path = path; }
        public static implicit operator NodePath(string from) => new NodePath(from);
        public override string ToString() => _path;
    }

    /// <summary>Any value handed to EmitSignal, Call or Set; turned into the type that receives it.</summary>
    public readonly struct Variant
    {
        private readonly object _value;
        private Variant(object value) { _value = value; }

        public static implicit operator Variant(int from) => new Variant(from);
        public static implicit operator Variant(float from) => new Variant(from);
        public static implicit operator Variant(string from) => new Variant(from);
        public static implicit operator Variant(float[] from) => new Variant(from);
        public static implicit operator Variant(string[] from) => new Variant(from);
        public static implicit operator Variant(GodotObject from) => new Variant(from);
        public static explicit operator GodotObject(Variant from) => (GodotObject)from._value;

        internal static Variant From(object value) => new Variant(value);

        // Typed lines hand over text: it becomes the receiver's int, float or enum.
        internal object To(Type type)
        {
            if (_value == null || type.IsInstanceOfType(_value)) return _value;
            if (type.IsEnum) return Enum.Parse(type, _value.ToString());
            return Convert.ChangeType(_value, type, CultureInfo.InvariantCulture);
        }
    }

    public class GodotObject : IDisposable
    {
        public class SignalName { }

        private const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private IEnumerable<T> Find<T>(string name) where T : MemberInfo
        {
            for (Type type = GetType(); type != null; type = type.BaseType)
                foreach (T member in type.GetMember(name, Members).OfType<T>())
                    yield return member;
        }

        private static object[] Convert(Variant[] args, ParameterInfo[] parameters) =>
            args.Select((arg, i) => arg.To(parameters[i].ParameterType)).ToArray();

        private static object Invoke(MethodBase method, object target, object[] args)
        {
            try { return method.Invoke(target, args); }
            catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
        }

        /// <summary>
        /// A name that matches no event field also returns Ok silently here, whereas Godot prints
        /// an error for a non-existing signal and returns an error code.
        /// </summary>
        public Error EmitSignal(StringName signal, params Variant[] args)
        {
            // No listener: nothing happens.
            if (Find<FieldInfo>(signal).FirstOrDefault()?.GetValue(this) is Delegate handlers)
                foreach (Delegate handler in handlers.GetInvocationList())
                    Invoke(handler.Method, handler.Target, Convert(args, handler.Method.GetParameters()));
            return Error.Ok;
        }

        /// <summary>
        /// An unknown name or a wrong argument count throws MissingMethodException here, whereas
        /// Godot prints an error and returns a nil Variant.
        /// </summary>
        public Variant Call(StringName method, params Variant[] args)
        {
            MethodInfo found = Find<MethodInfo>(method).FirstOrDefault(m => m.GetParameters().Length == args.Length)
                ?? throw new MissingMethodException(GetType().Name, method);
            return Variant.From(Invoke(found, this, Convert(args, found.GetParameters())));
        }

        /// <summary>
        /// Any field or property can be set here, private ones too, and an unknown name throws,
        /// whereas Godot ignores a property it does not know.
        /// </summary>
        public void Set(StringName property, Variant value)
        {
            switch (Find<MemberInfo>(property).FirstOrDefault(m => m is FieldInfo or PropertyInfo))
            {
                case FieldInfo field: field.SetValue(this, value.To(field.FieldType)); break;
                case PropertyInfo member: member.SetValue(this, value.To(member.PropertyType)); break;
                default: throw new MissingMemberException(GetType().Name, property);
            }
        }

        public void Dispose() { Dispose(true); }
        protected virtual void Dispose(bool disposing) { }
    }

    public enum Error { Ok = 0 }

    public static class GD
    {
        public static void Print(string what) { Console.WriteLine(what); }
        public static void Print(params object[] what) { Console.WriteLine(string.Concat(what)); }
        public static void PrintErr(string what) { Console.Error.WriteLine(what); }
        public static void PushWarning(string what) { Console.Error.WriteLine("WARNING: " + what); }

        public static T Load<T>(string path) where T : class
        {
            if (typeof(T) == typeof(PackedScene)) return PackedScene.Registered.TryGetValue(path, out var build) ? new PackedScene(build) as T : null;
            Type script = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
                .FirstOrDefault(t => t.GetCustomAttribute<ScriptPathAttribute>()?.Path == path);
            if (script == null) PrintErr("Resource file not found: " + path);
            return script == null ? null : new GDScript(script) as T;
        }
    }

    public struct Vector2
    {
        public float X;
        public float Y;
        public static readonly Vector2 Zero = new Vector2(0, 0);
        public Vector2(float x, float y) { X = x; Y = y; }
        public override string ToString() => "(" + X.ToString(CultureInfo.InvariantCulture) + ", " + Y.ToString(CultureInfo.InvariantCulture) + ")";
    }

    public struct Rect2I { }

    public struct Color
    {
        public float R, G, B, A;
        public Color(float r, float g, float b, float a = 1f) { R = r; G = g; B = b; A = a; }

        public static Color FromHtml(ReadOnlySpan<char> rgba)
        {
            // Alpha is always 1 and only six hex digits read correctly: for FF000080 the last
            // three bytes give the colour, so it reads as 0, 0, about 0.5, whereas Godot's
            // FromHtml also takes #RGB and RRGGBBAA.
            int rgb = int.Parse(rgba.TrimStart('#'), NumberStyles.HexNumber);
            return new Color((rgb >> 16 & 255) / 255f, (rgb >> 8 & 255) / 255f, (rgb & 255) / 255f);
        }
    }

    public static class Colors
    {
        public static Color White => new Color(1f, 1f, 1f);
        public static Color Coral => new Color(1f, 0.498039f, 0.313726f);
        public static Color SkyBlue => new Color(0.529412f, 0.807843f, 0.921569f);
    }

    public static class Mathf
    {
        public const float Pi = MathF.PI;
        public static float Abs(float s) => MathF.Abs(s);
        public static float Cos(float s) => MathF.Cos(s);
        public static float Lerp(float from, float to, float weight) => from + (to - from) * weight;
    }

    public static class Time
    {
        private static readonly Stopwatch Clock = Stopwatch.StartNew();
        public static ulong GetTicksMsec() => (ulong)Clock.ElapsedMilliseconds;
    }

    public static class OS
    {
        // An exported run: no feature tags of the editor.
        public static bool HasFeature(string tagName) => false;
        // Where an exported build's executable sits: the program's own folder.
        public static string GetExecutablePath() => Path.Combine(AppContext.BaseDirectory, AppDomain.CurrentDomain.FriendlyName);
    }

    public static class StringExtensions
    {
        public static string GetBaseDir(this string instance) => instance.Substring(0, Math.Max(instance.LastIndexOf('/'), 0));
    }

    public class FileAccess : GodotObject
    {
        public enum ModeFlags { Read = 1, Write = 2, ReadWrite = 3, WriteRead = 7 }

        private FileStream _stream;

        public static FileAccess Open(string path, ModeFlags flags)
        {
            try
            {
                // Only IOException becomes null, so a denied path throws
                // UnauthorizedAccessException, whereas Godot's Open returns null.
                var mode = flags == ModeFlags.Read || flags == ModeFlags.ReadWrite ? FileMode.Open : FileMode.Create;
                return new FileAccess { _stream = new FileStream(path, mode, flags == ModeFlags.Read ? FileAccess_.Read : FileAccess_.ReadWrite) };
            }
            catch (IOException e) { GD.PrintErr(e.Message); return null; }
        }

        public string GetAsText(bool skipCr = false)
        {
            // This reads from the stream's current position, whereas Godot's GetAsText returns the
            // whole file wherever the cursor is.
            string text = new StreamReader(_stream, Encoding.UTF8, true, 4096, true).ReadToEnd();
            return skipCr ? text.Replace("\r", "") : text;
        }

        public bool StoreString(string @string)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(@string);
            _stream.Write(bytes, 0, bytes.Length);
            return true;
        }

        public void Close() { _stream?.Dispose(); }
        protected override void Dispose(bool disposing) { Close(); }
    }
}

namespace Godot.Collections
{
    public sealed class Dictionary { }

    public sealed class Array<T> : IEnumerable<T>
    {
        private readonly List<T> _items;
        public Array(T[] array) { _items = new List<T>(array); }
        public int Count => _items.Count;
        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
