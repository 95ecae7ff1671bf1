// Stand-in for Unity's runtime basics: Time, Application, Debug, coroutine yield types, attributes, UnityAction.
using System;

namespace UnityEngine
{
    public static class Time
    {
        public const float FrameSeconds = 1f / 60f;
        private static float _timeScale = 1f;

        public static float timeScale
        {
            get => _timeScale;
            set => _timeScale = Mathf.Max(0f, value);
        }

        public static float unscaledDeltaTime { get; internal set; } = FrameSeconds;

        public static float deltaTime { get; internal set; } = FrameSeconds;

        public static float time { get; internal set; }

        public static float unscaledTime { get; internal set; }

        public static int frameCount { get; internal set; }

        /// <summary>
        /// Each call advances exactly one 1/60 s frame, so time here is simulated; Unity's
        /// deltaTime measures the real interval between frames.
        /// </summary>
        internal static void Advance()
        {
            frameCount++;
            unscaledDeltaTime = FrameSeconds;
            deltaTime = FrameSeconds * _timeScale;
            time += deltaTime;
            unscaledTime += unscaledDeltaTime;
        }

        internal static void Reset()
        {
            _timeScale = 1f;
            unscaledDeltaTime = deltaTime = FrameSeconds;
            time = unscaledTime = 0f;
            frameCount = 0;
        }
    }

    public static class Application
    {
        /// <summary>
        /// Fixed at true here; in Unity it is false in the Editor outside Play mode.
        /// </summary>
        public static bool isPlaying => true;

        internal static bool QuitRequested;

        /// <summary>
        /// Only raises a flag here; Unity's Quit shuts down the running player.
        /// </summary>
        public static void Quit()
        {
            QuitRequested = true;
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Write("Log", message);

        /// <summary>
        /// The context is ignored here and in the other overloads; Unity uses it to highlight that
        /// object from the Console.
        /// </summary>
        public static void Log(object message, Object context) => Write("Log", message);

        public static void LogWarning(object message) => Write("Warning", message);

        public static void LogWarning(object message, Object context) => Write("Warning", message);

        public static void LogError(object message) => Write("Error", message);

        public static void LogError(object message, Object context) => Write("Error", message);

        public static void LogException(Exception exception) => Write("Exception", exception);

        // Lines are drawn by the renderer, which the stand-in does not have.
        public static void DrawLine(Vector3 start, Vector3 end, Color color)
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration)
        {
        }

        private static void Write(string level, object message)
        {
            Console.Out.WriteLine($"[{level}] {message}");
            Console.Out.Flush();
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour Owner;
        internal readonly System.Collections.Generic.Stack<System.Collections.IEnumerator> Stack = new System.Collections.Generic.Stack<System.Collections.IEnumerator>();
        internal int StartFrame;
        internal float ResumeTime;
        internal object WaitingFor;
        internal bool Done;

        internal Coroutine(MonoBehaviour owner, System.Collections.IEnumerator routine)
        {
            Owner = owner;
            Stack.Push(routine);
        }
    }

    public enum RuntimeInitializeLoadType
    {
        AfterSceneLoad = 0,
        BeforeSceneLoad = 1,
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeOnLoadMethodAttribute()
        {
        }

        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType)
        {
            this.loadType = loadType;
        }

        public RuntimeInitializeLoadType loadType { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DefaultExecutionOrderAttribute : Attribute
    {
        public DefaultExecutionOrderAttribute(int order)
        {
            this.order = order;
        }

        public int order { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DisallowMultipleComponent : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeReference : Attribute
    {
    }

    /// <summary>
    /// The argument is discarded here and in the Tooltip, Min, Range and TextArea attributes below,
    /// while Unity keeps it in public fields for the Inspector.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class MinAttribute : Attribute
    {
        public MinAttribute(float min)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TextAreaAttribute : Attribute
    {
        public TextAreaAttribute(int minLines, int maxLines)
        {
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}
