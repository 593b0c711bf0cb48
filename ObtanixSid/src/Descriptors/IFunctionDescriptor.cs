namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// A device function invoked through its invoke data item.
    /// </summary>
    public interface IFunctionDescriptor
    {
        ParameterDescriptor InvokeParameterDescriptor { get; }
    }
}
