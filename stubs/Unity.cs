// Stand-in for the Unity engine: no renderer, no scene, just the types the plug-in uses and a
// player loop that the host drives one frame at a time (Engine.Frame). Input is what the host
// sets, and GUI.Label keeps each text drawn in the frame for the host to read.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;

        public static void Destroy(Object obj) => Engine.Destroy(obj);
    }

    public class Component : Object
    {
        public GameObject gameObject;
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour { }

    public class Light : Behaviour
    {
        public float spotAngle = 30f;
    }

    public class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();

        public GameObject(string name) { this.name = name; }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this, name = name };
            Components.Add(component);
            Engine.Live.Add(component);
            Engine.Send(component, "Awake");
            return component;
        }
    }

    // The engine's player loop, as the host drives it; not a Unity type.
    public static class Engine
    {
        internal static readonly List<Component> Live = new List<Component>();

        // One frame: time passes, then Update on each live component in the order they were
        // added, then OnGUI; the frame's pressed keys and wheel are cleared after it.
        public static void Frame(float seconds)
        {
            Time.unscaledTime += seconds;
            GUI.Drawn.Clear();
            foreach (var message in new[] { "Update", "OnGUI" })
                foreach (var component in Live.ToArray())
                    if (Live.Contains(component)) Send(component, message);
            Input.Pressed.Clear();
            Input.mouseScrollDelta = new Vector2(0f, 0f);
        }

        internal static void Destroy(Object obj)
        {
            if (obj is GameObject go)
            {
                foreach (var component in go.Components.ToArray()) Destroy(component);
            }
            else if (obj is Component component && Live.Remove(component))
            {
                component.gameObject?.Components.Remove(component);
                Send(component, "OnDestroy");
            }
        }

        // Unity calls these messages by name, private ones too.
        internal static void Send(Component component, string message)
        {
            var method = component.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                null, Type.EmptyTypes, null);
            method?.Invoke(component, null);
        }
    }

    public static class Time
    {
        public static float unscaledTime { get; internal set; }
    }

    public enum KeyCode
    {
        None = 0,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public static class Input
    {
        // Set by the host: keys held, keys pressed this frame.
        public static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
        public static readonly HashSet<KeyCode> Pressed = new HashSet<KeyCode>();

        public static Vector2 mouseScrollDelta { get; set; }

        public static bool GetKey(KeyCode key) => Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => Pressed.Contains(key);
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static float Clamp01(float value) => Clamp(value, 0f, 1f);
        public static float Min(float a, float b) => a < b ? a : b;
        public static float Max(float a, float b) => a > b ? a : b;
        public static float Abs(float f) => Math.Abs(f);
        public static float Round(float f) => (float)Math.Round(f);
        public static float InverseLerp(float a, float b, float value) => a != b ? Clamp01((value - a) / (b - a)) : 0f;
    }

    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
    }

    public static class GUI
    {
        // The texts drawn this frame, for the host to read.
        public static readonly List<string> Drawn = new List<string>();

        public static GUISkin skin { get; } = new GUISkin();
        public static Color color { get; set; } = Color.white;

        public static void DrawTexture(Rect position, Texture image) { }

        public static void Label(Rect position, string text, GUIStyle style) => Drawn.Add(text);
    }

    public class GUISkin
    {
        public GUIStyle label = new GUIStyle();
    }

    public class GUIStyle
    {
        public int fontSize;
        public TextAnchor alignment;
        public FontStyle fontStyle;
        public GUIStyleState normal = new GUIStyleState();

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            fontSize = other.fontSize;
            alignment = other.alignment;
            fontStyle = other.fontStyle;
            normal.textColor = other.normal.textColor;
        }
    }

    public class GUIStyleState
    {
        public Color textColor;
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1f, 1f, 1f);
    }

    public class Texture { }

    public class Texture2D : Texture
    {
        public static Texture2D whiteTexture { get; } = new Texture2D();
    }

    public enum TextAnchor { MiddleLeft, MiddleCenter, MiddleRight }

    public enum FontStyle { Normal, Bold }
}
