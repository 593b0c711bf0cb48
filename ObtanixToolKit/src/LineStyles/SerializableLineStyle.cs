using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Media;
using Obtanix.ToolKit.Design;

namespace Obtanix.ToolKit.LineStyles
{
    /// <summary>
    /// Line style wrapper class so that a DashStyle object can be passed over a remote call.
    /// This is necessary because DashStyle is a MediaContext class, rather than a simple Value object.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(SerializableLineStyleTypeConverter))]
    public class SerializableLineStyle
    {
        /// <summary>
        /// Map between the enumeration and actual values.
        /// 
        /// These values were taken from the http://msdn.microsoft.com/en-us/library/system.windows.media.dashstyles_members.aspx
        /// </summary>
        [NonSerialized]
        private static IDictionary<LineStyle, double[]> _lineStyleMap;
        /// <summary>
        /// This enum is the only instance field, so serialization carries just the style value.
        /// </summary>
        private readonly LineStyle _lineStyle;

        /// <summary>
        /// Static constructor
        /// </summary>
        [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters",
            MessageId = "System.Windows.Media.DashStyle.#ctor(System.Collections.Generic.IEnumerable`1<System.Double>,System.Double)")]
        static SerializableLineStyle()
        {
            // The values are dash and gap lengths in multiples of the pen thickness. For example,
            // LongDash {10, 5} at thickness 2 draws 20-unit dashes with 10-unit gaps. The empty
            // Solid array draws an unbroken line.
            _lineStyleMap = new Dictionary<LineStyle, double[]>();
            _lineStyleMap.Add(LineStyle.Solid, new double[]{});                         //----------------------
            _lineStyleMap.Add(LineStyle.Dash, new double[]{2, 2});                      //- - - - - - - - - - - 
            _lineStyleMap.Add(LineStyle.Dot, new double[]{0, 2});                       //.  .  .  .  .  .  .  .
            _lineStyleMap.Add(LineStyle.DashDot, new double[]{2, 2, 0, 2});             //.- .- .- .- .- .- .- .-
            _lineStyleMap.Add(LineStyle.DashDotDot, new double[]{2, 2, 0, 2, 0, 2});    //.-..-..-..-..-..-..-..-
            _lineStyleMap.Add(LineStyle.LongDash, new double[]{10, 5});                  //-----  -----  ----- 
        }   

        /// <summary>
        /// Constructor
        /// </summary>
        public SerializableLineStyle()
            :this(LineStyle.Solid)
        {
        }

        /// <summary>
        /// This copies the style value. A null argument throws.
        /// </summary>
        public SerializableLineStyle(SerializableLineStyle lineStyle)
            :this(lineStyle._lineStyle)
        {
        }

        /// <summary>
        /// Constructor that takes our enumeration as its input
        /// </summary>
        /// <param name="lineStyle"></param>
        public SerializableLineStyle(LineStyle lineStyle)
        {
            _lineStyle = lineStyle;
        }

        /// <summary>
        /// Get the WPF DashStyle.
        /// </summary>
        public DashStyle WpfDashStyle
        {
            get
            {
                // Each call builds a new DashStyle with offset 0. A LineStyle value absent from
                // the map throws KeyNotFoundException.
                return new DashStyle(_lineStyleMap[_lineStyle], 0);
            }
        }

        /// <summary>
        /// Return the base name converted to a string. 
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Returns the enum member name.
            return _lineStyle.ToString();
        }
    }
}
