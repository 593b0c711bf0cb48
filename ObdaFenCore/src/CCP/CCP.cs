namespace ObdaFen.Core.CCP
{
    using System.Reflection.Emit;
    using System.Xml.Serialization;
}
