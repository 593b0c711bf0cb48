namespace Obtanix.ToolKit.WpfUtility
{
    /// <summary>
    /// define the split container orientation
    /// </summary>
    public enum SplitContainerOrientation
    {
        /// <summary>
        /// split container is horizontal;
        /// </summary>
        Horizontal = 0,

        /// <summary>
        /// split container is vertical
        /// </summary>
        Vertical,
    }
}
