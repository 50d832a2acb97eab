// Stand-in for the Windows directory object picker (IDsObjectPicker) and the printer search of
// the query dialog (ICommonQuery): they list the directory stand-in's users, computers or
// printers and answer through IDataObject in the layouts the callers read.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Security.Principal;
using System.Text;
using DalroTo.Common.UIComponents.ObjectPicker;

namespace ObjectPickerStandIn
{
    // The COM interfaces of the dialogs, as ObjectPicker.cs declares them (same IIDs).
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("0C87E64E-3B7A-11D2-B9E0-00C04FD8DBF7")]
    internal interface IDsObjectPicker
    {
        void Initialize(IntPtr pInitInfo);

        void InvokeDialog(IntPtr hwndParent, out IDataObject ppdoSelections);
    }

    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("ab50dec0-6f1d-11d0-a1c4-00aa00c16e65")]
    internal interface ICommonQuery
    {
        void OpenQueryWindow(IntPtr parent, IntPtr queryWindow, out IDataObject selection);
    }

    /// <summary>A data object that hands out one block of global memory.</summary>
    internal class GlobalDataObject : IDataObject
    {
        private readonly IntPtr m_Block;

        public GlobalDataObject(IntPtr block)
        {
            m_Block = block;
        }

        public void GetData(ref FORMATETC format, out STGMEDIUM medium)
        {
            // The one block is returned whatever format is asked for, and QueryGetData below
            // accepts every format, while a real selection data object answers only the formats it
            // holds.
            medium = new STGMEDIUM();
            medium.tymed = TYMED.TYMED_HGLOBAL;
            medium.unionmember = m_Block;
            medium.pUnkForRelease = null;
        }

        public void GetDataHere(ref FORMATETC format, ref STGMEDIUM medium) { throw new NotSupportedException(); }
        public int QueryGetData(ref FORMATETC format) { return 0; }
        public int GetCanonicalFormatEtc(ref FORMATETC formatIn, out FORMATETC formatOut) { formatOut = formatIn; return 0; }
        public void SetData(ref FORMATETC formatIn, ref STGMEDIUM medium, bool release) { throw new NotSupportedException(); }
        public IEnumFORMATETC EnumFormatEtc(DATADIR direction) { throw new NotSupportedException(); }
        public int DAdvise(ref FORMATETC format, ADVF advf, IAdviseSink sink, out int connection) { throw new NotSupportedException(); }
        public void DUnadvise(int connection) { throw new NotSupportedException(); }
        public int EnumDAdvise(out IEnumSTATDATA enumAdvise) { throw new NotSupportedException(); }
    }

    /// <summary>The directory object picker: users (and groups) or computers, as the scope asks.</summary>
    internal class DirectoryObjectPicker : IDsObjectPicker
    {
        private const uint DSOP_FLAG_MULTISELECT = 0x1;
        private const uint DSOP_FILTER_COMPUTERS = 0x800;

        private bool m_MultiSelect;
        private bool m_Computers;

        public void Initialize(IntPtr pInitInfo)
        {
            ObjectPickerTypes.DSOP_INIT_INFO init = (ObjectPickerTypes.DSOP_INIT_INFO)Marshal.PtrToStructure(pInitInfo, typeof(ObjectPickerTypes.DSOP_INIT_INFO));
            // Only the first scope and its uplevel filter are read here, while the real picker
            // honours every scope the init info lists.
            ObjectPickerTypes.DSOP_SCOPE_INIT_INFO scope = (ObjectPickerTypes.DSOP_SCOPE_INIT_INFO)Marshal.PtrToStructure(init.aDsScopeInfos, typeof(ObjectPickerTypes.DSOP_SCOPE_INIT_INFO));
            m_MultiSelect = (init.flOptions & DSOP_FLAG_MULTISELECT) != 0;
            m_Computers = (scope.FilterFlags.Uplevel.flBothModes & DSOP_FILTER_COMPUTERS) != 0;
        }

        public void InvokeDialog(IntPtr hwndParent, out IDataObject ppdoSelections)
        {
            ppdoSelections = null;
            List<DirectoryObject> chosen = new PickerWindow(m_Computers ? "Select Computer" : "Select Users", DirectoryObject.Load(m_Computers ? "computer" : "user"), m_MultiSelect).Choose();
            if (chosen == null)
            {
                return;
            }

            // DS_SELECTION_LIST: the count, the fetched attribute count, then one DS_SELECTION each.
            int size = Marshal.SizeOf(typeof(ObjectPickerTypes.DS_SELECTION));
            IntPtr block = Marshal.AllocHGlobal(8 + size * chosen.Count);
            Marshal.WriteInt32(block, chosen.Count);
            // No attributes are fetched: the count is written as 0 whatever attributes the caller
            // asked for, while the real picker returns them with each selection.
            Marshal.WriteInt32(block, 4, 0);
            for (int i = 0; i < chosen.Count; i++)
            {
                DirectoryObject item = chosen[i];
                ObjectPickerTypes.DS_SELECTION selection = new ObjectPickerTypes.DS_SELECTION();
                selection.pwzName = item.Name;
                selection.pwzClass = item.Class;
                selection.pwzUPN = item.Property("userPrincipalName");
                string sid = item.Property("objectSid");
                selection.pwzADsPath = selection.pwzUPN == null && sid != null ? "LDAP://<SID=" + SidHex(sid) + ">" : "LDAP://localhost/" + item.Dn;
                Marshal.StructureToPtr(selection, new IntPtr(block.ToInt64() + 8 + i * size), false);
            }
            ppdoSelections = new GlobalDataObject(block);
        }

        private static string SidHex(string sid)
        {
            SecurityIdentifier identifier = new SecurityIdentifier(sid);
            byte[] binary = new byte[identifier.BinaryLength];
            identifier.GetBinaryForm(binary, 0);
            return string.Concat(binary.Select(b => b.ToString("x2")));
        }
    }

    /// <summary>The query dialog's printer search: the printers (printQueue) of the directory.</summary>
    internal class PrinterQuery : ICommonQuery
    {
        private const int MaxObjects = 500;
        private const int ObjectSize = 16;

        public void OpenQueryWindow(IntPtr parent, IntPtr queryWindow, out IDataObject selection)
        {
            selection = null;
            // The parent window and query window parameters are ignored: every printQueue entry is
            // listed, always with multiple selection, while the real dialog runs the search those
            // parameters describe.
            List<DirectoryObject> chosen = new PickerWindow("Find Printers", DirectoryObject.Load("printQueue"), true).Choose();
            if (chosen == null)
            {
                return;
            }

            // DSOBJECTNAMES: the namespace CLSID, the count and the DSOBJECT array the caller reads
            // (500 entries), then the paths and class names those entries point to.
            int header = 16 + 4 + MaxObjects * ObjectSize;
            List<byte> strings = new List<byte>();
            int[] nameOffsets = new int[chosen.Count];
            int classOffset = header;
            strings.AddRange(Encoding.Unicode.GetBytes("printQueue\0"));
            for (int i = 0; i < chosen.Count; i++)
            {
                nameOffsets[i] = header + strings.Count;
                strings.AddRange(Encoding.Unicode.GetBytes("LDAP://localhost/" + chosen[i].Dn + "\0"));
            }
            IntPtr block = Marshal.AllocHGlobal(header + strings.Count);
            Marshal.Copy(new byte[header], 0, block, header);
            Marshal.WriteInt32(block, 16, chosen.Count);
            for (int i = 0; i < chosen.Count; i++)
            {
                IntPtr entry = new IntPtr(block.ToInt64() + 20 + i * ObjectSize);
                Marshal.WriteInt32(entry, 8, nameOffsets[i]);
                Marshal.WriteInt32(entry, 12, classOffset);
            }
            Marshal.Copy(strings.ToArray(), 0, new IntPtr(block.ToInt64() + header), strings.Count);
            selection = new GlobalDataObject(block);
        }
    }
}
