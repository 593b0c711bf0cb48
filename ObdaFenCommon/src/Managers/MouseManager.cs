using System.Linq;
using System.Windows;

namespace ObdaFen.Common.Managers
{
    /// <summary>
    /// Manages starting and ending mouse offsets from a point on screen. It is typically intended to be used for dragging popups, windows, and other UIElements and other stuff (it is really just a context free helper class). 
    /// </summary>
    public sealed class MouseManager
    {
        public bool IsStarted { get; private set; }

        public double StartX { get; private set; }

        public double StartY { get; private set; }

        /// <summary>
        /// Starts mouse offset manager at position.
        /// </summary>
        /// <param name="point">Reference position.</param>
        public void Start(Point point)
        {
            // Start is ignored while already started, so repeated calls during one drag keep the
            // first reference point; use Restart to move it.
            if(!IsStarted)
            {
                StartX = point.X;
                StartY = point.Y;
                IsStarted = true;
            }
        }

        /// <summary>
        /// Restarts mouse offset manager at position.
        /// </summary>
        /// <param name="point">New reference position.</param>
        public void Restart(Point point)
        {
            // Unlike Start, this always overwrites the reference point, even in the middle of a
            // drag.
            StartX = point.X;
            StartY = point.Y;
            IsStarted = true;
        }

        /// <summary>
        /// Ends mouse offset manager.
        /// </summary>
        public void End()
        {
            // Only the flag is cleared; StartX and StartY keep their last values, so offsets can
            // still be computed after End.
            IsStarted = false;
        }

        /// <summary>
        /// Calculates offsets from reference position (starting position).
        /// </summary>
        /// <param name="newPoint">Updates reference position (ending position).</param>
        /// <returns>Actual horizontal and vertical pixel offsets.</returns>
        public Point GetOffsets(Point newPoint)
        {
            // Offsets are the new point minus the start point, e.g. start (100, 50) and new (130,
            // 40) give (30, -10). The start point is not moved, so every call measures from the
            // same origin.
            return new Point(newPoint.X - StartX, newPoint.Y - StartY);
        }

        /// <summary>
        /// Calculates horizontal offset from reference position (starting position).
        /// </summary>
        /// <param name="newPoint">Updates reference position (ending position).</param>
        /// <returns>Actual horizontal pixel offset.</returns>
        public double GetXOffset(Point newPoint)
        {
            return newPoint.X - StartX;
        }

        /// <summary>
        /// Calculates vertical offset from reference position (starting position).
        /// </summary>
        /// <param name="newPoint">Updates reference position (ending position).</param>
        /// <returns>Actual vertical pixel offset.</returns>
        public double GetYOffset(Point newPoint)
        {
            return newPoint.Y - StartY;
        }
    }
}
