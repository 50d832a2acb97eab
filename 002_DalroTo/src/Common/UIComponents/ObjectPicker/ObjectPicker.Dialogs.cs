using System;
using System.Runtime.InteropServices;

namespace DalroTo.Common.UIComponents.ObjectPicker
{
    public partial class ObjectPicker
    {
        // The directory service object picker dialog (COM class of IDsObjectPicker).
        [ComImport, Guid("17D6CCD8-3B7B-11D2-B9E0-00C04FD8DBF7")]
        protected class ObjectPickerDialog
        {
        }

        // The directory query dialog (COM class of ICommonQuery).
        [ComImport, Guid("83BC5EC0-6F2A-11D0-A1C4-00AA00C16E65")]
        protected class CommonQuery
        {
        }
    }
}
