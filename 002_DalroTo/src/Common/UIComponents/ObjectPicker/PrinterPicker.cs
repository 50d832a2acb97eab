/*
 * Opens the shell directory query dialog on a printer search form and turns the chosen objects
 * into DirectoryEntry instances. ShowPrinterPicker marshals the query-window and handler parameter
 * structures into unmanaged memory, creates the CommonQuery COM object and calls OpenQueryWindow.
 * When a data object comes back, CommonQueryResult reads its DsObjectNames block and fills
 * m_PrinterEntry, which ShowPrinterPicker then returns. Because that list is static, all instances
 * share it and each call replaces the previous result; a missing data object or any caught failure
 * leaves it null.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Runtime.InteropServices;

using System.Runtime.InteropServices.ComTypes; // For IDataObject
using System.Windows.Forms;
using DalroTo.Common.Native;

namespace DalroTo.Common.UIComponents.ObjectPicker
{
    public class PrinterPicker : ObjectPicker
    {
        #region Object Picker methods for queries
        // Use the shell query dialog to let the user choose printers from the directory.
        // The results are returned in an IDataObject which contains a DSOBJECTNAMES structure
        // holding offsets to the NULL terminated ADs paths of the chosen objects.
        // At most 500 selections are read.
        static private List<DirectoryEntry> m_PrinterEntry;
        /// <summary>
        /// Throws only for a null data object; every later failure is swallowed and leaves
        /// m_PrinterEntry null.
        /// </summary>
        private static void CommonQueryResult(System.Runtime.InteropServices.ComTypes.IDataObject dataObject)
        {
            // In the commonQuery the results are returned in a dataObject.
            // The object includes the paths of the chosen printers.
            if (dataObject == null)
            {
                throw new ArgumentException("Invalid IDataObject specified.");
            }

            STGMEDIUM stgmedium = new STGMEDIUM();
            stgmedium.tymed = TYMED.TYMED_HGLOBAL;
            stgmedium.unionmember = IntPtr.Zero;
            stgmedium.pUnkForRelease = null;

            FORMATETC formatetc = new FORMATETC();
            // GetFormat registers the DsObjectNames format if needed and returns its id, narrowed
            // to the short cfFormat field.
            formatetc.cfFormat = (short)DataFormats.GetFormat("DsObjectNames").Id;
            formatetc.ptd = IntPtr.Zero;
            formatetc.dwAspect = DVASPECT.DVASPECT_CONTENT;
            // lindex -1 asks for the whole data, and TYMED_HGLOBAL asks for a global memory
            // handle, which GlobalLock below requires.
            formatetc.lindex = -1;
            formatetc.tymed = TYMED.TYMED_HGLOBAL;

            IntPtr ptr = IntPtr.Zero;
            long baseAddress = 0;
            bool isSTGMEDIUMAllocated = false;
            try
            {
                dataObject.GetData(ref formatetc, out stgmedium);
                // Set only after GetData succeeds, so a failing GetData never releases a medium it
                // did not fill.
                isSTGMEDIUMAllocated = true;
                ptr = Kernel32.GlobalLock(stgmedium.unionmember);
                // Name offsets in DSOBJECTNAMES are relative to the start of the locked block; for
                // example, base 0x1000 with offsetName 0x40 reads the string at 0x1040.
                baseAddress = ptr.ToInt64();
                ObjectPickerTypes.DSOBJECTNAMES objects = (ObjectPickerTypes.DSOBJECTNAMES)Marshal.PtrToStructure(ptr, typeof(ObjectPickerTypes.DSOBJECTNAMES));
                // A new list replaces any earlier result; if reading fails midway, the catch
                // discards the partial list.
                m_PrinterEntry = new List<DirectoryEntry>();
                for (int index = 0; index < Math.Min((int)objects.cItems, 500); index++)
                {
                    IntPtr namePtr = new IntPtr(baseAddress + objects.aObjects[index].offsetName);
                    String path = Marshal.PtrToStringUni(namePtr);
                    DirectoryEntry dirEntry = new DirectoryEntry(path);
                    m_PrinterEntry.Add(dirEntry);
                }
            }
            catch (Exception)
            {
                // Errors are not rethrown; callers only see the null list.
                m_PrinterEntry = null;
                return;
            }
            finally
            {
                // Runs on success and failure alike, unlocking before the medium is released.
                if (ptr != IntPtr.Zero)
                {
                    Kernel32.GlobalUnlock(ptr);
                }
                if (isSTGMEDIUMAllocated)
                {
                    Ole32.ReleaseStgMedium(ref stgmedium);
                }
            }
        }

        public List<DirectoryEntry> ShowPrinterPicker(IntPtr parentWindow)
        {
            ObjectPickerTypes.OPENQUERYWINDOW openStruct = new ObjectPickerTypes.OPENQUERYWINDOW();
            ObjectPickerTypes.DSQUERYINITPARAMS queryInitParams = new ObjectPickerTypes.DSQUERYINITPARAMS();
            IntPtr pOpenQueryWindow = IntPtr.Zero;
            IntPtr pQueryInitParams = IntPtr.Zero;
            try
            {
                // Unmanaged copies of both structures; the finally block frees whichever was
                // allocated, whatever the outcome.
                pOpenQueryWindow = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(ObjectPickerTypes.OPENQUERYWINDOW)));
                pQueryInitParams = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(ObjectPickerTypes.DSQUERYINITPARAMS)));
                openStruct.cbStruct = (UInt32)Marshal.SizeOf(openStruct);
                queryInitParams.cbStruct = (UInt32)Marshal.SizeOf(queryInitParams);
                // Save location, scope, server and credentials are passed as empty strings, not
                // null.
                queryInitParams.dwFlags = ObjectPickerFlags.DSQPF_FLAGS.DSQPF_NOSAVE;
                queryInitParams.pDefaultSaveLocation = "";
                queryInitParams.pDefaultScope = "";
                queryInitParams.pPassword = "";
                queryInitParams.pServer = "";
                queryInitParams.pUserName = "";
                // OK/Cancel buttons, opening on the default form, with the form list removed and
                // menus hidden.
                openStruct.dwFlags = ObjectPickerFlags.OQWF_FLAGS.OQWF_OKCANCEL | ObjectPickerFlags.OQWF_FLAGS.OQWF_DEFAULTFORM | ObjectPickerFlags.OQWF_FLAGS.OQWF_REMOVEFORMS | ObjectPickerFlags.OQWF_FLAGS.OQWF_HIDEMENUS;
                Guid CLSID_DsQuery = new Guid("8a23e65e-31c2-11d0-891c-00a024ab2dbb");
                openStruct.clsidHandler = CLSID_DsQuery;
                Guid CLSID_PrinterForm = new Guid("b577f070-7ee2-11d0-913f-00aa00c16e65");
                openStruct.clsidDefaultForm = CLSID_PrinterForm;
                openStruct.pFormParameters = IntPtr.Zero;
                // The parameters must sit in unmanaged memory before their address is stored in
                // pHandlerParameters.
                Marshal.StructureToPtr(queryInitParams, pQueryInitParams, false);
                openStruct.pHandlerParameters = pQueryInitParams;
                ICommonQuery commonQuery = (ICommonQuery)new ObjectPicker.CommonQuery();
                // openStruct is copied only after pHandlerParameters points at the filled pQueryInitParams.
                // Edits made to either struct after its copy do not reach the dialog.
                Marshal.StructureToPtr(openStruct, pOpenQueryWindow, false);
                System.Runtime.InteropServices.ComTypes.IDataObject dataObj;
                commonQuery.OpenQueryWindow(parentWindow, pOpenQueryWindow, out dataObj);
                // Frees the unmanaged copies of the string fields that StructureToPtr made.
                Marshal.DestroyStructure(pQueryInitParams, typeof(ObjectPickerTypes.DSQUERYINITPARAMS));
                // No data object leaves the result null, the same as a failure.
                if (dataObj != null)
                {
                    CommonQueryResult(dataObj);
                }
                else
                {
                    m_PrinterEntry = null;
                }
            }
            catch (Exception)
            {
                // Any exception from the marshalling or COM calls yields null.
                m_PrinterEntry = null;
                return null;
            }
            finally
            {
                if (pOpenQueryWindow != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pOpenQueryWindow);
                }
                if (pQueryInitParams != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pQueryInitParams);
                }
            }
            // The list from CommonQueryResult, empty if no names were read, or null.
            return m_PrinterEntry;
        }

        #endregion
    }
}
