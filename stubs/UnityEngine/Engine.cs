// Stand-in for the Unity engine, which can't be had here: objects, components, the player loop and
// coroutines, only as far as the game's scripts call them. The host runs frames with PlayerLoop.RunFrame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace UnityEngine
{
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    }

    public class AnimationCurve
    {
        private float timeStart, valueStart, timeEnd, valueEnd;

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
            new AnimationCurve { timeStart = timeStart, valueStart = valueStart, timeEnd = timeEnd, valueEnd = valueEnd };

        public float Evaluate(float time)
        {
            float t = Math.Clamp((time - timeStart) / (timeEnd - timeStart), 0f, 1f);
            return valueStart + (valueEnd - valueStart) * t;
        }
    }

    public class Transform
    {
        public Vector3 localPosition;
    }

    public class GameObject
    {
        public Transform transform = new Transform();

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            if (component is MonoBehaviour behaviour) {
                PlayerLoop.behaviours.Add(behaviour);
                behaviour.Call("Awake");
            }
            return component;
        }
    }

    public class Component
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
    }

    public class MonoBehaviour : Component
    {
        /// <summary>
        /// A plain field here: setting it calls no OnEnable or OnDisable, unlike Unity's enabled
        /// property.
        /// </summary>
        public bool enabled = true;
        internal bool started;

        /// <summary>
        /// A Start that returns IEnumerator is only called here and its enumerator dropped, so its
        /// body never runs, while Unity runs it as a coroutine.
        /// </summary>
        internal void Call(string methodName) =>
            GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(this, null);

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(routine);
            coroutine.Step();
            if (!coroutine.done) { PlayerLoop.coroutines.Add(coroutine); }
            return coroutine;
        }

        public void Invoke(string methodName, float time) => PlayerLoop.invokes.Add((Time.time + time, this, methodName));
    }

    public sealed class Coroutine
    {
        private readonly IEnumerator routine;
        internal bool done;

        internal Coroutine(IEnumerator routine) { this.routine = routine; }

        // A yielded Coroutine holds this one until it ends; any other value waits one frame.
        internal void Step()
        {
            // Unity waits on a yielded WWW until it is done and on WaitForSeconds until the time
            // passes; here both resume after one frame.
            if (routine.Current is Coroutine inner && !inner.done) { return; }
            done = !routine.MoveNext();
        }
    }

    public static class PlayerLoop
    {
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<(float time, MonoBehaviour target, string methodName)> invokes = new List<(float, MonoBehaviour, string)>();
        private static readonly Stopwatch clock = Stopwatch.StartNew();

        public static bool pending => coroutines.Count > 0 || invokes.Count > 0;

        // Drops the running scene's objects.
        public static void Clear()
        {
            behaviours.Clear();
            coroutines.Clear();
            invokes.Clear();
        }

        public static void RunFrame()
        {
            Time.time = (float)clock.Elapsed.TotalSeconds;
            Input.NextFrame();
            var resumed = coroutines.ToArray();
            foreach (var behaviour in behaviours.ToArray()) {
                if (!behaviour.enabled) { continue; }
                if (!behaviour.started) {
                    behaviour.started = true;
                    behaviour.Call("Start");
                }
                behaviour.Call("Update");
            }
            foreach (var coroutine in resumed) { coroutine.Step(); }
            coroutines.RemoveAll(coroutine => coroutine.done);
            foreach (var invoke in invokes.ToArray()) {
                if (invoke.time > Time.time) { continue; }
                invokes.Remove(invoke);
                invoke.target.Call(invoke.methodName);
            }
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
    }

    public enum KeyCode { Mouse0 = 323 }

    public static class Input
    {
        private static KeyCode? reported, released;

        public static bool GetKeyUp(KeyCode key) => released == key;

        // GetKeyUp sees a reported release in the next frame only.
        public static void ReportKeyUp(KeyCode key) { reported = key; }

        internal static void NextFrame()
        {
            released = reported;
            reported = null;
        }
    }
}
