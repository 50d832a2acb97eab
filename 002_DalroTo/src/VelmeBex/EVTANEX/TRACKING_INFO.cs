/*
 * Names five info kinds with implicit values 0 to 4.
 */
namespace DalroTo.VelmeBex.EVTANEX
{
    public enum TRACKING_INFO
    {
        INFO_STATUS,
        INFO_SERVER,
        INFO_DATABASE,
        INFO_INT_STATUS,
        INFO_CONNSTR
    }
}
