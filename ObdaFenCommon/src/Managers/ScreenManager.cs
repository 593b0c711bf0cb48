/*
 * Positions WPF windows so that together they fill the working area of the primary or a secondary
 * monitor, using Windows Forms Screen for monitor geometry. The public TileAllWindows picks the
 * screen, resets every window to Normal state, then passes the work to a private overload that
 * converts the screen's device-pixel working area into WPF device-independent units and lays the
 * windows out by count. Layouts exist for two to six windows; one window or more than six all
 * receive the whole area. Window order in the sequence decides each window's slot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace ObdaFen.Common.Managers
{
    /// <summary>
    /// Handles multiple monitors.
    /// </summary>
    public abstract class ScreenManager
    {
        #region Static Properties

        #region Primary

        /// <summary>
        /// Primary monitor. Returns null if none is available.
        /// </summary>
        public static System.Windows.Forms.Screen PrimaryScreen
        {
            get 
            {
                // Scans Screen.AllScreens on every call, so a monitor added or removed while the
                // program runs is reflected the next time this is read.
                return System.Windows.Forms.Screen.AllScreens.FirstOrDefault(screen => screen.Primary);
            }
        }

        /// <summary>
        /// Secondary monitor (a monitor that is not Primary). Returns null if none is available.
        /// </summary>
        public static System.Windows.Forms.Screen SecondaryScreen
        {
            get 
            {
                // With more than two monitors this is whichever non-primary screen comes first in
                // AllScreens order.
                return System.Windows.Forms.Screen.AllScreens.FirstOrDefault(screen => !screen.Primary);
            }
        }

        /// <summary>
        /// Determines if current environment has a primary monitor.
        /// </summary>
        public static bool HasPrimaryScreen
        {
            // Queries the screen list again on each read rather than caching it.
            get { return PrimaryScreen != null; }
        }

        /// <summary>
        /// Determines if current environment has a secondary monitor.
        /// </summary>
        public static bool HasSecondaryScreen
        {
            get { return SecondaryScreen != null; }
        }
        #endregion

        #endregion

        #region Static Methods

        #region Public

        /// <summary>
        /// Arranges windows to fill the provided screen.
        /// </summary>
        /// <param name="windows">Windows to apply behavior.</param>
        /// <param name="favoredDistribution">Dictates the distribution of windows.</param>
        /// <param name="screen">Screen where windows will be tiled.</param>
        public static void TileAllWindows(IEnumerable<Window> windows, int screen = 0, FavoredDistribution favoredDistribution = FavoredDistribution.AcrossWidth)
        {
            // Null or empty input does nothing, which also keeps the private overload from calling
            // First on an empty sequence.
            if (windows != null && windows.Count() > 0)
            {
                // Any value of zero or below selects the primary monitor and 1 selects the
                // secondary; any other value, or a requested monitor that is absent, leaves the
                // windows untouched.
                if (screen <= 0 && HasPrimaryScreen)
                {
                    // Windows are made Normal before bounds are set, because a maximized or
                    // minimized window does not show its Left, Top, Width and Height.
                    SetAllWindowStates(windows);
                    TileAllWindows(windows, PrimaryScreen, favoredDistribution); 
                }
                else if (screen == 1 && HasSecondaryScreen)
                {
                    SetAllWindowStates(windows);
                    TileAllWindows(windows, SecondaryScreen, favoredDistribution);
                }
            }
        }

        /// <summary>
        /// Set the state (Normal, Minimized, or Maximized) for a collection of windows.
        /// </summary>
        /// <param name="windows">Windows to apply behavior.</param>
        /// <param name="state">State to apply on the windows.</param>
        public static void SetAllWindowStates(IEnumerable<Window> windows, WindowState state = WindowState.Normal)
        {
            if (windows != null && windows.Count() > 0)
                foreach (Window window in windows)
                    window.WindowState = state;
        }

        #endregion

        #region Private

        #region System.Windows.Forms.Screen

        /// <summary>
        /// Values come from the Windows Forms WorkingArea, the screen area not covered by taskbars,
        /// and are converted from device pixels to device-independent units before being assigned
        /// to the WPF window properties.
        /// </summary>
        private static void TileAllWindows(IEnumerable<Window> windows, System.Windows.Forms.Screen screen, FavoredDistribution favoredDistribution = FavoredDistribution.AcrossWidth)
        {
            // Fallback scale: WPF primary-screen size in device-independent units divided by the
            // same size in device pixels; e.g. at 150% scaling a 1920-pixel-wide primary gives
            // 1280 / 1920 = 0.667.
            double scaleX = SystemParameters.PrimaryScreenWidth / System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
            double scaleY = SystemParameters.PrimaryScreenHeight / System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;
            // The first window's presentation source is used only when that window is already
            // shown; if not, the fallback ratio above is kept.
            PresentationSource source = PresentationSource.FromVisual(windows.First());
            if (source != null && source.CompositionTarget != null)
            {
                // TransformFromDevice maps device pixels to device-independent units; its diagonal
                // entries M11 and M22 are the horizontal and vertical scale factors.
                Matrix fromDevice = source.CompositionTarget.TransformFromDevice;
                scaleX = fromDevice.M11;
                scaleY = fromDevice.M22;
            }

            // WorkingArea excludes taskbars; e.g. 1920 x 1040 pixels at scale 0.667 becomes 1280 x
            // 693.3 units.
            double width  = screen.WorkingArea.Width * scaleX;
            double height = screen.WorkingArea.Height * scaleY;
            double top    = screen.WorkingArea.Top * scaleY;
            double left   = screen.WorkingArea.Left * scaleX;

            // Count drives the layout, and ElementAt picks windows by position, so the sequence
            // must give the same order each time it is enumerated.
            switch (windows.Count())
            {
                #region 2 - 3 windows

                case 2: // fall-through
                case 3:

                    // AcrossHeight stacks the windows top to bottom at full width; otherwise they
                    // sit side by side at full height.
                    if (favoredDistribution == FavoredDistribution.AcrossHeight)
                    {
                        // e.g. 3 windows in 693.3 units of height get 231.1 each, at tops 0, 231.1
                        // and 462.2 above the area's top.
                        height = height / windows.Count();

                        for (int i = 0; i < windows.Count(); i++)
                        {
                            Window window = windows.ElementAt(i);
                            window.Left   = left;
                            window.Top    = top + (i * height);
                            window.Width  = width;
                            window.Height = height;
                        }
                    }
                    else
                    {
                        width = width / windows.Count();

                        for (int i = 0; i < windows.Count(); i++)
                        {
                            Window window = windows.ElementAt(i);
                            window.Left   = left + (i * width);
                            window.Top    = top;
                            window.Width  = width;
                            window.Height = height;
                        }
                    }

                    break;

                #endregion

                #region 4 windows

                case 4:

                    // A 2 x 2 grid: i % 2 gives the column and i / 2 the row, so window 0 is
                    // top-left, 1 top-right, 2 bottom-left and 3 bottom-right.
                    width = width / 2;
                    height = height / 2;
                    
                    for (int i = 0; i < 4; i++)
                    {
                        Window window = windows.ElementAt(i);
                        window.Left   = left + ((i % 2) * width);
                        window.Top    = top + ((i / 2) * height);
                        window.Width  = width;
                        window.Height = height;
                    }

                    break;

                #endregion

                #region 5 windows

                case 5:

                    // Only height is halved here; width keeps the full area so each row divides it
                    // separately.
                    height = height / 2;

                    for (int i = 0; i < 5; i++)
                    {
                        Window window = windows.ElementAt(i);
                        window.Height = height;

                        // The first two windows split the top row in halves; e.g. with width 1280,
                        // window 1 starts at left + 640 and is 640 wide.
                        if (i < 2)
                        {
                            window.Left   = left + ((i * width) / 2);
                            window.Top    = top;
                            window.Width  = width / 2;
                        }
                        else
                        {
                            // The last three split the bottom row in thirds; e.g. window 4 has (i
                            // - 2) = 2 and starts at left + 2 * 1280 / 3 = left + 853.3.
                            window.Left   = left + (((i - 2) *  width) / 3);
                            window.Top    = top  + height;
                            window.Width  = width / 3;
                        }
                    }

                    break;

                #endregion

                #region 6 windows

                case 6:

                    // AcrossHeight gives 2 columns by 3 rows filled row by row; otherwise 3
                    // columns by 2 rows filled column by column.
                    if (favoredDistribution == FavoredDistribution.AcrossHeight)
                    {
                        height = height / 3;
                        width  = width / 2;

                        for (int i = 0; i < 6; i++)
                        {
                            Window window = windows.ElementAt(i);
                            window.Width  = width;
                            window.Height = height;
                            // i % 2 picks the column, and each pair of indices shares a row: 0-1
                            // top, 2-3 middle, 4-5 bottom.
                            window.Left   = left + ((i % 2) * width);

                            if (i < 2)
                            {
                                window.Top = top;
                            }
                            else if (i < 4)
                            {
                                window.Top = top + height;
                            }
                            else
                            {
                                window.Top = top + (height * 2);
                            }
                        }
                    }
                    else
                    {
                        height = height / 2;
                        width  = width / 3;

                        for (int i = 0; i < 6; i++)
                        {
                            Window window = windows.ElementAt(i);
                            window.Width  = width;
                            window.Height = height;
                            // Here i % 2 picks the row instead, and each pair shares a column: 0-1
                            // left, 2-3 middle, 4-5 right.
                            window.Top    = top + ((i % 2) * height);

                            if (i < 2)
                            {
                                window.Left = left;
                            }
                            else if (i < 4)
                            {
                                window.Left = left + width;
                            }
                            else
                            {
                                window.Left = left + (width * 2);
                            }
                        }
                    }

                    break;

                #endregion

                #region 1 || default

                // Reached for one window or more than six; every window gets the whole working
                // area and they overlap exactly.
                default:

                    foreach (Window window in windows)
                    {
                        window.Left   = left;
                        window.Top    = top;
                        window.Width  = width;
                        window.Height = height;
                    }

                    break;

                #endregion
            }
        }
        #endregion

        #endregion

        #endregion

        #region Enums

        /// <summary>
        /// Read only by the two-to-three and six-window layouts; the other counts ignore it.
        /// </summary>
        public enum FavoredDistribution
        {
            AcrossWidth,
            AcrossHeight
        }

        #endregion
    }
}
