// Stand-in for the Unity engine (UnityEngine, UnityEngine.TextCore, UnityEngine.UI). Plain: it
// renders nothing. AddComponent calls the component's Awake as Unity does, and LoadImage really
// decodes PNG data, through the StbImageSharp package.
using System;
using System.Collections.Generic;
using System.Reflection;
using StbImageSharp;

namespace UnityEngine
{
    public class Object
    {
        public string name { get; set; }

        /// <summary>
        /// Nothing native stands behind these objects, so there is nothing to free.
        /// </summary>
        public static void Destroy(Object obj)
        {
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return Activator.CreateInstance<T>();
        }
    }

    public class MonoBehaviour : Object
    {
    }

    public class GameObject : Object
    {
        public GameObject(string name)
        {
            this.name = name;
        }

        public T AddComponent<T>() where T : MonoBehaviour, new()
        {
            T component = new T();
            MethodInfo awake = typeof(T).GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            awake?.Invoke(component, null);
            return component;
        }
    }

    public enum TextureFormat
    {
        RGBA32 = 4
    }

    public enum FilterMode
    {
        Point,
        Bilinear,
        Trilinear
    }

    public enum TextureWrapMode
    {
        Repeat,
        Clamp
    }

    public struct Color32
    {
        public byte r;
        public byte g;
        public byte b;
        public byte a;

        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        private Color32[] pixels;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            SetSize(width, height);
        }

        internal void SetSize(int newWidth, int newHeight)
        {
            width = newWidth;
            height = newHeight;
            pixels = new Color32[newWidth * newHeight];
        }

        /// <summary>
        /// Unity's order: the bottom row first, each row from left to right.
        /// </summary>
        public Color32[] GetPixels32()
        {
            return (Color32[])pixels.Clone();
        }

        internal void SetPixel(int x, int y, Color32 color)
        {
            pixels[y * width + x] = color;
        }
    }

    public static class ImageConversion
    {
        /// <summary>
        /// Replaces the texture's size and pixels with the decoded image; false when the data is
        /// no image that can be decoded.
        /// </summary>
        public static bool LoadImage(Texture2D tex, byte[] data, bool markNonReadable)
        {
            ImageResult image;

            try
            {
                image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }

            tex.SetSize(image.Width, image.Height);

            for (int row = 0; row < image.Height; row++)
            {
                for (int x = 0; x < image.Width; x++)
                {
                    int i = (row * image.Width + x) * 4;
                    // The decoder gives the top row first; Unity keeps the bottom row first.
                    tex.SetPixel(x, image.Height - 1 - row, new Color32(image.Data[i], image.Data[i + 1], image.Data[i + 2], image.Data[i + 3]));
                }
            }

            return true;
        }
    }

    public static class Mathf
    {
        public static int Min(int a, int b) => a < b ? a : b;

        public static int Max(int a, int b) => a > b ? a : b;
    }

    public class Shader : Object
    {
        /// <summary>
        /// Every shader is there, as the game ships TextMeshPro's; a shader compiles nothing here.
        /// </summary>
        public static Shader Find(string name)
        {
            return new Shader { name = name };
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<int, Texture> textures = new Dictionary<int, Texture>();

        public Material(Shader shader)
        {
        }

        public void SetTexture(int nameID, Texture value)
        {
            textures[nameID] = value;
        }
    }
}

namespace UnityEngine.TextCore
{
    public struct GlyphRect
    {
        public GlyphRect(int x, int y, int width, int height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public int x { get; }
        public int y { get; }
        public int width { get; }
        public int height { get; }
    }

    /// <summary>
    /// Only a renderer lays glyphs out by these, and nothing is drawn here.
    /// </summary>
    public struct GlyphMetrics
    {
        public GlyphMetrics(float width, float height, float bearingX, float bearingY, float advance)
        {
        }
    }
}

namespace UnityEngine.UI
{
    /// <summary>
    /// Nothing is drawn, so marking the graphic for a redraw does nothing.
    /// </summary>
    public class Graphic : MonoBehaviour
    {
        public virtual void SetVerticesDirty()
        {
        }

        public virtual void SetLayoutDirty()
        {
        }
    }
}
