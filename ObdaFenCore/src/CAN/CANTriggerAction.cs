/*
 * Actions a CAN trigger can take: enable, disable, both, one sample or N samples.
 */
namespace ObdaFen.Core.CAN
{
    public enum CANTriggerAction
    {
        Enable = 0,
        Disable = 1,
        EnableDisable = 2,
        Sample = 3,
        NSamples = 4
    }
}
