// Stand-in for the Unity engine's IMGUI and textures: nothing is drawn, but what OnGUI drew in the
// current frame is kept (textures with rect and colour, labels with text) for the host to read.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class GUI
    {
        public sealed class Drawn
        {
            public Rect rect;
            public Color color;
            public Texture texture;
            public string text;
        }

        /// <summary>What was drawn this frame, in order; the frame loop clears it before OnGUI.</summary>
        public static readonly List<Drawn> drawn = new List<Drawn>();

        public static Color color { get; set; } = Color.white;
        public static GUISkin skin { get; } = new GUISkin();

        public static void DrawTexture(Rect position, Texture image) =>
            drawn.Add(new Drawn { rect = position, color = color, texture = image });

        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords, bool alphaBlend) =>
            DrawTexture(position, image);

        public static void Label(Rect position, string text, GUIStyle style) =>
            drawn.Add(new Drawn { rect = position, color = color, text = text });
    }

    public static class GUIUtility
    {
        // Nothing is rendered, so the rotation of later draws is not kept.
        public static void RotateAroundPivot(float angle, Vector2 pivotPoint) { }
    }

    public sealed class GUISkin
    {
        public GUIStyle label = new GUIStyle();
    }

    public sealed class GUIStyleState
    {
        public Color textColor;
    }

    public sealed class GUIStyle
    {
        public TextAnchor alignment;
        public int fontSize;
        public FontStyle fontStyle;
        public GUIStyleState normal = new GUIStyleState();

        public GUIStyle() { }

        public GUIStyle(GUIStyle other)
        {
            alignment = other.alignment;
            fontSize = other.fontSize;
            fontStyle = other.fontStyle;
            normal.textColor = other.normal.textColor;
        }
    }

    public enum TextAnchor { UpperLeft, MiddleCenter }
    public enum FontStyle { Normal, Bold }
    public enum TextureFormat { RGBA32 = 4 }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }

        // Nothing is rendered, so pixels are not kept and there is no GPU copy to upload to.
        public void SetPixel(int x, int y, Color color) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect textureRect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
            new Sprite { texture = texture, textureRect = rect };
    }
}
