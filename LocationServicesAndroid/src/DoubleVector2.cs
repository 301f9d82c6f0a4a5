/*
 * A mutable pair of double coordinates whose equality compares both components.
 */
namespace LocationServices
{
    public struct DoubleVector2
    {
        public double X;

        public double Y;

        public DoubleVector2(double x, double y)
        {
            this.X = x;
            this.Y = y;
        }

        /// <summary>
        /// Fills both components with one value, so 3.0 gives (3.0, 3.0).
        /// </summary>
        public DoubleVector2(double val)
        {
            this.X = val;
            this.Y = val;
        }

        public override bool Equals(object obj)
        {

            bool ret = false;

            // A null argument or any other type skips this block and returns false.
            if (obj != null && obj is DoubleVector2)
            {
                DoubleVector2 other = (DoubleVector2)obj;
                // Uses exact == on doubles, so values that differ only by rounding are unequal,
                // and a NaN component never matches.
                return ((this.X == other.X) && (this.Y == other.Y));
            }

            return ret;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
