namespace Obtanix.ToolKit.Design.ParameterTree
{
    /// <summary>
    /// ViewModel for a control or container.
    /// </summary>
    public abstract class ComponentListItemViewModel
    {
        /// <summary>
        /// Both values are fixed at construction, and the get-only properties cannot change later,
        /// so no change notification is needed.
        /// </summary>
        public ComponentListItemViewModel(string componentName, string imageSource)
        {
            ComponentName = componentName;
            ImageSource = imageSource;
        }

        /// <summary>
        /// The name of the Control or Container.
        /// </summary>
        public string ComponentName { get; }

        /// <summary>
        /// The path to the icon of the Control or Container.
        /// </summary>
        public string ImageSource { get; }
    }
}
