/*
 * Forwards a machine-or-user flag to Userenv.RefreshPolicyEx with option 1 and returns its result.
 */
namespace DalroTo.Common.NativeMethods
{
    public static class UserenvOperation
    {
        public static bool RefreshPolicy(bool machine)
        {
            return Userenv.RefreshPolicyEx(machine, 1);
        }
    }
}
