// Stands in for Android.Graphics and Android.Graphics.Drawables of Mono.Android: colours, bitmaps that
// know their size (read from a PNG header), and canvas, paint, matrix and drawables that draw nothing.
using System;
using System.IO;
using Android.Content.Res;

namespace Android.Graphics
{
    public partial struct Color
    {
        private readonly int argb;

        public Color(int argb)
        {
            this.argb = argb;
        }

        public static Color Black => new Color(unchecked((int)0xFF000000));

        public static Color Transparent => new Color(0);

        public static Color LightGray => new Color(unchecked((int)0xFFD3D3D3));

        public byte A => (byte)(argb >> 24);

        public byte R => (byte)(argb >> 16);

        public byte G => (byte)(argb >> 8);

        public byte B => (byte)argb;

        /// <summary>#RRGGBB or #AARRGGBB.</summary>
        public static Color ParseColor(string colorString)
        {
            return new Color(StandIn.Res.ParseColor(colorString));
        }

        public int ToArgb()
        {
            return argb;
        }

        public static implicit operator int(Color color)
        {
            return color.argb;
        }
    }

    public partial class Bitmap : Java.Lang.Object
    {
        internal Bitmap(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }

        public int Height { get; }

        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            return new Bitmap(width, height);
        }

        /// <summary>
        /// This stub ignores the source pixels and the x and y offsets and makes no bounds check,
        /// whereas Android copies that region of the source and throws when the region lies outside
        /// it.
        /// </summary>
        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height)
        {
            return new Bitmap(width, height);
        }

        public sealed partial class Config : Java.Lang.Object
        {
            public static readonly Config Argb8888 = new Config();

            private Config()
            {
            }
        }
    }

    /// <summary>Decodes only the size: a PNG's from its header, anything else non-empty as 1x1; nothing gives null.</summary>
    public static partial class BitmapFactory
    {
        /// <summary>
        /// Android returns null for bytes it cannot decode, whereas this stub returns null only for
        /// null or empty input.
        /// </summary>
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            if (data == null || length <= 0)
            {
                return null;
            }
            var png = length >= 24 && data[offset + 1] == 'P' && data[offset + 2] == 'N' && data[offset + 3] == 'G';
            return png ? new Bitmap(BigEndian(data, offset + 16), BigEndian(data, offset + 20)) : new Bitmap(1, 1);
        }

        public static Bitmap DecodeFile(string pathName)
        {
            return File.Exists(pathName) ? DecodeStream(File.OpenRead(pathName)) : null;
        }

        public static Bitmap DecodeStream(Stream stream)
        {
            if (stream == null)
            {
                return null;
            }
            using (stream)
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                return DecodeByteArray(copy.ToArray(), 0, (int)copy.Length);
            }
        }

        private static int BigEndian(byte[] data, int at)
        {
            return data[at] << 24 | data[at + 1] << 16 | data[at + 2] << 8 | data[at + 3];
        }
    }

    public partial class Canvas : Java.Lang.Object
    {
        public Canvas(Bitmap bitmap)
        {
            Width = bitmap.Width;
            Height = bitmap.Height;
        }

        public int Width { get; }

        public int Height { get; }

        public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint)
        {
        }
    }

    public partial class Paint : Java.Lang.Object
    {
        public float StrokeWidth { get; set; }

        /// <summary>
        /// The colour is discarded in this stub, whereas Android sets it as the paint's colour.
        /// </summary>
        public void SetARGB(int a, int r, int g, int b)
        {
        }
    }

    public partial class Rect : Java.Lang.Object
    {
        public int Left { get; set; }

        public int Top { get; set; }

        public int Right { get; set; }

        public int Bottom { get; set; }

        public int Width()
        {
            return Right - Left;
        }

        public int Height()
        {
            return Bottom - Top;
        }
    }

    public partial class RectF : Java.Lang.Object
    {
        public RectF(float left, float top, float right, float bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public float Left { get; set; }

        public float Top { get; set; }

        public float Right { get; set; }

        public float Bottom { get; set; }

        public float Width()
        {
            return Right - Left;
        }

        public float Height()
        {
            return Bottom - Top;
        }
    }

    public partial class PointF : Java.Lang.Object
    {
        public PointF(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float X { get; set; }

        public float Y { get; set; }
    }

    /// <summary>Kept, not computed: nothing is drawn through it.</summary>
    public partial class Matrix : Java.Lang.Object
    {
        public void Set(Matrix src)
        {
        }

        public bool SetRectToRect(RectF src, RectF dst, ScaleToFit stf)
        {
            return true;
        }

        public bool PostScale(float sx, float sy, float px, float py)
        {
            return true;
        }

        public bool PostTranslate(float dx, float dy)
        {
            return true;
        }

        /// <summary>
        /// Leaves the rectangle unchanged and returns true, whereas Android maps it through the
        /// matrix in place and returns whether it is still a rectangle.
        /// </summary>
        public bool MapRect(RectF rect)
        {
            return true;
        }

        public sealed partial class ScaleToFit : Java.Lang.Object
        {
            public static readonly ScaleToFit Center = new ScaleToFit();

            private ScaleToFit()
            {
            }
        }
    }

    public partial class Typeface : Java.Lang.Object
    {
        internal Typeface()
        {
        }
    }

    public enum TypefaceStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2
    }
}

namespace Android.Graphics.Drawables
{
    /// <summary>A drawable resource by id; its intrinsic size is a PNG's when the file is one, else -1.</summary>
    public partial class Drawable : Java.Lang.Object
    {
        internal Drawable(int resourceId, int width, int height)
        {
            ResourceId = resourceId;
            IntrinsicWidth = width;
            IntrinsicHeight = height;
        }

        internal int ResourceId { get; }

        public int IntrinsicWidth { get; }

        public int IntrinsicHeight { get; }

        public ConstantState GetConstantState()
        {
            return new ConstantState(this);
        }

        public Drawable Mutate()
        {
            return this;
        }

        public void SetBounds(int left, int top, int right, int bottom)
        {
        }

        public void Draw(Canvas canvas)
        {
        }

        public partial class ConstantState : Java.Lang.Object
        {
            private readonly Drawable drawable;

            internal ConstantState(Drawable drawable)
            {
                this.drawable = drawable;
            }

            public Drawable NewDrawable()
            {
                return new Drawable(drawable.ResourceId, drawable.IntrinsicWidth, drawable.IntrinsicHeight);
            }
        }
    }
}
