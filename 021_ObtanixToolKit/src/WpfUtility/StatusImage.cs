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
        Lock
    };
}
