/*
 * Holds a CIE XYZ colour as three doubles bounded by the D65 white point, compares values
 * component by component, and offers zero, D65 and D50 presets. Writes go through the clamping
 * constructor or setters, while the private Unclamped helper stores values exactly as given.
 */
namespace Obtanix.ToolKit.ColorRepresentations
{
    /// <summary>
    /// Each component is clamped on every write through the constructor or a property: X to [0, 0.9505], Y to [0, 1], Z to [0, 1.089].
    /// For example, X = 1.2 is stored as 0.9505, and -0.1 as 0.
    /// </summary>
    public struct CIEXYZ
    {
        public static bool operator ==(CIEXYZ item1, CIEXYZ item2)
        {
            // Compares each component with exact double equality, so values that differ only by
            // rounding error are unequal.
            return item1.X == item2.X && item1.Y == item2.Y && item1.Z == item2.Z;
        }

        public static bool operator !=(CIEXYZ item1, CIEXYZ item2)
        {
            return item1.X != item2.X || item1.Y != item2.Y || item1.Z != item2.Z;
        }

        private double x;
        private double y;
        private double z;

        public double X
        {
            get { return x; }
            set { x = value > 0.9505 ? 0.9505 : value < 0 ? 0 : value; }
        }

        public double Y
        {
            get { return y; }
            set { y = value > 1 ? 1 : value < 0 ? 0 : value; }
        }

        public double Z
        {
            get { return z; }
            set { z = value > 1.089 ? 1.089 : value < 0 ? 0 : value; }
        }
        
        public CIEXYZ(double x, double y, double z)
        {
            this.x = x > 0.9505 ? 0.9505 : x < 0 ? 0 : x;
            this.y = y > 1 ? 1 : y < 0 ? 0 : y;
            this.z = z > 1.089 ? 1.089 : z < 0 ? 0 : z;
        }

        public override bool Equals(object obj)
        {
            // Rejects null and any other runtime type before the cast below, so a boxed value of
            // another type returns false instead of throwing.
            if (obj == null || !(this.GetType() == obj.GetType()))
            {
                return false;
            }
            return (this == ((CIEXYZ)obj));
        }
        

        public override int GetHashCode()
        {
            // XOR of the three component hashes, so values equal under == always hash the same.
            return X.GetHashCode() ^ Y.GetHashCode() ^ Z.GetHashCode();
        }

        /// <summary>
        /// Default struct value, so X, Y and Z are all 0.
        /// </summary>
        public static readonly CIEXYZ Empty = new CIEXYZ();

        public static readonly CIEXYZ D65 = new CIEXYZ(0.9505, 1.0000, 1.0890);

        /// <summary>
        /// Built through Unclamped because X = 0.96422 is above the 0.9505 limit, and the
        /// constructor would store 0.9505 instead.
        /// </summary>
        public static readonly CIEXYZ D50 = Unclamped(0.96422, 1.0000, 0.82521);

        /// <summary>
        /// Sets the fields directly and skips clamping; it is private, so outside code cannot
        /// create out-of-range values this way.
        /// </summary>
        private static CIEXYZ Unclamped(double x, double y, double z)
        {
            CIEXYZ c = new CIEXYZ();
            c.x = x;
            c.y = y;
            c.z = z;
            return c;
        }
    }
}
