namespace Obtanix.ToolKit.Tool.ParameterGroup
{
    /// <summary>
    /// Designer for the ParameterGroup panel: a shareable container of parameter rows.
    /// </summary>
    internal class ParameterGroupDesigner : ShareableParentControlDesigner
    {
    }
}
