/*
 * Component-wise arithmetic on WPF Point values, written as plain static methods rather than
 * extensions. Division follows double rules, so a zero divisor gives infinity or NaN instead of
 * throwing.
 */
using System.Windows;

namespace ObdaFen.Common.Extensions
{
    public static class PointExtensions
    {
        public static Point Subtract(Point p1, Point p2) => new Point(p1.X - p2.X, p1.Y - p2.Y);
        public static Point Add(Point p1, Point p2) => new Point(p1.X + p2.X, p1.Y + p2.Y);
        public static Point Divide(Point p1, Point p2) => new Point(p1.X / p2.X, p1.Y / p2.Y);
        public static Point Divide(Point point, double divisor) => new Point(point.X / divisor, point.Y / divisor);
        public static Point Multiply(Point p1, Point p2) => new Point(p1.X * p2.X, p1.Y * p2.Y);
        public static Point Multiply(Point point, double value) => new Point(point.X * value, point.Y * value);
    }
}
