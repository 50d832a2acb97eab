/*
 * Names two commands, dialog init and apply, as 0 and 1.
 */
namespace DalroTo.VelmeBex.EVTANEX.GUI.PropertyPages
{
    public enum TRACKING_BACKGROUNDWORKER_COMMAND
    {
        command_initDLG,
        command_applyDLGSettings
    }
}
