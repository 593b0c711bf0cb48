/*
 * Shared RoutedCommand slots, grouped by area, for tool, settings, connection, page and editing
 * actions. Every field starts as null and can be written, so each one must be given a
 * RoutedCommand before it is bound. Routed commands match bindings by instance, so bindings made
 * with an old value do not respond to a replacement instance.
 */
using System.Windows.Input;

namespace Obtanix.ToolKit.WpfUtility.Commands
{
    public class ToolKitCommands
    {
        //Navigation Commands
        public static RoutedCommand OpenTool = null;
        public static RoutedCommand CloseTool = null;
        public static RoutedCommand CreateSealedTool = null;
        public static RoutedCommand Exit = null;
        public static RoutedCommand LoadApplication = null;
        public static RoutedCommand ShowDesignToolsWindow = null;

        public static RoutedCommand SaveValues = null;

        //Settings Commands
        public static RoutedCommand OpenSettings = null;
        public static RoutedCommand OpenSettingsFile = null;
        public static RoutedCommand SaveSettingsFromDevice = null;

        //Connection Commands
        public static RoutedCommand Disconnect = null;
        public static RoutedCommand Connect = null;

        //Wrote Commands for interactive design object Events
        public static RoutedCommand NextPage = null;
        public static RoutedCommand PreviousPage = null;
        public static RoutedCommand InsertPageBefore = null;
        public static RoutedCommand InsertPageAfter = null;
        public static RoutedCommand PageNavigateBackward = null;
        public static RoutedCommand PageNavigateForward = null;
        public static RoutedCommand DeletePage = null;

        public static RoutedCommand BringToFront = null;
        public static RoutedCommand Search = null;
        public static RoutedCommand SendToBack = null;
        public static RoutedCommand ShowAllHistory = null;

        /// <summary>
        /// These fields are separate from ApplicationCommands.Undo and Redo, so bindings for those
        /// built-in commands do not handle these once they are assigned.
        /// </summary>
        public static RoutedCommand Undo = null;
        public static RoutedCommand Redo = null;
    }
}
