// Stand-in for the Unity engine (UnityEngine): the player loop, coroutines, Time, Application, Debug and attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    /// <summary>Host side, stand-in only: steps the frames that the Unity player would run.</summary>
    public static class EngineLoop
    {
        internal static readonly List<Coroutine> Coroutines = new();
        internal static readonly List<Object> PendingDestroy = new();
        internal static event Action Resetting;

        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++)
            {
                Time.time += Time.fixedDeltaTime;
                foreach (MonoBehaviour behaviour in Live())
                {
                    if (!behaviour._started && behaviour.isActiveAndEnabled && behaviour != null)
                    {
                        behaviour._started = true;
                        behaviour.Send("Start");
                    }
                }
                Send("FixedUpdate");
                foreach (Rigidbody body in Object.FindObjectsOfType<Rigidbody>())
                {
                    body.Simulate(Time.fixedDeltaTime);
                }
                Send("Update");
                foreach (Coroutine coroutine in Coroutines.ToArray())
                {
                    coroutine.Advance();
                }
                DestroyPending();
            }
        }

        /// <summary>Empties the scene and the engine's static state between tests.</summary>
        public static void Reset()
        {
            foreach (GameObject go in GameObject.All.ToArray())
            {
                go.DestroyNow();
            }
            PendingDestroy.Clear();
            Coroutines.Clear();
            Physics.Ignored.Clear();
            Time.time = 0f;
            Resetting?.Invoke();
        }

        internal static void DestroyPending()
        {
            while (PendingDestroy.Count > 0)
            {
                Object obj = PendingDestroy[0];
                PendingDestroy.RemoveAt(0);
                if (obj is GameObject go)
                {
                    go.DestroyNow();
                }
                else if (obj is Component component)
                {
                    component.DestroyNow();
                }
                obj._destroyed = true;
            }
        }

        internal static void Send(string message, bool startedOnly = true)
        {
            foreach (MonoBehaviour behaviour in Live())
            {
                if ((behaviour._started || !startedOnly) && behaviour.isActiveAndEnabled)
                {
                    behaviour.Send(message);
                }
            }
        }

        private static MonoBehaviour[] Live() => Object.FindObjectsOfType<MonoBehaviour>().Where(b => b._awoken).ToArray();
    }

    public sealed class Coroutine : YieldInstruction
    {
        private readonly Stack<IEnumerator> _stack = new();
        private float _resumeTime;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            Routine = routine;
            _stack.Push(routine);
        }

        internal MonoBehaviour Owner { get; }
        internal IEnumerator Routine { get; }
        internal bool Done => _stack.Count == 0;

        internal void Advance()
        {
            if (Owner == null || !Owner.gameObject.activeInHierarchy)
            {
                EngineLoop.Coroutines.Remove(this);
                return;
            }
            if (Time.time + 1e-4f < _resumeTime || _stack.Count > 0 && _stack.Peek().Current is Coroutine { Done: false })
            {
                return;
            }
            while (_stack.Count > 0)
            {
                IEnumerator top = _stack.Peek();
                if (!top.MoveNext())
                {
                    _stack.Pop();
                    continue;
                }
                if (top.Current is IEnumerator nested)
                {
                    _stack.Push(nested);
                    continue;
                }
                if (top.Current is WaitForSeconds wait)
                {
                    _resumeTime = Time.time + wait.Seconds;
                }
                return;
            }
            EngineLoop.Coroutines.Remove(this);
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds) => Seconds = seconds;
    }

    /// <summary>Nothing scales time here, so real time passes with the frames.</summary>
    public sealed class WaitForSecondsRealtime : IEnumerator
    {
        private readonly float _end;

        public WaitForSecondsRealtime(float time) => _end = Time.time + time;

        public object Current => null;
        public bool MoveNext() => Time.time + 1e-4f < _end;
        public void Reset()
        {
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        /// <summary>
        /// Every stepped frame lasts exactly 0.02 s and runs one FixedUpdate, and fixedDeltaTime
        /// cannot be changed; in Unity deltaTime varies, fixedDeltaTime is settable, and a frame
        /// may run zero or several fixed steps.
        /// </summary>
        public static float deltaTime => fixedDeltaTime;
        public static float fixedDeltaTime => 0.02f;
    }

    public static class Application
    {
        private static string _persistentDataPath = Path.Combine(Path.GetTempPath(), "Program");

        /// <summary>
        /// Always false, whereas Unity reports true when running in the editor.
        /// </summary>
        public static bool isEditor => false;
        /// <summary>
        /// Only stored; it changes nothing here, while Unity caps the frame rate with it.
        /// </summary>
        public static int targetFrameRate { get; set; } = -1;

        /// <summary>Settable on the host side, so that a run keeps its saved data where it chooses.</summary>
        public static string persistentDataPath
        {
            get => _persistentDataPath;
            set => _persistentDataPath = value;
        }

        /// <summary>
        /// Only sends OnApplicationQuit, to unstarted behaviours as well, and nothing exits, unlike
        /// Unity's player, which then closes.
        /// </summary>
        public static void Quit() => EngineLoop.Send("OnApplicationQuit", false);
    }

    public static class Debug
    {
        /// <summary>
        /// The context is ignored; Unity uses it to link the log entry to that object.
        /// </summary>
        public static void Log(object message, Object context = null) => Console.WriteLine(message);
        public static void LogError(object message, Object context = null) => Console.WriteLine($"[Error] {message}");
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class PropertyAttribute : Attribute
    {
    }

    public sealed class RangeAttribute : PropertyAttribute
    {
        /// <summary>
        /// min and max are dropped; Unity's RangeAttribute keeps them as fields.
        /// </summary>
        public RangeAttribute(float min, float max)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public RequireComponent(Type type, Type type2 = null) => Types = new[] { type, type2 };

        internal Type[] Types { get; }
    }

    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
        public int order { get; set; }
    }

    public sealed class ExecuteInEditMode : Attribute
    {
    }

    public sealed class ContextMenu : Attribute
    {
        public ContextMenu(string itemName)
        {
        }
    }
}
