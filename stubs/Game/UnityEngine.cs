// Stand-in for UnityEngine, the game engine that hosts Risk of Rain 2: only what DropItemAddition,
// stubs/Dropitem and the example use, plain C# with Unity's object lifetime (Awake, OnDestroy, == null).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        private bool _destroyed;

        public static implicit operator bool(Object obj) => !(obj is null) && !obj._destroyed;

        // As in Unity, a destroyed object equals null.
        public static bool operator ==(Object a, Object b) => a ? ReferenceEquals(a, b) : !b;
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object obj && this == obj;
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// Destroys at once and calls OnDestroy during this call, unlike Unity, which defers
        /// destruction until after the current frame's update loop.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject gameObject)
                gameObject.components.ForEach(Destroy);
            else
                SendMessage(obj, "OnDestroy");
            obj._destroyed = true;
        }

        internal static void SendMessage(object target, string methodName) =>
            target.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(target, null);
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        /// <summary>
        /// A new GameObject gets no Transform in this stub, unlike Unity, which always adds one.
        /// </summary>
        public GameObject(string name) => this.name = name;

        public Component AddComponent(Type componentType)
        {
            var component = (Component)Activator.CreateInstance(componentType, true);
            component.gameObject = this;
            components.Add(component);
            SendMessage(component, "Awake");
            return component;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
    }

    public class Component : Object
    {
        public GameObject gameObject;
    }

    public class MonoBehaviour : Component
    {
    }

    public class Transform : Component
    {
        public Vector3 position;
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 up => new Vector3(0f, 1f, 0f);

        public Vector3 normalized
        {
            get
            {
                float length = MathF.Sqrt(x * x + y * y + z * z);
                return length > 1E-05f ? this * (1f / length) : new Vector3();
            }
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

        public override string ToString() => $"({x:F1}, {y:F1}, {z:F1})";
    }

    public struct Color
    {
        /// <summary>
        /// This stub has no alpha channel, unlike Unity's Color, which also has a.
        /// </summary>
        public float r, g, b;

        public Color(float r, float g, float b)
        {
            this.r = r;
            this.g = g;
            this.b = b;
        }
    }
}
