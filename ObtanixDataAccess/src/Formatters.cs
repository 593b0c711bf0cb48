// Export of parameter values to a document (settings listings).
using Obtanix.Sid.Descriptors;

namespace Obtanix.DataAccess
{
    /// <summary>
    /// Receives a header and parameter values to write out, each value under its hierarchical name.
    /// </summary>
    public interface IExportFormatter
    {
        void RenderHeader(string title, string[,] keyValuePairs, string description);
        void RenderBasicParameter(ParameterName name, string value);
        void RenderBasicParameter(ParameterName name, string value, string units);
        void RenderArrayParameter(ParameterName name, string[] values, string units);
        void RenderLookupTable2DParameter(ParameterName indexName, string[] indexValues, string indexUnits,
            ParameterName outputName, string[] outputValues, string outputUnits);
        void RenderLookupTable3DParameter(ParameterName verticalIndexName, string[] verticalIndexValues, string verticalIndexUnits,
            ParameterName horizontalIndexName, string[] horizontalIndexValues, string horizontalIndexUnits,
            ParameterName outputName, string[] outputValues, string outputUnits);
        void RenderLogicManagerParameter(ParameterName name, string value, string delayOnText, string delayOnValue,
            string delayOffText, string delayOffValue, string delayUnits);
        void Close();
    }
}
