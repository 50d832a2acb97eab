/*
 * Fixed refresh codes 0 to 4, where only Settings and Printers have silent forms.
 */
namespace DalroTo.VelmeBex.EVTANEX
{
    public enum REFRESHUNIT
    {
        REFRESH_Settings        = 0,
        REFRESH_Printers        = 1,
        REFRESH_All             = 2,
        REFRESH_SILENT_Settings = 3,
        REFRESH_SILENT_Printers = 4,
    }
}
