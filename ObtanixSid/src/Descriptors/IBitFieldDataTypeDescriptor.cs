namespace Obtanix.Sid.Descriptors
{
    /// <summary>
    /// A data type held in a field of a base parameter's value.
    /// </summary>
    public interface IBitFieldDataTypeDescriptor : IDataTypeDescriptor
    {
        ParameterName BaseParameterName { get; }
        IBitFieldDataTypeDescriptor CreateCopy(ParameterName baseParameterName);
        string ExtractFieldValue(TextValue baseValue);
        TextValue InsertFieldValue(TextValue fieldValue, TextValue baseValue);
    }
}
