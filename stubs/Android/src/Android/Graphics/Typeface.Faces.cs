// Stand-in for Android.Graphics.Typeface: a font face, loaded from a TrueType/OpenType file or the system fonts.
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    public enum TypefaceStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldItalic = 3,
    }

    public partial class Typeface : Java.Lang.Object
    {
        private static Typeface _Default;

        internal Typeface(SKTypeface face)
        {
            Face = face;
        }

        internal SKTypeface Face { get; private set; }

        /// <summary>The system's default sans-serif face.</summary>
        public static Typeface Default
        {
            get
            {
                if (_Default == null)
                {
                    _Default = new Typeface(SansSerifFace());
                }
                return _Default;
            }
        }

        /// <summary>
        /// The first installed sans-serif family. Without fontconfig an unknown name such as
        /// "sans-serif" gives any face (often a serif one), so the names are checked.
        /// </summary>
        internal static SKTypeface SansSerifFace()
        {
            foreach (string family in new[] { "Roboto", "Open Sans", "DejaVu Sans", "Noto Sans", "sans-serif" })
            {
                SKTypeface face = SKTypeface.FromFamilyName(family);
                if (face != null && (face.FamilyName == family || family == "sans-serif"))
                    return face;
            }
            return SKTypeface.Default;
        }

        public static Typeface Create(Typeface family, TypefaceStyle style)
        {
            SKTypeface baseFace = (family ?? Default).Face;
            if (style == TypefaceStyle.Normal)
                return new Typeface(baseFace);
            SKFontStyle fontStyle = style == TypefaceStyle.Bold ? SKFontStyle.Bold
                : style == TypefaceStyle.Italic ? SKFontStyle.Italic : SKFontStyle.BoldItalic;
            return new Typeface(SKTypeface.FromFamilyName(baseFace.FamilyName, fontStyle) ?? baseFace);
        }

        /// <summary>Loads a font file; throws when the file is missing or is not a font.</summary>
        public static Typeface CreateFromFile(string path)
        {
            if (!File.Exists(path))
                throw new FileNotFoundException("Font file not found", path);
            SKTypeface face = SKTypeface.FromFile(path);
            if (face == null)
                throw new InvalidDataException("Native typeface cannot be made from " + path);
            return new Typeface(face);
        }
    }
}
