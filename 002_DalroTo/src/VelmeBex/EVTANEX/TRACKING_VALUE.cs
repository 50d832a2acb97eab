/*
 * Only 0 and 2 are defined, so a value of 1 has no named member.
 */
namespace DalroTo.VelmeBex.EVTANEX
{
    public enum TRACKING_VALUE
    {
        TRACKING_VALUE_OFF = 0,
        TRACKING_VALUE_ON  = 2
    }
}
