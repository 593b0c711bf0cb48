namespace Obtanix.ToolKit.Settings
{
    /// <summary>
    /// Marks the generic settings editor window, so open editors can be found by kind.
    /// </summary>
    public interface IGenericSettingsEditorView
    {
    }
}
