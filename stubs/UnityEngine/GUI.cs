// Stands in for the Unity engine: the immediate-mode GUI. Nothing is drawn; every call is
// recorded in Host.Drawn with its rectangle in screen pixels.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }

    public class GUIRecord
    {
        public string Kind; // "Label", "Box", "Button", "Texture" or "Group"
        public string Text;
        public Texture Texture;
        public Rect Rect;
        public override string ToString() => Kind + " " + Rect + " " + (Text ?? Texture?.name);
    }

    public class GUIContent
    {
        public string text;
        public GUIContent() : this("") { }
        public GUIContent(string text) { this.text = text; }
    }

    public class GUIStyle
    {
        public TextAnchor alignment;
        // Ten pixels a character, twenty high.
        public Vector2 CalcSize(GUIContent content) => new Vector2(10 * (content.text ?? "").Length, 20);
    }

    public class GUISkin : Object
    {
        public GUIStyle[] customStyles = new GUIStyle[0];
    }

    public static class GUI
    {
        static GUISkin skinNow, defaultSkin = new GUISkin();
        static readonly Stack<Vector2> groups = new Stack<Vector2>();
        internal static Vector2? click;

        public static GUISkin skin { get => skinNow ?? defaultSkin; set => skinNow = value; }
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        /// <summary>
        /// The colour is stored, but no call here reads it, so records carry no tint. Unity tints
        /// what GUI draws with it.
        /// </summary>
        public static Color color { get; set; } = Color.white;

        // Each OnGUI call starts from the default state.
        internal static void BeginCall()
        {
            skinNow = null;
            matrix = Matrix4x4.identity;
            color = Color.white;
            groups.Clear();
        }
        internal static void EndPass() => click = null;
        internal static void Reset()
        {
            defaultSkin = new GUISkin();
            BeginCall();
            EndPass();
        }

        static Rect Record(string kind, Rect r, string text, Texture texture)
        {
            Vector2 offset = Vector2.zero;
            foreach (Vector2 g in groups) offset += g;
            float x0 = r.x + offset.x, y0 = r.y + offset.y;
            float minX = float.MaxValue, minY = float.MaxValue, maxX = float.MinValue, maxY = float.MinValue;
            foreach (Vector3 corner in new[] { new Vector3(x0, y0, 0), new Vector3(x0 + r.width, y0, 0), new Vector3(x0, y0 + r.height, 0), new Vector3(x0 + r.width, y0 + r.height, 0) })
            {
                Vector3 p = matrix.MultiplyPoint3x4(corner);
                minX = Mathf.Min(minX, p.x); minY = Mathf.Min(minY, p.y);
                maxX = Mathf.Max(maxX, p.x); maxY = Mathf.Max(maxY, p.y);
            }
            var screen = new Rect(minX, minY, maxX - minX, maxY - minY);
            Host.Drawn.Add(new GUIRecord { Kind = kind, Text = text, Texture = texture, Rect = screen });
            return screen;
        }

        public static void Label(Rect position, string text) => Record("Label", position, text, null);
        public static void Label(Rect position, GUIContent content) => Record("Label", position, content.text, null);
        /// <summary>
        /// Every overload here ignores the style, its alignment included. Unity lays out and draws
        /// the text with it.
        /// </summary>
        public static void Label(Rect position, string text, GUIStyle style) => Record("Label", position, text, null);
        public static void Label(Rect position, GUIContent content, GUIStyle style) => Record("Label", position, content.text, null);

        public static void Box(Rect position, string text) => Record("Box", position, text, null);
        public static void Box(Rect position, GUIContent content) => Record("Box", position, content.text, null);
        public static void Box(Rect position, string text, GUIStyle style) => Record("Box", position, text, null);
        public static void Box(Rect position, GUIContent content, GUIStyle style) => Record("Box", position, content.text, null);

        // True once, for the first button that holds the host's click.
        public static bool Button(Rect position, string text) => Button(position, new GUIContent(text), null);
        public static bool Button(Rect position, GUIContent content) => Button(position, content, null);
        public static bool Button(Rect position, string text, GUIStyle style) => Button(position, new GUIContent(text), style);
        public static bool Button(Rect position, GUIContent content, GUIStyle style)
        {
            Rect screen = Record("Button", position, content.text, null);
            if (click == null || !screen.Contains(click.Value)) return false;
            click = null;
            return true;
        }

        public static void DrawTexture(Rect position, Texture image) => Record("Texture", position, null, image);
        /// <summary>
        /// The scale mode is ignored, and the record holds the whole rectangle. Unity fits or crops
        /// the image according to it.
        /// </summary>
        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) => Record("Texture", position, null, image);
        /// <summary>
        /// The texture coordinates are ignored. Unity draws only that part of the image.
        /// </summary>
        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) => Record("Texture", position, null, image);

        // Group offsets add up; a group given a text (even empty) is recorded too.
        public static void BeginGroup(Rect position)
        {
            // Only the offset is kept, so nothing drawn later is clipped to the group. Unity clips
            // the group's contents to its rectangle.
            groups.Push(new Vector2(position.x, position.y));
        }
        public static void BeginGroup(Rect position, string text)
        {
            Record("Group", position, text, null);
            BeginGroup(position);
        }
        public static void EndGroup() => groups.Pop();
    }

    public static class GUIUtility
    {
        public static void RotateAroundPivot(float angle, Vector2 pivot)
        {
            GUI.matrix = Matrix4x4.TRS(pivot, Quaternion.Euler(0, 0, angle), Vector3.one)
                * Matrix4x4.TRS(-(Vector3)pivot, Quaternion.identity, Vector3.one) * GUI.matrix;
        }
    }
}
