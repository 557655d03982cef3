// Stands in for Android.Graphics.Paint and what a paint holds (shader, path effect, typeface): state only, no drawing.
namespace Android.Graphics
{
    [System.Flags]
    public enum PaintFlags
    {
        AntiAlias = 1
    }

    public enum TypefaceStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldItalic = 3
    }

    public class Typeface : Java.Lang.Object
    {
    }

    public class Paint : Java.Lang.Object
    {
        public enum Style
        {
            Fill,
            Stroke,
            FillAndStroke
        }

        public enum Align
        {
            Left,
            Center,
            Right
        }

        public enum Cap
        {
            Butt,
            Round,
            Square
        }

        Style style;

        public Paint() { }

        public Paint(PaintFlags flags)
        {
            AntiAlias = flags.HasFlag(PaintFlags.AntiAlias);
        }

        public Color Color { get; set; } = Color.Black;
        public bool AntiAlias { get; set; }
        public bool Dither { get; set; }
        public bool FilterBitmap { get; set; }
        public float StrokeWidth { get; set; }
        public float TextSize { get; set; } = 12;
        public Align TextAlign { get; set; }
        public Cap StrokeCap { get; set; }
        public Shader Shader { get; private set; }
        public PathEffect PathEffect { get; private set; }

        public void SetStyle(Style value) => style = value;

        public Shader SetShader(Shader shader) => Shader = shader;

        public PathEffect SetPathEffect(PathEffect effect) => PathEffect = effect;

        // No font metrics here: a character is taken as 0.55 of the text size wide.
        public float MeasureText(string text) => (text?.Length ?? 0) * TextSize * 0.55f;
    }

    public class Shader : Java.Lang.Object
    {
        public enum TileMode
        {
            Clamp,
            Repeat,
            Mirror
        }
    }

    public class LinearGradient : Shader
    {
        public LinearGradient(float x0, float y0, float x1, float y1, Color color0, Color color1, TileMode tile)
        {
        }
    }

    public class PathEffect : Java.Lang.Object
    {
    }

    public class DashPathEffect : PathEffect
    {
        public DashPathEffect(float[] intervals, float phase)
        {
        }
    }
}
