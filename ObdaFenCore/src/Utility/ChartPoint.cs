/// <summary>
/// Application Main Namespace
/// </summary>
namespace ObdaFen.Core.Utility
{
    /// <summary>
    /// Generic point with an X and a Y value
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <typeparam name="V"></typeparam>
    public struct ChartPoint<T,V>
    {
        /// <summary>
        /// The X axis value
        /// </summary>
        T mX;
        /// <summary>
        /// The Xaxis value
        /// </summary>
        public T X
        {
            get { return mX; }
            set { mX = value; }
        }

        /// <summary>
        /// The Y Axis Value
        /// </summary>
        V mY;
        /// <summary>
        /// Acessor to the Y Axis
        /// </summary>
        public V Y
        {
            get { return mY; }
            set { mY = value; }
        }

        /// <summary>
        /// A Constructor for ChartPoint structure
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        public ChartPoint(T x, V y)
        {
            mX = x;
            mY = y;
        }
    }
}
