namespace Obtanix.ToolKit.Search
{
    /// <summary>
    /// All all objects in the UI must be cast to a INavigationAdaptor in order 
    /// to be a part of the search UI.
    /// </summary>
    public interface INavigationAdaptor
    {
        /// <summary>
        /// The actual UI object.
        /// </summary>
        object NavigationObject { get; }
        
        /// <summary>
        /// The name of the object being navigated to.
        /// </summary>
        string ObjectName { get; }
    }
}
