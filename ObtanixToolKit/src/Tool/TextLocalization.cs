namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// User message texts of the tool components.
    /// </summary>
    public static class TextLocalization
    {
        public const string MessageComponentsCanNotBeEmpty = "The value can not be empty.";
    }
}
