/*
 * Stand-in for the Unity engine, which is not rebuilt: the members the plug-in calls, and
 * Engine.PlayFrame, which plays one frame as the engine would. There is no renderer: GUI prints
 * each call as one line to standard output.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

#pragma warning disable CS0660, CS0661

namespace UnityEngine
{
    // =====================================================
    // Objects and components
    // =====================================================

    public class Object
    {
        public string name;
        internal bool destroyed;

        // As in the engine, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a.destroyed;
            bool bNull = (object)b == null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        // Destroying a GameObject destroys its components too.
        public static void Destroy(Object obj)
        {
            obj.destroyed = true;
            (obj as GameObject)?.components.ForEach(component => component.destroyed = true);
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
        }

        // Adds the component and, as the engine does, calls its Awake at once.
        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            Engine.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : Component => (T)components.Find(component => component is T);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
    }

    // =====================================================
    // Frames
    // =====================================================

    public static class Engine
    {
        private static readonly List<Component> components = new List<Component>();

        // Plays one frame that lasts deltaTime seconds, with the given keys going down in it:
        // every live behaviour's Update, then every OnGUI.
        public static void PlayFrame(float deltaTime, params KeyCode[] keysDown)
        {
            Time.deltaTime = deltaTime;
            Input.keysDown = new HashSet<KeyCode>(keysDown);
            components.RemoveAll(component => component.destroyed);
            List<Component> live = new List<Component>(components);
            live.ForEach(component => Call(component, "Update"));
            live.ForEach(component => Call(component, "OnGUI"));
        }

        internal static void Add(Component component)
        {
            components.Add(component);
            Call(component, "Awake");
        }

        // The engine's messages are private methods, so they are found by name.
        private static void Call(Component target, string message)
        {
            target.GetType()
                .GetMethod(message, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
                ?.Invoke(target, null);
        }
    }

    public enum KeyCode
    {
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9
    }

    public static class Input
    {
        internal static HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

        // True in the frame the key went down.
        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    public static class Mathf
    {
        public static int Clamp(int value, int min, int max) => Math.Min(Math.Max(value, min), max);

        public static int Max(int a, int b) => Math.Max(a, b);
    }

    // =====================================================
    // Screen and GUI
    // =====================================================

    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
    }

    public struct Rect
    {
        private readonly string text;

        public Rect(float x, float y, float width, float height)
        {
            text = FormattableString.Invariant($"({x}, {y}, {width}, {height})");
        }

        public override string ToString() => text;
    }

    public static class GUI
    {
        public static void Box(Rect position, string text) => Console.WriteLine("Box   " + position + " " + text);

        public static void Label(Rect position, string text) => Console.WriteLine("Label " + position + " " + text);
    }
}
