// Stand-in for the Unity engine: the frame loop with a fixed time step, Time, coroutines and Debug.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }

        public static float deltaTime { get; internal set; }

        public static float fixedTime { get; internal set; }

        public static int frameCount { get; internal set; }
    }

    /// <summary>
    /// Plays the engine's part each frame: Start before a behaviour's first Update, Update, coroutines,
    /// LateUpdate, then end-of-frame waits and the destroys asked for. Time moves by a fixed step.
    /// </summary>
    public static class EngineLoop
    {
        public const float FrameTime = 1f / 30f;

        internal static readonly List<Behaviour> Behaviours = new List<Behaviour>();
        private static readonly List<KeyValuePair<Object, float>> PendingDestroys = new List<KeyValuePair<Object, float>>();

        internal static void ScheduleDestroy(Object obj, float when)
        {
            PendingDestroys.Add(new KeyValuePair<Object, float>(obj, when));
        }

        /// <summary>Runs one frame.</summary>
        public static void Step()
        {
            Time.frameCount++;
            Time.deltaTime = FrameTime;
            Time.time += FrameTime;
            Time.fixedTime = Time.time;

            var behaviours = Behaviours.OfType<MonoBehaviour>().ToArray();
            foreach (var b in behaviours.Where(Live))
            {
                if (!b.started)
                {
                    b.started = true;
                    b.CallMessage("Start");
                }
            }

            foreach (var b in behaviours.Where(Live))
            {
                // FixedUpdate runs exactly once per frame here and fixedTime equals time, where
                // Unity runs it zero or more times per frame on its own fixed step.
                b.CallMessage("FixedUpdate");
            }

            foreach (var b in behaviours.Where(Live))
            {
                if (b.started)
                {
                    b.CallMessage("Update");
                }
            }

            foreach (var b in behaviours.Where(b => !b.destroyed))
            {
                foreach (var c in b.Coroutines.ToArray())
                {
                    if (!c.WaitsForEndOfFrame)
                    {
                        c.Step();
                    }
                }
            }

            foreach (var b in behaviours.Where(Live))
            {
                b.CallMessage("LateUpdate");
            }

            foreach (var b in behaviours.Where(b => !b.destroyed))
            {
                foreach (var c in b.Coroutines.ToArray())
                {
                    if (c.WaitsForEndOfFrame)
                    {
                        c.Step();
                    }
                }
            }

            foreach (var due in PendingDestroys.Where(d => d.Value <= Time.time).ToArray())
            {
                PendingDestroys.Remove(due);
                Object.DestroyImmediate(due.Key);
            }
        }

        private static bool Live(MonoBehaviour b)
        {
            return !b.destroyed && b.isActiveAndEnabled;
        }

        /// <summary>Runs frames for the given game seconds.</summary>
        public static void Run(float seconds)
        {
            var frames = (int)Math.Ceiling(seconds / FrameTime);
            for (var i = 0; i < frames; i++)
            {
                Step();
            }
        }

        /// <summary>Runs frames until the condition holds or the game seconds run out; tells whether it holds.</summary>
        public static bool RunUntil(Func<bool> condition, float seconds)
        {
            var frames = (int)Math.Ceiling(seconds / FrameTime);
            for (var i = 0; i < frames && !condition(); i++)
            {
                Step();
            }

            return condition();
        }

        /// <summary>Sends OnApplicationQuit to the live behaviours, as the engine does when the player closes.</summary>
        public static void Quit()
        {
            foreach (var b in Behaviours.OfType<MonoBehaviour>().Where(b => !b.destroyed).ToArray())
            {
                b.CallMessage("OnApplicationQuit");
            }
        }

        /// <summary>Destroys every object, as the engine does between two plays.</summary>
        public static void Reset()
        {
            foreach (var go in GameObject.All.Where(g => g.transform.parent == null).ToArray())
            {
                Object.DestroyImmediate(go);
            }

            GameObject.All.Clear();
            Behaviours.Clear();
            PendingDestroys.Clear();
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public void Reset()
        {
        }
    }

    public class AsyncOperation
    {
        /// <summary>
        /// Every operation is already done here, so a coroutine yielding one resumes in the next
        /// frame; Unity's completes only when the loading finishes.
        /// </summary>
        public virtual bool isDone { get; internal set; } = true;
    }

    /// <summary>A running coroutine: a stack of enumerators, and what its top one waits for.</summary>
    public sealed class Coroutine
    {
        private readonly MonoBehaviour owner;
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private object waitingOn;
        private float resumeAt;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            Routine = routine;
            MethodName = routine?.GetType().Name.Split('>')[0].TrimStart('<');
            if (routine != null)
            {
                stack.Push(routine);
            }
        }

        internal IEnumerator Routine { get; }

        internal string MethodName { get; }

        internal bool Done => stack.Count == 0;

        internal bool WaitsForEndOfFrame => waitingOn is WaitForEndOfFrame;

        internal void Stop()
        {
            stack.Clear();
        }

        private bool Waiting()
        {
            switch (waitingOn)
            {
                case WaitForSeconds _:
                    return Time.time < resumeAt;
                case Coroutine c:
                    return !c.Done;
                case AsyncOperation op:
                    return !op.isDone;
                case CustomYieldInstruction custom:
                    return custom.keepWaiting;
                default:
                    return false;
            }
        }

        /// <summary>Resumes the coroutine unless what it waits for is still pending.</summary>
        internal void Step()
        {
            if (Done || Waiting())
            {
                return;
            }

            waitingOn = null;
            while (stack.Count > 0)
            {
                var top = stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    stack.Clear();
                    break;
                }

                if (!moved)
                {
                    stack.Pop();
                    continue;
                }

                var current = top.Current;
                if (current is IEnumerator nested && !(current is CustomYieldInstruction))
                {
                    stack.Push(nested);
                    continue;
                }

                waitingOn = current;
                if (current is WaitForSeconds wait)
                {
                    resumeAt = Time.time + wait.Seconds;
                }

                return;
            }

            owner.Coroutines.Remove(this);
        }
    }

    /// <summary>
    /// The numeric values differ from Unity's, where Error is 0, Log is 3 and Exception is 4, so
    /// casting a LogType to int gives other numbers here.
    /// </summary>
    public enum LogType
    {
        Error,
        Log,
        Exception
    }

    public static partial class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        internal static void Log(string message, string stackTrace, LogType type)
        {
            Console.WriteLine(type == LogType.Log ? message : type + ": " + message);
            logMessageReceived?.Invoke(message, stackTrace, type);
        }
    }

    public static class Debug
    {
        /// <summary>
        /// A null message prints an empty line here, while Unity prints "Null".
        /// </summary>
        public static void Log(object message)
        {
            Application.Log(message?.ToString(), "", LogType.Log);
        }

        public static void LogError(object message)
        {
            Application.Log(message?.ToString(), Environment.StackTrace, LogType.Error);
        }

        public static void LogException(Exception exception)
        {
            Application.Log(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception);
        }
    }
}
