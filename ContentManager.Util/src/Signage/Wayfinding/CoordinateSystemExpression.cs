/*
 * Parses a trimmed text into a CoordinateSystemDefinition and writes a definition back to text.
 * The text is split into fields on a culture-dependent separator, and the field count picks the
 * form: one "pixel:actual" scale field, eight point fields, eight plus a rotation, or eight plus a
 * skew point. CreateDefinition() tries several cultures in turn through the culture-taking Try
 * method, which turns any parse exception into false. Each attempt first calls Initialize to reset
 * the shared _culture and _fields before the field readers use them. CoordinateSystemCollection
 * hands out one coordinate system per floor, created lazily from a default.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using ContentManager.Util;
using ZalvaTro.Base;
using ZalvaTro.Wayfinding;

namespace Signage.Wayfinding
{
    /// <summary>
    /// Symbolic representation of a <see cref="CoordinateSystemDefinition"/>.
    /// </summary>
    public class CoordinateSystemExpression
    {
        /// <summary>
        /// Initializes an instance of this class with text that represents a coordinate system.
        /// </summary>
        /// <param name="text">String that can be converted into a coordinate system.</param>
        public CoordinateSystemExpression(String text)
        {
            // Null becomes empty and surrounding whitespace is dropped, so
            // CreateDefinition(culture) treats both null and blank input as the empty form and
            // returns a default definition.
            _text = (text == null) ? String.Empty : text.Trim();
        }

        /// <summary>
        /// Try converting this instance's text into a <see cref="CoordinateSystemDefinition"/> instance.
        /// </summary>
        /// <param name="result">Returns null if TryCreateDefinition() returns false, otherwise returns
        /// the converted value.</param>
        /// <returns>Returns True or False indicating if the conversion could be performed, with the
        /// result of the conversion in the "result" output parameter.</returns>
        public bool TryCreateDefinition(out CoordinateSystemDefinition result)
        {
            try
            {
                result = CreateDefinition();
                return true;
            }
            catch
            {
                result = null;
                return false;
            }
        }

        /// <summary>
        /// Try converting this instance's text into a <see cref="CoordinateSystemDefinition"/> instance.
        /// </summary>
        /// <param name="culture">The culture to use when parsing text.</param>
        /// <param name="result">Returns null if TryCreateDefinition() returns false, otherwise returns
        /// the converted value.</param>
        /// <returns>Returns True or False indicating if the conversion could be performed, with the
        /// result of the conversion in the "result" output parameter.</returns>
        public bool TryCreateDefinition(CultureInfo culture, out CoordinateSystemDefinition result)
        {
            // The catch-all is what lets CreateDefinition() move on to the next culture: a
            // FormatException or OverflowException from the numeric parsers becomes false with a
            // null result.
            try
            {
                result = CreateDefinition(culture);
                return true;
            }
            catch
            {
                result = null;
                return false;
            }
        }

        /// <summary>
        /// Ordered list: current culture, then the US culture unless the current one already equals
        /// it, then the invariant culture; so there are two or three entries, and the current
        /// culture wins whenever its parse succeeds.
        /// </summary>
        private IEnumerable<CultureInfo> CulturesToTry
        {
            get
            {
                List<CultureInfo> cultures = new List<CultureInfo>(3);
                cultures.Add(CultureInfo.CurrentCulture);
                if(!CultureInfo.CurrentCulture.Equals(I18n.UsCulture))
                {
                    cultures.Add(I18n.UsCulture);
                }
                cultures.Add(CultureInfo.InvariantCulture);
                return cultures;
            }
        }

        /// <summary>
        /// Tries converting this instance's text into a <see cref="CoordinateSystemDefinition"/> instance using
        /// the current, US and invariant cultures in that order.
        /// </summary>
        /// <returns>An instance of <see cref="CoordinateSystemDefinition"/>.</returns>
        /// <exception cref="FormatException">If text cannot be converted into a <see cref="CoordinateSystemDefinition"/>.</exception>
        public CoordinateSystemDefinition CreateDefinition()
        {
            // Example: "0,0,100,100,0,0,5.5,5.5" under a culture whose currency decimal separator
            // is "," splits on ';' into one field with no colon and fails, then the US culture
            // splits on ',' into eight fields and succeeds.
            foreach(CultureInfo culture in CulturesToTry)
            {
                CoordinateSystemDefinition result;
                if(TryCreateDefinition(culture, out result))
                {
                    return result;
                }
            }

            // Reached only when every culture failed; the message carries the trimmed text.
            throw new FormatException("Unable to create coordinate system from text \"" + _text + "\".");
        }

        /// <summary>
        /// Converts this instance's text into a <see cref="CoordinateSystemDefinition"/> instance.
        /// </summary>
        /// <param name="culture">The culture to use when parsing text.</param>
        /// <returns>An instance of <see cref="CoordinateSystemDefinition"/>.</returns>
        /// <exception cref="FormatException">If text cannot be converted into a <see cref="CoordinateSystemDefinition"/>.</exception>
        public CoordinateSystemDefinition CreateDefinition(CultureInfo culture)
        {
            // This check comes before Initialize, so the empty form leaves _culture and _fields as
            // they were.
            if(String.IsNullOrWhiteSpace(_text))
            {
                return new CoordinateSystemDefinition();
            }

            Initialize(culture);

            // Field counts: 1 is the scale form, 8 the pixel/actual form, 9 adds a rotation, 10
            // adds a skew point; any other count throws.
            switch(_fields.Length)
            {
                case FieldCountScale:
                    return CreateDefinitionFromScale();
                case FieldCountPixelActual:
                    return CreateDefinitionFromPixelActual();
                case FieldCountPixelActualRotation:
                    return CreateDefinitionFromPixelActualRotation();
                case FieldCountPixelActualSkew:
                    return CreateDefinitionFromPixelActualSkew();
                default:
                    throw new FormatException("Unable to parse coordinate system text \"" + _text + "\": Incorrect number of fields.");
            }
        }

        /// <summary>
        /// Reads _culture, so it only has a value after Initialize has set it.
        /// </summary>
        private NumberFormatInfo NumberFormat
        {
            get
            {
                return _culture.NumberFormat;
            }
        }

        private int ParseInt(String s)
        {
            return Int32.Parse(s, NumberFormat);
        }

        private float ParseFloat(String s)
        {
            return Single.Parse(s, NumberFormat);
        }

        private double ParseDouble(String s)
        {
            return Double.Parse(s, NumberFormat);
        }

        /// <summary>
        /// Picks ';' when the culture's currency decimal separator is a comma, so decimal commas
        /// are not split apart, and ',' otherwise; en-US gives ','.
        /// </summary>
        private static char FieldSeparator(NumberFormatInfo numberFormat)
        {
            //There's no obvious way to find the field separator, which is locale-dependent.
            return (numberFormat.CurrencyDecimalSeparator == ",") ? ';' : ',';
        }

        /// <summary>
        /// Must run before any Parse or GetPoint call, because they read _culture and _fields; each
        /// call replaces both.
        /// </summary>
        private void Initialize(CultureInfo culture)
        {
            _culture = culture;
            _fields = _text.Split(FieldSeparator(NumberFormat));
        }

        /// <summary>
        /// Reads two consecutive fields as integer X then Y; startIndex 2 reads fields 2 and 3.
        /// </summary>
        private PointI GetPointIFromFields(int startIndex)
        {
            int x = ParseInt(_fields[startIndex]);
            int y = ParseInt(_fields[startIndex + 1]);
            return new PointI(x, y);
        }

        private PointD GetPointDFromFields(int startIndex)
        {
            double x = ParseDouble(_fields[startIndex]);
            double y = ParseDouble(_fields[startIndex + 1]);
            return new PointD(x, y);
        }

        /// <summary>
        /// Nine-field form: fields 0–7 as in the eight-field form, and field 8 is a rotation parsed
        /// as a double and stored unchanged.
        /// </summary>
        private CoordinateSystemDefinition CreateDefinitionFromPixelActualRotation()
        {
            CoordinateSystemDefinition result = CreateDefinitionFromPixelActual();

            result.Rotation = ParseDouble(_fields[8]);

            return result;
        }

        /// <summary>
        /// Ten-field form: fields 8 and 9 are integer pixel coordinates of a skew point, turned
        /// into a rotation angle measured from the pixel origin.
        /// </summary>
        private CoordinateSystemDefinition CreateDefinitionFromPixelActualSkew()
        {
            CoordinateSystemDefinition result = CreateDefinitionFromPixelActual();

            PointI skew = GetPointIFromFields(8);
            result.Rotation = RotationFromSkew(result.OriginPixels, (PointD)skew);

            return result;
        }

        /// <summary>
        /// Field layout: 0–1 origin pixels and 2–3 scale-point pixels as integers, 4–5 origin
        /// actual and 6–7 scale-point actual as doubles; Rotation is not set here.
        /// </summary>
        private CoordinateSystemDefinition CreateDefinitionFromPixelActual()
        {
            return new CoordinateSystemDefinition()
            {
                OriginPixels = GetPointIFromFields(0),
                ScalePointPixels = GetPointIFromFields(2),
                OriginActual = GetPointDFromFields(4),
                ScalePointActual = GetPointDFromFields(6)
            };
        }

        /// <summary>
        /// Example: "100:2.5" gives pixel 100 and actual 2.5, so scale point (100,100) in pixels
        /// maps to (2.5,2.5) actual from a zero origin; "100" or "1:2:3" throws because the colon
        /// split must give exactly two parts.
        /// </summary>
        private CoordinateSystemDefinition CreateDefinitionFromScale()
        {
            String[] pixelActual = _fields[0].Split(':');
            if(pixelActual.Length != 2)
            {
                throw new FormatException("Unable to parse coordinate system scale \"" + _text + "\": Incorrect number of fields. Expected an expression of the form pixel:actual.");
            }
            int pixelComponent = ParseInt(pixelActual[0]);
            double actualComponent = ParseDouble(pixelActual[1]);
            return new CoordinateSystemDefinition()
            {
                OriginPixels = new PointI(0, 0),
                ScalePointPixels = new PointI(pixelComponent, pixelComponent),
                OriginActual = new PointD(0, 0),
                ScalePointActual = new PointD(actualComponent, actualComponent)
            };
        }

        /// <summary>
        /// Rotates the offset from pixelP1 to pixelP2Prime by the negative of rotation (radians)
        /// about pixelP1 and rounds to integers; rotation π/2 turns offset (1,0) into (0,-1).
        /// </summary>
        private static PointI ComputePixelP2(PointI pixelP1, PointI pixelP2Prime, double rotation)
        {
            double cosine = Math.Cos(rotation);
            double sine = Math.Sin(rotation);
            double deltaX = pixelP2Prime.X - pixelP1.X;
            double deltaY = pixelP2Prime.Y - pixelP1.Y;
            return PointI.Round(new PointD()
            {
                X = pixelP1.X + deltaX * cosine + deltaY * sine,
                Y = pixelP1.Y + deltaY * cosine - deltaX * sine
            });
        }

        /// <summary>
        /// Angle in radians, from Math.Atan2 and so in the range -π to π, of the direction from
        /// pixelP1 to skewP; (10,10) to (20,20) gives π/4.
        /// </summary>
        public static double RotationFromSkew(PointI pixelP1, PointD skewP)
        {
            return Math.Atan2(skewP.Y - pixelP1.Y, skewP.X - pixelP1.X);
        }

        /// <summary>
        /// Writes the nine-field rotation form: origin pixels, scale-point pixels, origin actual,
        /// scale-point actual, then rotation. The separator and the number text follow the current
        /// culture, which is the first culture CreateDefinition() tries.
        /// </summary>
        public static String CreateText(CoordinateSystemDefinition definition)
        {
            char fieldSeparator = FieldSeparator(CultureInfo.CurrentCulture.NumberFormat);

            StringBuilder result = new StringBuilder();
            WritePoint(definition.OriginPixels, result, fieldSeparator);
            result.Append(fieldSeparator);
            WritePoint(definition.ScalePointPixels, result, fieldSeparator);
            result.Append(fieldSeparator);
            WritePoint(definition.OriginActual, result, fieldSeparator);
            result.Append(fieldSeparator);
            WritePoint(definition.ScalePointActual, result, fieldSeparator);
            result.Append(fieldSeparator);
            result.Append(definition.Rotation);
            return result.ToString();
        }

        private static void WritePoint(PointI point, StringBuilder builder, char separator)
        {
            builder.Append(point.X);
            builder.Append(separator);
            builder.Append(point.Y);
        }

        private static void WritePoint(PointD point, StringBuilder builder, char separator)
        {
            builder.Append(point.X);
            builder.Append(separator);
            builder.Append(point.Y);
        }

        private const int FieldCountScale = 1;
        private const int FieldCountPixelActual = 8;
        private const int FieldCountPixelActualRotation = 9;
        private const int FieldCountPixelActualSkew = 10;
        private const int FieldCountSizeAndRotation = 3;

        private readonly string _text;
        private CultureInfo _culture;
        private String[] _fields;
    }

    /// <summary>
    /// Holds one coordinate system per floor index, falling back to a default.
    /// </summary>
    public class CoordinateSystemCollection
    {
        public CoordinateSystemCollection()
        { }

        public CoordinateSystem Default
        {
            get
            {
                return _default;
            }
            set
            {
                // Null is replaced by a new CoordinateSystem, so Default is never null; a value
                // that Equals the current one leaves the existing instance in place.
                if(value == null)
                {
                    value = new CoordinateSystem();
                }

                if(!(_default.Equals(value)))
                {
                    _default = value;
                }
            }
        }

        public CoordinateSystem this[int floorIndex]
        {
            get
            {
                CoordinateSystem result;
                // A floor read for the first time gets a Clone() of the current default and keeps
                // it, so later changes to Default do not reach floors already read or set.
                if(!(_coordSystemByFloor.TryGetValue(floorIndex, out result)))
                {
                    result = (CoordinateSystem)_default.Clone();
                    _coordSystemByFloor[floorIndex] = result;
                }
                return result;
            }
            set
            {
                _coordSystemByFloor[floorIndex] = value;
            }
        }

        private readonly Dictionary<int, CoordinateSystem> _coordSystemByFloor = new Dictionary<int, CoordinateSystem>();
        private CoordinateSystem _default = new CoordinateSystem();
    }
}
