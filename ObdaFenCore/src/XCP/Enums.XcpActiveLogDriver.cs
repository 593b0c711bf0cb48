/*
 * Message and DAQ list states, plus conversion delegate shapes that each report success as a bool
 * and pass the converted value out.
 */
namespace ObdaFen.Core.XCP
{
    public enum XCPMessageStatus
    {
        Idle,
        ActiveLog,
        ActiveSim
    }

    public enum DAQListDirection
    {
        DAQ = 0,

        /// <summary>
        /// Equals 2, matching EVENT_CHANNEL_DIRECTION.STIM, but DAQ here is 0 while
        /// EVENT_CHANNEL_DIRECTION.DAQ is 1, so casting DAQ between the two enums does not line up.
        /// </summary>
        STIM = (int)EVENT_CHANNEL_DIRECTION.STIM,
    }

    public delegate bool ConvertRationalFunctionHandler(Coefficients coefficents, double value, out double result);

    public delegate bool ConvertBackRationalFunctionHandler(Coefficients coefficients, DATATYPE datatype, double value, out byte[] result, bool littleEndian = true);
    public delegate bool ConvertTableHandler(CompuTab table, double value, out double result);
    public delegate bool ConvertVerbalTableHandler(CompuVerbalTab table, int value, out System.Collections.Generic.KeyValuePair<int, string> result);
    public delegate bool ConvertFormulaHandler(Formula formula, double value, out double result);

}
