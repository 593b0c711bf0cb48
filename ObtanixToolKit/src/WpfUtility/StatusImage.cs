namespace Obtanix.ToolKit.WpfUtility
{
    /// <summary>
    /// defines the tree view item's state image
    /// </summary>
    public enum StatusImage
    {
        /// <summary>
        /// there is no image
        /// </summary>
        None = 0,

        /// <summary>
        /// the item has some error state
        /// </summary>
        Error,

        /// <summary>
        /// the item is locked
        /// </summary>
        Lock,

        /// <summary>
        /// the item's value may be out of date
        /// </summary>
        Warning,

        /// <summary>
        /// there is no image (same as None)
        /// </summary>
        NoImage = None
    };
}
