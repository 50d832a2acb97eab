// Stand-in for the COM runtime's class registry: makes the object picker and printer search
// stand-ins when Mono creates their [ComImport] classes (through CoCreateInstance of stubs/win32).
using System;
using System.Runtime.InteropServices;

namespace ObjectPickerStandIn
{
    public static class ComRegistration
    {
        private static readonly Guid ObjectPickerClsid = new Guid("17D6CCD8-3B7B-11D2-B9E0-00C04FD8DBF7");
        private static readonly Guid CommonQueryClsid = new Guid("83BC5EC0-6F2A-11D0-A1C4-00AA00C16E65");

        private delegate IntPtr ClassFactory(IntPtr clsid);

        private static ClassFactory m_Factory;

        [DllImport("ole32.dll")]
        private static extern void DalrotoRegisterClassFactory(ClassFactory factory);

        /// <summary>Registers both classes for this process.</summary>
        public static void Register()
        {
            if (m_Factory == null)
            {
                m_Factory = Create;
                DalrotoRegisterClassFactory(m_Factory);
            }
        }

        private static IntPtr Create(IntPtr clsidPointer)
        {
            Guid clsid = (Guid)Marshal.PtrToStructure(clsidPointer, typeof(Guid));
            if (clsid == ObjectPickerClsid)
            {
                return Marshal.GetIUnknownForObject(new DirectoryObjectPicker());
            }
            if (clsid == CommonQueryClsid)
            {
                return Marshal.GetIUnknownForObject(new PrinterQuery());
            }
            return IntPtr.Zero;
        }
    }
}
