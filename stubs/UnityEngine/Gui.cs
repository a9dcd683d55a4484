// A stand-in for the Unity engine, written for this project: immediate-mode GUI. Nothing is
// painted; each label drawn in a Repaint is recorded with its screen rectangle for the host.
namespace UnityEngine
{
    public enum EventType { MouseDown, Repaint, Layout, Used }
    public enum TextAnchor { UpperLeft, MiddleLeft, MiddleCenter, MiddleRight }
    public enum FontStyle { Normal, Bold }
    public enum TextClipping { Overflow, Clip }

    public sealed class Event
    {
        internal Vector2 screenPosition;
        public static Event current { get; internal set; } = new Event { type = EventType.Layout };
        public EventType type { get; set; }
        /// <summary>The pointer in GUI space: screen pixels from the top left through GUI.matrix.</summary>
        public Vector2 mousePosition => GUI.matrix.InverseMultiplyPoint(screenPosition);
        public void Use() => type = EventType.Used;
    }

    public class Texture : Object { }

    public sealed class Texture2D : Texture
    {
        public static Texture2D whiteTexture { get; } = new Texture2D { name = "white" };
    }

    public sealed class GUIStyleState
    {
        public Color textColor { get; set; }
    }

    public sealed class GUIStyle
    {
        public static GUIStyle none { get; } = new GUIStyle();
        public GUIStyleState normal { get; } = new GUIStyleState();
        public int fontSize { get; set; }
        public FontStyle fontStyle { get; set; }
        public TextAnchor alignment { get; set; }
        public bool wordWrap { get; set; }
        public TextClipping clipping { get; set; }

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            normal.textColor = other.normal.textColor;
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            alignment = other.alignment;
            wordWrap = other.wordWrap;
            clipping = other.clipping;
        }
    }

    public sealed class GUIContent
    {
        public static GUIContent none { get; } = new GUIContent();
    }

    public sealed class GUISkin
    {
        public GUIStyle label { get; } = new GUIStyle { normal = { textColor = Color.white } };
    }

    public static class GUI
    {
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static Color color { get; set; } = Color.white;
        public static Color contentColor { get; set; } = Color.white;
        public static GUISkin skin { get; } = new GUISkin();

        public static void Label(Rect position, string text, GUIStyle style)
        {
            if (Event.current.type != EventType.Repaint) return;
            Vector2 min = matrix.MultiplyPoint(new Vector2(position.xMin, position.yMin)), max = matrix.MultiplyPoint(new Vector2(position.xMax, position.yMax));
            StandIn.labels.Add(new StandIn.Label(Rect.MinMaxRect(min.x, min.y, max.x, max.y), text));
        }

        /// <summary>
        /// Draws nothing, where Unity's GUI.DrawTexture paints the texture into the rectangle
        /// during Repaint. A texture leaves no trace among StandIn's labels.
        /// </summary>
        public static void DrawTexture(Rect position, Texture image) { }

        /// <summary>True when a click lands inside the button; the click is then used up.</summary>
        public static bool Button(Rect position, GUIContent content, GUIStyle style)
        {
            // Here the click counts on MouseDown itself, whereas Unity's GUI.Button reports it
            // when the mouse is released over the button it was pressed on.
            if (Event.current.type != EventType.MouseDown || !position.Contains(Event.current.mousePosition)) return false;
            Event.current.Use();
            return true;
        }
    }
}
