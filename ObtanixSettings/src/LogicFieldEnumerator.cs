namespace Obtanix.Settings
{
    /// <summary>
    /// Assigns an order to a number of fields that are part of a LMx
    /// </summary>
    public enum LogicFieldEnumerator : uint
    {
        /// <summary>
        /// The numeric values set the field order, so existing entries must not be renumbered.
        /// </summary>
        DelayOn = 0,
        DelayOff = 1,
        UnaryOperator1 = 2,
        BinaryOperator1 = 3,
        UnaryOperator2 = 4,
        BinaryOperator2 = 5,
        UnaryOperator3 = 6,
        InputSelector1 = 7,
        InputSelector2 = 8,
        InputSelector3 = 9
    }
}
