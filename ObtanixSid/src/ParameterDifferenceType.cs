namespace Obtanix.Sid
{
    /// <summary>
    /// A way in which a parameter differs between two SID documents.
    /// </summary>
    public enum ParameterDifferenceType
    {
        DataType,
        AccessType,
        Hidden,
        RangeLimit,
        Expression,
        Security
    }
}
