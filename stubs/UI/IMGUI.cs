// Stand-in for Unity's immediate-mode GUI (GUI, GUILayout, GUIStyle...): nothing is drawn, the text of each label
// drawn in the frame is recorded for the player.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public class RectOffset
    {
        public RectOffset()
        {
        }

        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }

        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
    }

    public class GUIContent
    {
        /// <summary>
        /// A new instance on each read here; Unity's GUIContent.none is one shared static instance.
        /// </summary>
        public static GUIContent none => new GUIContent();

        public GUIContent()
        {
        }

        public GUIContent(string text)
        {
            this.text = text;
        }

        public string text { get; set; } = "";
    }

    public class GUIStyle
    {
        public GUIStyle()
        {
        }

        public GUIStyle(GUIStyle other)
        {
            alignment = other.alignment;
            padding = new RectOffset(other.padding.left, other.padding.right, other.padding.top, other.padding.bottom);
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
        }

        public TextAnchor alignment { get; set; }
        public RectOffset padding { get; set; } = new RectOffset();
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
    }

    public class GUISkin
    {
        public GUIStyle box { get; set; } = new GUIStyle();
        public GUIStyle label { get; set; } = new GUIStyle();
    }

    public static class GUI
    {
        public static GUISkin skin { get; set; } = new GUISkin();

        public static void Box(Rect position, GUIContent content, GUIStyle style)
        {
            if (!string.IsNullOrEmpty(content?.text))
            {
                GuiHost.Record(content.text);
            }
        }
    }

    public static class GUILayout
    {
        /// <summary>
        /// Does nothing, so layout calls are not placed or clipped within the area as in Unity.
        /// </summary>
        public static void BeginArea(Rect screenRect)
        {
        }

        public static void Label(string text, GUIStyle style)
        {
            GuiHost.Record(text);
        }

        public static void EndArea()
        {
        }
    }

    // The player's side: BeginFrame before the OnGUI phase, Labels after it.
    internal static class GuiHost
    {
        private static readonly List<string> _labels = new List<string>();

        internal static IReadOnlyList<string> Labels => _labels;

        internal static void BeginFrame()
        {
            _labels.Clear();
        }

        internal static void Record(string text)
        {
            _labels.Add(text ?? "");
        }
    }
}
