//
// Title:       ObjectPicker.cs
//
// Description: Defines and describes the interface to show an object picker dialog.
//              Object Picker uses an existing directory service object picker dialog, rather than
//              creating its own.
//
// Project:     EVTANEX
//
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Security.Permissions;
using System.Windows.Forms;

using DalroTo.Common.Logging;
using DalroTo.Common.Native;

namespace DalroTo.Common.UIComponents.ObjectPicker
{
    /// <summary>
    /// Implements a object picker dialog allowing the user to select objects of selected type.
    /// </summary>
	public partial class ObjectPicker
    {
        /// <summary>
        /// Class to hold a set of active directory items with some information.
        /// </summary>
        public class ADItem
        {
            /// <summary>
            /// Each field is copied from the matching DS_SELECTION member and can be null when the
            /// dialog supplies no value for it.
            /// </summary>
            public string Name;             // Name of the AD item
            public string ClassName;        // Class name of the AD item
            public string Path;             // Path of the AD item
            public string UPN;              // UPN of the AD item
        }

        /// <summary>The initialized object picker dialog instance (or null if the dialog was not yet initialized).</summary>
        protected IDsObjectPicker objectPickerInstance = null;

        /// <summary>
        /// Protected constructor.
        /// </summary>
        protected ObjectPicker() {
        }

        /// <summary>
        /// Initializes the object picker dialog.
        /// Can be used to re-initialize the object picker dialog for another data selection.
        /// </summary>
        /// <param name="scopeInfo">Defines the behaviour of the dialog.</param>
        /// <param name="singleSelection">
        /// Indicates if the dialog will be allowed to select multiple objects.
        /// </param>
        protected void Init(ObjectPickerTypes.DSOP_SCOPE_INIT_INFO scopeInfo, bool singleSelection) {
            // Cleared before anything can fail, so a failed Init never leaves an older instance
            // that ShowPicker would still use.
            objectPickerInstance = null;
            IntPtr pScopeInfo = IntPtr.Zero;
            IntPtr pInitInfo = IntPtr.Zero;

            // Initialize.
            bool structureMemoryList = false;
            // These flags record whether StructureToPtr finished. DestroyStructure must only run
            // on memory that holds a fully marshalled structure, never on raw AllocHGlobal memory.
            bool structureMemoryDialog = false;
            try {
                // Allocate unmanaged memory to embedd scope information.
                pScopeInfo = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(ObjectPickerTypes.DSOP_SCOPE_INIT_INFO)));
                // pInitInfo will hold a DSOP_INIT_INFO whose aDsScopeInfos points into pScopeInfo. Both buffers
                // therefore have to stay alive together.
                pInitInfo = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(ObjectPickerTypes.DSOP_INIT_INFO)));

                // Marshal the managed structure to unmanaged memory.
                Marshal.StructureToPtr(scopeInfo, pScopeInfo, false);
                // Set only after the copy has succeeded. An exception inside StructureToPtr leaves
                // the flag false, so only FreeHGlobal runs for pScopeInfo.
                structureMemoryList = true;

                ObjectPickerTypes.DSOP_INIT_INFO opInitInfo = new ObjectPickerTypes.DSOP_INIT_INFO();
                // Specify the size of the structure, in bytes.
                opInitInfo.cbSize = (uint) Marshal.SizeOf(opInitInfo);

                // Use the local computer as target computer.
                opInitInfo.pwzTargetComputer = null;
                
                // Specifies the maximum number of DSOP_SCOPE_INIT_INFO structures pointed to by the apDsScopeInfos member.
                opInitInfo.cDsScopeInfos = 1;
                
                // Pointer to an array of DSOP_SCOPE_INIT_INFO structures.
                opInitInfo.aDsScopeInfos = pScopeInfo;
                
                // Check if single selection mode.
                if(singleSelection == true) {
                    // DSOP_FLAG_MULTISELECT is not set so we have the single selection mode.
                    opInitInfo.flOptions = (uint) ObjectPickerFlags.DSOP_INIT_INFO_FLAGS.DSOP_FLAG_SKIP_TARGET_COMPUTER_DC_CHECK;
                } else {
                    // Specify DSOP_FLAG_MULTISELECT to indicate that the user should be allowed to select multiple objects
                    // from the set of selected object types defined by methods defined by the DSOP_SCOPE_INIT_INFO structure.
                    opInitInfo.flOptions = (uint) (
                        ObjectPickerFlags.DSOP_INIT_INFO_FLAGS.DSOP_FLAG_MULTISELECT |
                        ObjectPickerFlags.DSOP_INIT_INFO_FLAGS.DSOP_FLAG_SKIP_TARGET_COMPUTER_DC_CHECK);
                }

                // Set the number of attributes that are being retrieved.
                opInitInfo.cAttributesToFetch = 0;
                
                // Pointer to the set of attributes being retrieved.
                opInitInfo.apwzAttributeNames = IntPtr.Zero;

                // Marshal the managed object picker to unmanaged memory.
                Marshal.StructureToPtr(opInitInfo, pInitInfo, false);
                // From here on the finally block has to destroy the structure in pInitInfo before freeing
                // it.
                structureMemoryDialog = true;

                // Create the object picker dialog.
                // Create the instance of the ObjectPickerDialog class so if exception is thrown during the initialization the exception
                // can be rethrown from this function.
                objectPickerInstance = (IDsObjectPicker) new ObjectPickerDialog();
                // Both buffers are freed in the finally block as soon as Initialize returns. The
                // dialog has to take everything it needs from them during this call.
                objectPickerInstance.Initialize(pInitInfo);
            }
            catch(Exception exp) {
                // Clean-up the instance due to the exception.
                objectPickerInstance = null;

                // Remark!
                // Object picker dialog initialization can fail for at least two reasons:
                //
                //      1) .Net runtime does not support the 'IDsObjectPicker' interface.
                //      2) The computer has no trust relation.
                //
                // Rethrow the exception so we can show some information to the user.
                DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "ObjectPicker.cpp", 80, "Object picker initialization failed with error '{0}'.", exp.Message);
                // Failures are logged and passed on to the caller. objectPickerInstance stays
                // null, so ShowPicker returns null until Init succeeds.
                throw exp;
            }
            finally {
                // pInitInfo is released before pScopeInfo because the structure in pInitInfo refers to pScopeInfo. Either order
                // frees the memory, but this one never leaves pInitInfo pointing to memory that is
                // already gone.
                if(structureMemoryDialog == true) {
                    // Free the previously allocated memory block.
                    Marshal.DestroyStructure(pInitInfo, typeof(ObjectPickerTypes.DSOP_INIT_INFO));
                }
                if(pInitInfo != IntPtr.Zero) {
                    Marshal.FreeHGlobal(pInitInfo);
                }

                if(structureMemoryList == true) {
                    // Free the previously allocated memory block.
                    Marshal.DestroyStructure(pScopeInfo, typeof(ObjectPickerTypes.DSOP_SCOPE_INIT_INFO));
                }
                if(pScopeInfo != IntPtr.Zero) {
                    Marshal.FreeHGlobal(pScopeInfo);
                }
            }
        }

        /// <summary>
        /// Shows the actually initialized object picker dialog.
        /// Before showing the object picker dialog the dialog has to be initialized by a call
        /// to 'Init()'.
        /// </summary>
        /// <param name="parentWindow">Handle of the parent window.</param>
        /// <returns>
        /// IDs of the selected items.
        /// The function returns null if nothing is selected (e.g. user press cancel button) or
        /// if the dialog is not initialized.
        /// </returns>
        protected ADItem[] ShowPicker(IntPtr parentWindow) {
            // This guard makes a missing or failed Init look the same as a cancelled dialog.
            if(objectPickerInstance == null) {
                return null;
            }

            // Declare the object that holds the selected objects.
            System.Runtime.InteropServices.ComTypes.IDataObject pdoSelected = null;

            // Invoke the dialog.
            try {
                // The call blocks until the user closes the dialog. A cancel returns no data
                // object instead of throwing, which the null check below handles.
                objectPickerInstance.InvokeDialog(parentWindow, out pdoSelected);
            } catch(Exception exp) {
                DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "ObjectPicker.cpp", 115, "Object picker dialog failed with error '{0}'.", exp.Message);
                throw exp;
            }

            // Process the selected items.
            if(pdoSelected == null) {
                // pdoSelected is null when the user cancelled or selected nothing.
                return null;
            }

            // The data object is only read here. Its lifetime is left to the COM runtime.
            return ProcessPickerResult(pdoSelected);
        }

        /// <summary>
        /// Extracts the names of the selected items.
        /// </summary>
        /// <param name="dataObject">Data object containing the user picked data.</param>
        /// <returns>
        /// List of ADItem objects containing names, class names and paths of selected AD items.
        /// </returns>
        protected ADItem[] ProcessPickerResult(System.Runtime.InteropServices.ComTypes.IDataObject dataObject) {
			// ShowPicker never passes null, so this only catches direct misuse by a derived class.
			if(dataObject == null) {
				throw new ArgumentException("Invalid dataObject specified.");
			}

            // Declare output.
            ADItem[] res;

            // Allocate required resources.
            STGMEDIUM medium = new STGMEDIUM();
            // These values are overwritten by GetData. The out parameter replaces the whole
            // structure.
            medium.tymed = TYMED.TYMED_HGLOBAL;
            medium.unionmember = IntPtr.Zero;
            medium.pUnkForRelease = null;

            FORMATETC formatting = new FORMATETC();
            // The selection list uses a clipboard format registered by name. GetFormat registers
            // the name if needed and returns its id, which must fit into a short for FORMATETC.
            formatting.cfFormat = (short) DataFormats.GetFormat("CFSTR_DSOP_DS_SELECTION_LIST").Id;
            formatting.ptd = IntPtr.Zero;
            formatting.dwAspect = DVASPECT.DVASPECT_CONTENT;
            // An lindex of -1 asks for all of the data, and TYMED_HGLOBAL requests it as a global
            // memory handle.
            formatting.lindex = -1;
            formatting.tymed = TYMED.TYMED_HGLOBAL;

            IntPtr lockedMemory = IntPtr.Zero;
            long ptr = 0;
            bool mediumValid = false;

            // Process the results.
            try {
                // Query the selected data.
                dataObject.GetData(ref formatting, out medium);
                // Set only once GetData has returned. Without it, a failed GetData would lead to
                // ReleaseStgMedium on an empty medium.
                mediumValid = true;

                // The HGLOBAL must stay locked while the selection array is read. The pointer is
                // kept as a long so it can be moved forward in byte steps.
                lockedMemory = Kernel32.GlobalLock(medium.unionmember);
                ptr = lockedMemory.ToInt64();

                // The format for the buffer returned is:
                //   A ULONG indicating the number of selections, then an array of sizeof(DS_SELECTION)
                //   and data associated with the structure if any is available.

                // The first ULONG indicates the number of DS_SELECTION items held.
                int amount = Marshal.ReadInt32(lockedMemory);
                // An empty selection returns null like a cancel. The finally block still unlocks
                // and releases the medium.
                if(amount == 0) {
                    return null;
                }

                // One item is created per DS_SELECTION. The count is trusted as written by the
                // dialog.
                res = new ADItem[amount];

                // Move pointer 2 ULONG.
                ptr += Marshal.SizeOf(typeof(uint)) * 2;

                // Map selected target data to new items of type 'DS_SELECTION'.
                for(int i = 0; i < amount; i++) {
                    // The array starts after two 32-bit values, the selection count and the
                    // fetched attribute count, which is 8 bytes. Item i is found at base + 8 + i *
                    // SizeOf(DS_SELECTION). For example, with a 40-byte structure, the third item
                    // starts at base + 88.
                    IntPtr cPtr = new IntPtr(ptr);
                    ObjectPickerTypes.DS_SELECTION selectionInfo = (ObjectPickerTypes.DS_SELECTION) Marshal.PtrToStructure(cPtr, typeof(ObjectPickerTypes.DS_SELECTION));

                    // Move pointer 1 DS_SELECTION.
                    ptr += Marshal.SizeOf(typeof(ObjectPickerTypes.DS_SELECTION));

                    // Extract selected item infos.
                    res[i] = new ADItem();
                    // PtrToStructure has already copied the native strings into managed strings,
                    // so these values stay valid after the medium is released below.
                    res[i].Name = selectionInfo.pwzName;
                    res[i].ClassName = selectionInfo.pwzClass;
                    res[i].Path = selectionInfo.pwzADsPath;
                    res[i].UPN = selectionInfo.pwzUPN;
                }
            } finally {
                // The order of unlock and then release is required. Releasing the medium frees the
                // HGLOBAL, and it has to be unlocked before that happens.
                if(lockedMemory != IntPtr.Zero) {
                    Kernel32.GlobalUnlock(lockedMemory);
                }
                if(mediumValid == true) {
                    Ole32.ReleaseStgMedium(ref medium);
                }
            }

            return res;
        } 

		// Interface of the directory service object picker dialog.
		[ComImport, InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown),
		Guid("0C87E64E-3B7A-11D2-B9E0-00C04FD8DBF7")]
		protected interface IDsObjectPicker {
			/// <summary>
			/// Member order must match the native vtable of IDsObjectPicker. Reordering or
			/// inserting methods would call the wrong slot.
			/// </summary>
			void Initialize(IntPtr pInitInfo);

			/// <summary>
			/// The selections arrive as an IDataObject that carries the selection list format read
			/// in ProcessPickerResult.
			/// </summary>
			void InvokeDialog(IntPtr hwndParent, out System.Runtime.InteropServices.ComTypes.IDataObject ppdoSelections);
		}    

		[ComImport, Guid("ab50dec0-6f1d-11d0-a1c4-00aa00c16e65"), 
		InterfaceTypeAttribute(ComInterfaceType.InterfaceIsIUnknown)]
		protected interface ICommonQuery {
			/// <summary>
			/// As with IDsObjectPicker, the single method's position in the vtable is what binds it
			/// to the native call.
			/// </summary>
			void OpenQueryWindow(IntPtr hwndParent, IntPtr pQueryWnd, out System.Runtime.InteropServices.ComTypes.IDataObject ppDataObject);
		}
	}
}
