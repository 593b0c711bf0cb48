namespace Obtanix.ToolKit.ColorRepresentations
{
    /// <summary>
    /// Represents set based on Color and KeepAway ratio.
    /// </summary>
    public class ColorRatio
    {

        #region Properties

        public SerializableColor Color { get; set; }

        /// <summary>
        /// No range is enforced; any double is accepted.
        /// </summary>
        public double KeepAwayRatio { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Creates instance of class using color, with 1 keepaway ratio.
        /// </summary>
        public ColorRatio(SerializableColor color)
        {
            Color = color;
            // The single-argument form always uses a ratio of 1.
            KeepAwayRatio = 1;
        }

        /// <summary>
        /// Creates instance of class using color and keepaway ratio.
        /// </summary>
        public ColorRatio(SerializableColor color, double keepAwayRatio)
        {
            Color = color;
            KeepAwayRatio = keepAwayRatio;
        }

        #endregion

        /// <summary>
        /// Implicit conversion between ColorRatio and Color
        /// </summary>
        public static implicit operator SerializableColor(ColorRatio coloRatio)
        {
            // The conversion drops KeepAwayRatio. A null ColorRatio throws NullReferenceException
            // here.
            return coloRatio.Color;
        }

    }
}
