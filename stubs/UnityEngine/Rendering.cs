// Stand-in for Unity's renderers, materials, textures, sprites and particle settings: plain data
// that nothing draws. LineRenderer keeps its positions; LoadImage reads a PNG's size from its header.
using System;

namespace UnityEngine
{
    public enum TextureFormat { RGBA32 }

    public enum TextureWrapMode { Clamp }

    public enum FilterMode { Bilinear }

    public enum LineAlignment { View }

    public enum LineTextureMode { Stretch }

    public class Shader : Object
    {
        public static Shader Find(string name)
        {
            // Only "Sprites/Default" is found here. Unity finds any shader included in the build
            // and gives null only for one it lacks.
            return name == "Sprites/Default" ? new Shader { name = name } : null;
        }
    }

    public class Texture : Object
    {
        public int width;
        public int height;
        public TextureWrapMode wrapMode;
        public FilterMode filterMode;
    }

    public class Texture2D : Texture
    {
        private static Texture2D white;
        private Color[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        public static Texture2D whiteTexture
        {
            get
            {
                if (white == null)
                {
                    white = new Texture2D(4, 4);
                    for (int i = 0; i < white.pixels.Length; i++)
                        white.pixels[i] = Color.white;
                }
                return white;
            }
        }

        public void SetPixel(int x, int y, Color color) => pixels[y * width + x] = color;

        public void SetPixels(Color[] colors) => pixels = (Color[])colors.Clone();

        /// <summary>
        /// Does nothing here. In Unity, Apply uploads the pixel changes to the GPU.
        /// </summary>
        public void Apply()
        {
        }

        internal void Resize(int newWidth, int newHeight)
        {
            width = newWidth;
            height = newHeight;
            pixels = new Color[newWidth * newHeight];
        }
    }

    public static class ImageConversion
    {
        private static readonly byte[] PngSignature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        /// <summary>Takes a PNG's width and height from its IHDR header; false for anything that is not a PNG.</summary>
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            if (tex == null || data == null || data.Length < 24)
                return false;
            for (int i = 0; i < PngSignature.Length; i++)
            {
                if (data[i] != PngSignature[i])
                    return false;
            }
            if (data[12] != 'I' || data[13] != 'H' || data[14] != 'D' || data[15] != 'R')
                return false;
            int width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            int height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            if (width <= 0 || height <= 0)
                return false;
            tex.Resize(width, height);
            return true;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return Create(texture, rect, pivot, 100f);
        }

        /// <summary>
        /// The pivot and pixelsPerUnit are dropped here, while Unity uses them to place and scale
        /// the sprite.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite { texture = texture, rect = rect };
        }
    }

    public class Material : Object
    {
        public Shader shader;
        public Texture mainTexture;
        public Color color = Color.white;
        public int renderQueue = 3000;

        public Material(Shader shader)
        {
            this.shader = shader;
        }
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    public class Gradient
    {
        public GradientColorKey[] colorKeys = new GradientColorKey[0];
        public GradientAlphaKey[] alphaKeys = new GradientAlphaKey[0];

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }
    }

    public struct Keyframe
    {
        public float time;
        public float value;

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
        }
    }

    public class AnimationCurve
    {
        public Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material material;
        public Material sharedMaterial;
        public int sortingOrder;
        public int sortingLayerID;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] positions = new Vector3[2];

        public bool useWorldSpace = true;
        public float startWidth = 1f;
        public float endWidth = 1f;
        public Color startColor = Color.white;
        public Color endColor = Color.white;
        public int numCapVertices;
        public int numCornerVertices;

        public int positionCount
        {
            get => positions.Length;
            set => Array.Resize(ref positions, Math.Max(0, value));
        }

        public void SetPosition(int index, Vector3 position) => positions[index] = position;

        public Vector3 GetPosition(int index) => positions[index];
    }

    public class TrailRenderer : Renderer
    {
        public float time = 5f;
        public float startWidth = 1f;
        public float endWidth = 1f;
        public float minVertexDistance = 0.1f;
        public int numCapVertices;
        public int numCornerVertices;
        public LineAlignment alignment;
        public LineTextureMode textureMode;
        public bool autodestruct;
        public bool emitting = true;
        public Gradient colorGradient = new Gradient();

        /// <summary>
        /// Empty here, as this renderer keeps no trail points. Unity's Clear removes the trail's
        /// points.
        /// </summary>
        public void Clear()
        {
        }
    }
}
