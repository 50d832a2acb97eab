using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace DalroTo.Common.Native
{
    /// <summary>
    /// P/Invoke declaration of the storage medium release.
    /// </summary>
    public static class Ole32
    {
        [DllImport("ole32.dll")]
        public static extern void ReleaseStgMedium(ref STGMEDIUM pmedium);
    }
}
