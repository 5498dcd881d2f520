// Stands in for the Android platform (Android.Graphics), which cannot run here. Bitmaps are decoded, drawn and encoded by SkiaSharp.
using System;
using System.IO;
using System.Threading.Tasks;
using SkiaSharp;

namespace Android.Graphics
{
    public class Bitmap : Java.Lang.Object
    {
        internal readonly SKBitmap Sk;

        internal Bitmap(SKBitmap bitmap)
        {
            Sk = bitmap;
        }

        public int Width => Sk.Width;

        public int Height => Sk.Height;

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            // The filter argument is ignored and sampling is always linear, whereas Android skips
            // filtering when filter is false.
            return new Bitmap(src.Sk.Resize(new SKImageInfo(dstWidth, dstHeight), new SKSamplingOptions(SKFilterMode.Linear)));
        }

        // The part of the source drawn through the matrix, moved to the origin, as Android's CreateBitmap does.
        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
        {
            var bounds = m.Sk.MapRect(SKRect.Create(width, height));
            var result = new SKBitmap((int)Math.Round(bounds.Width), (int)Math.Round(bounds.Height), source.Sk.ColorType, source.Sk.AlphaType);
            using (var canvas = new SKCanvas(result))
            {
                canvas.Translate(-bounds.Left, -bounds.Top);
                canvas.Concat(m.Sk);
                canvas.DrawBitmap(source.Sk, SKRect.Create(x, y, width, height), SKRect.Create(width, height));
            }
            return new Bitmap(result);
        }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            // Every format but Png is encoded as JPEG, and the result is true without checking the
            // encode, while Android returns false when compression fails.
            var data = Sk.Encode(format == CompressFormat.Png ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg, quality);
            data.SaveTo(stream);
            return true;
        }

        public Bitmap Copy(Config config, bool isMutable)
        {
            // config and isMutable are ignored and the copy keeps the source's pixel format,
            // unlike Android, which converts to the requested config.
            return new Bitmap(Sk.Copy());
        }

        public sealed class Config : Java.Lang.Object
        {
            public static Config Argb8888 { get; } = new Config();
        }

        public enum CompressFormat
        {
            Jpeg = 0,
            Png = 1,
        }
    }

    public static class BitmapFactory
    {
        public static Bitmap DecodeFile(string pathName)
        {
            var bitmap = File.Exists(pathName) ? SKBitmap.Decode(pathName) : null;
            return bitmap == null ? null : new Bitmap(bitmap);
        }

        // A drawable of the app, from Resources/drawable in the output folder.
        public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id)
        {
            // res is ignored and no density scaling is applied, unlike Android, which picks and
            // scales the drawable for the screen density.
            return DecodeFile(Path.Combine(AppContext.BaseDirectory, "Resources", "drawable", AndroidHost.AppResources.Name("drawable", id) + ".png"));
        }

        public static Task<Bitmap> DecodeFileAsync(string pathName)
        {
            return Task.Run(() => DecodeFile(pathName));
        }
    }

    public class Matrix : Java.Lang.Object
    {
        internal SKMatrix Sk = SKMatrix.Identity;

        public bool PostRotate(float degrees)
        {
            Sk = Sk.PostConcat(SKMatrix.CreateRotationDegrees(degrees));
            return true;
        }
    }

    public struct Color
    {
        readonly uint argb;

        public Color(int argb)
        {
            this.argb = (uint)argb;
        }

        public static Color White => new Color(unchecked((int)0xFFFFFFFF));

        public static Color Black => new Color(unchecked((int)0xFF000000));

        public static Color Transparent => new Color(0);

        public int ToArgb() => (int)argb;

        public static Color ParseColor(string colorString)
        {
            var hex = colorString.TrimStart('#');
            // Only hex digits are read, with or without '#'; Android also accepts color names such
            // as red, which throw here.
            var value = Convert.ToUInt32(hex, 16);
            return new Color((int)(hex.Length == 6 ? value | 0xFF000000 : value));
        }

        public override string ToString() => "#" + argb.ToString("X8");
    }

    public class Canvas : Java.Lang.Object
    {
        readonly SKCanvas canvas;

        public Canvas(Bitmap bitmap)
        {
            canvas = new SKCanvas(bitmap.Sk);
        }

        public void DrawText(string text, float x, float y, Paint paint)
        {
            canvas.DrawText(text, x, y, paint.TextAlign.Sk, paint.Font, paint.Sk);
            canvas.Flush();
        }
    }

    public class Paint : Java.Lang.Object
    {
        internal readonly SKPaint Sk = new SKPaint();
        internal readonly SKFont Font = new SKFont(SKTypeface.Default);

        public bool AntiAlias
        {
            get => Sk.IsAntialias;
            set => Sk.IsAntialias = value;
        }

        public Color Color
        {
            get => new Color((int)(uint)Sk.Color);
            set => Sk.Color = (SKColor)(uint)value.ToArgb();
        }

        public int Alpha
        {
            get => Sk.Color.Alpha;
            set => Sk.Color = Sk.Color.WithAlpha((byte)value);
        }

        public float TextSize
        {
            get => Font.Size;
            set => Font.Size = value;
        }

        public Align TextAlign { get; set; } = Align.Left;

        public float MeasureText(string text)
        {
            return Font.MeasureText(text, Sk);
        }

        public sealed class Align : Java.Lang.Object
        {
            internal readonly SKTextAlign Sk;

            Align(SKTextAlign align)
            {
                Sk = align;
            }

            public static Align Left { get; } = new Align(SKTextAlign.Left);

            public static Align Center { get; } = new Align(SKTextAlign.Center);

            public static Align Right { get; } = new Align(SKTextAlign.Right);
        }
    }

    public class RectF : Java.Lang.Object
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

        public float Width() => Right - Left;

        public float Height() => Bottom - Top;
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        internal Drawable(int resourceId)
        {
            ResourceId = resourceId;
        }

        internal int ResourceId { get; }

        public virtual int IntrinsicWidth => SKBitmap.DecodeBounds(AndroidHost.AppResources.DrawableFile(ResourceId)).Width;

        public virtual int IntrinsicHeight => SKBitmap.DecodeBounds(AndroidHost.AppResources.DrawableFile(ResourceId)).Height;
    }

    public class BitmapDrawable : Drawable
    {
        readonly Bitmap bitmap;

        internal BitmapDrawable(Bitmap bitmap) : base(0)
        {
            this.bitmap = bitmap;
        }

        public override int IntrinsicWidth => bitmap.Width;

        public override int IntrinsicHeight => bitmap.Height;
    }
}
