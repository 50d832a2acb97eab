/*
 * Implicit values 0 to 4, so default(TRACKING_STATUS) is TRACKING_ERROR.
 */
namespace DalroTo.VelmeBex.EVTANEX
{
    public enum TRACKING_STATUS
    {
        TRACKING_ERROR,
        TRACKING_OFF,
        TRACKING_ON,
        TRACKING_NOTAVAILABLE,
        TRACKING_VALUEUNKNOWN,
    }
}
