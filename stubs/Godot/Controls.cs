// Stand-in for the Godot engine's C# API: the controls, input events and small value types that
// the game's scripts use. The controls keep their values as set; nothing is drawn.
using System;
using System.Globalization;

namespace Godot
{
    public class CanvasItem : Node
    {
        public bool Visible { get; set; } = true;
        public Color Modulate { get; set; } = new Color(1, 1, 1);
        public Color SelfModulate { get; set; } = new Color(1, 1, 1);
    }

    public class Control : CanvasItem { }

    public class Label : Control
    {
        public string Text { get; set; } = "";
    }

    public class LineEdit : Control
    {
        public string Text { get; set; } = "";
    }

    public class TextEdit : Control
    {
        public string Text { get; set; } = "";
    }

    public class Button : Control
    {
        public string Text { get; set; } = "";
        public event Action Pressed;

        // What a click on the button does: raises Pressed.
        public void EmitPressed() => Pressed?.Invoke();
    }

    /// <summary>
    /// OptionButton here has no items or selected index, unlike Godot's, which lists items and
    /// emits ItemSelected.
    /// </summary>
    public class OptionButton : Button { }

    public class TextureRect : Control
    {
        public Texture2D Texture { get; set; }
    }

    /// <summary>
    /// Range here keeps no Value, MinValue or MaxValue, though Godot's Range, and so its sliders,
    /// has them.
    /// </summary>
    public class Range : Control { }

    public class Slider : Range { }

    public class Node2D : CanvasItem
    {
        public Vector2 Scale { get; set; } = new Vector2(1, 1);
    }

    public class InputEvent : GodotObject { }

    public class InputEventMouseButton : InputEvent
    {
        public bool Pressed { get; set; }
        public Vector2 Position { get; set; }
        public MouseButton ButtonIndex { get; set; }
    }

    public enum MouseButton
    {
        None = 0, Left = 1, Right = 2, Middle = 3, WheelUp = 4, WheelDown = 5
    }

    public enum Error
    {
        Ok = 0, Failed = 1, Unconfigured = 3, AlreadyInUse = 22, CantConnect = 25, CantCreate = 20
    }

    public struct Vector2
    {
        public float X;
        public float Y;
        public Vector2(float x, float y) { X = x; Y = y; }
        public static Vector2 operator /(Vector2 a, Vector2 b) => new Vector2(a.X / b.X, a.Y / b.Y);
        public override string ToString() => "(" + X.ToString(CultureInfo.InvariantCulture) + ", " + Y.ToString(CultureInfo.InvariantCulture) + ")";
    }

    public record struct Vector2I(int X, int Y)
    {
        public override string ToString() => "(" + X + ", " + Y + ")";
    }

    public record struct Color(float R, float G, float B, float A = 1)
    {
        // "#rrggbb" or "rrggbb", with an optional alpha pair, as Godot reads an HTML colour.
        public Color(string code) : this(0, 0, 0)
        {
            // Only six- or eight-digit hex codes parse here; Godot also reads three- or four-digit
            // shorthand and colour names such as "red", which throw in this stub.
            string hex = code.TrimStart('#');
            float Channel(int i) => int.Parse(hex.Substring(i * 2, 2), NumberStyles.HexNumber) / 255f;
            (R, G, B, A) = (Channel(0), Channel(1), Channel(2), hex.Length >= 8 ? Channel(3) : 1);
        }
    }

    public static class OS
    {
        internal static string[] cmdlineArgs = new string[0];
        public static string[] GetCmdlineArgs() => cmdlineArgs;
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class ExportAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public class RpcAttribute : Attribute
    {
        public MultiplayerApi.RpcMode Mode { get; }
        public bool CallLocal { get; set; }
        public MultiplayerPeer.TransferModeEnum TransferMode { get; set; }
        public int TransferChannel { get; set; }
        public RpcAttribute(MultiplayerApi.RpcMode mode = MultiplayerApi.RpcMode.Authority) { Mode = mode; }
    }
}

namespace Godot.Collections
{
    public class Array<T> : System.Collections.Generic.List<T>
    {
        public Array() { }
        public Array(System.Collections.Generic.IEnumerable<T> items) : base(items) { }
    }
}
