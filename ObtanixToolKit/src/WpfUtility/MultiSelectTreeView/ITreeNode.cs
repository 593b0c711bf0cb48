namespace Obtanix.ToolKit.WpfUtility.MultiSelectTreeView
{
    /// <summary>
    /// Interface defines the interface of the tree node items.
    /// </summary>
    internal interface ITreeNode
    {
        /// <summary>
        /// get number of tree node items
        /// </summary>
        int ChildCount { get;}

        /// <summary>
        /// get the tree node name
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Whether or not this TreeNode matches the search criteria
        /// </summary>
        bool MatchesCriteria { get; }
    }
}
