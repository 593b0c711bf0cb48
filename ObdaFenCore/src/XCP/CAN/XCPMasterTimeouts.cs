/*
 * Holds seven timeout values, T1 through T7, as settable integers; the constructor starts each one
 * at DEFAULT_TIMEOUT (1000) until a caller overrides it.
 */
namespace ObdaFen.Core.XCP.CAN
{
  public sealed class XCPMasterTimeouts
  {
    public const int DEFAULT_TIMEOUT = 1000;

    public int T1 { get; set; }
    public int T2 { get; set; }
    public int T3 { get; set; }
    public int T4 { get; set; }
    public int T5 { get; set; }
    public int T6 { get; set; }
    public int T7 { get; set; }

    public XCPMasterTimeouts()
    {
      T1 = DEFAULT_TIMEOUT;   
      T2 = DEFAULT_TIMEOUT;
      T3 = DEFAULT_TIMEOUT;
      T4 = DEFAULT_TIMEOUT;
      T5 = DEFAULT_TIMEOUT;
      T6 = DEFAULT_TIMEOUT;
      T7 = DEFAULT_TIMEOUT;
    }
  }
}
