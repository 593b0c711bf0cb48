namespace ObdaFen.Core.XCP
{
    /// <summary>
    /// Address types PBYTE, PWORD, PLONG and DIRECT, numbered 0 to 3.
    /// </summary>
    public enum ADDRESS_TYPE
    {
        PBYTE = 0,
        PWORD = 1,
        PLONG = 2,
        DIRECT = 3
    }
}
