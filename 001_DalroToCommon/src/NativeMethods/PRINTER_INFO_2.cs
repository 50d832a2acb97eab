using System;
using System.Runtime.InteropServices;

namespace DalroTo.Common.NativeMethods
{
	/// <summary>
	/// Structure contains information about a printer, including the name of 
	/// the server the printer is on, the printer name, the comment, location, 
	/// share name, and so on. 
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
	public struct PRINTER_INFO_2 {
		// Pointer to a null-terminated string that specifies the name of 
		// the computer that the printer is attached to. 
		// If this member is NULL, the local computer has the printer. 
		[MarshalAs(UnmanagedType.LPTStr)]
		public string    pServerName;
		// Pointer to a null-terminated string that specifies the printer name. 
		// If the server name member specifies a Windows NT/Windows 2000 server, 
		// followed by a back slash and the share name as in \\mycomputer\myshare, 
		// the UNC printer name is the same as the share name. 
		// In this case, the containing application should call the 
		// WNetAddConnection2 function to connect the client to the print share. 
		[MarshalAs(UnmanagedType.LPTStr)]
		public string    pPrinterName;
		//Pointer to null-terminated string that specifies the printer's
		//network share name. 
		[MarshalAs(UnmanagedType.LPTStr)]
		public string	 pShareName;
		// If the server name member is NULL, the printer name member can be 
		// another local printer. In this case, this member specifies the port name 
		// or the LPT port that the printer is attached to. 
		// If a string that is assigned to this member takes the form "XXXX:", 
		// where "X" is any character, the client setting up a docment should 
		// create the document with a call to the OpenPrinter and the StartDocPrinter 
		// functions instead of using the CreateFile function to open the port. 
		[MarshalAs(UnmanagedType.LPTStr)]
		public string    pPortName;
		// Pointer to a null-terminated string that specifies the name of the driver. 
		[MarshalAs(UnmanagedType.LPTStr)]
		public string    pDriverName;
		// Pointer to a null-terminated string that contains a text description of 
		// the printer's location and other identifying information. 
		// Drivers can use this information to identify a specific printer. 
		[MarshalAs(UnmanagedType.LPTStr)]
		public string    pComment;
		/// <summary>
		/// Pointer to a null-terminated string that gives the physical location of the printer.
		/// </summary>
		[MarshalAs(UnmanagedType.LPTStr)]
		public string	 pLocation;
		// Pointer to a DEVMODE structure that contains data from the driver's private area. 
		// When this member is set by a call to the GetPrinter function, the 
		// function retrieves the driver-defined data as the driver saved it 
		// through the IPrintOemUI interface. It simply points to a block of memory, 
		// however; the data has no meaning for the spooler or the printer's user 
		// interface. 
		public IntPtr    pDevMode;
		// Pointer to a null-terminated string that specifies the full path and file name 
		// of the separator page file in use for this printer, if any. 
		// For more information about separator pages, see SEPARATOR_FILE_1 .
		[MarshalAs(UnmanagedType.LPTStr)]
		public string    pSepFile;
		// Pointer to a null-terminated string that specifies the name of the print processor 
		// that the printer will be using. For more information about print processors, see 
		// Print Processor.
		[MarshalAs(UnmanagedType.LPTStr)]
		public string    pPrintProcessor;

		/// <summary>
		/// The data-type string is marshaled like the other strings. An empty or null value means
		/// no data type is set.
		/// </summary>
		[MarshalAs(UnmanagedType.LPTStr)]        //  Format of the data generated for an enhanced printer. 
		public string    pDatatype;
		// Additional data needed by the processor that a printer is using.
		[MarshalAs(UnmanagedType.LPTStr)]
		public string    pParameters;
		// Pointer to a structure that contains the security descriptor that 
		// specifies permission for this printer.
		public IntPtr    pSecurityDescriptor;
		// Attributes. This member can be one or more of the following values. 
		//PRINTER_ATTRIBUTE_DIRECT  - Indicates that the printer is a direct-printing device.
		//PRINTER_ATTRIBUTE_DEFAULT  - Indicates that the printer is the default printer of the machine on which it was initialized.
		//PRINTER_ATTRIBUTE_SHARED  - Indicates that the printer is a shared printer.
		//PRINTER_ATTRIBUTE_NETWORK  - Indicates that the printer is a network printer connection.
		//PRINTER_ATTRIBUTE_HIDDEN  -  Indicates that the printer is not enumerated. (Windows NT/Windows 2000 only)
		//PRINTER_ATTRIBUTE_LOCAL  - Indicates that the printer is a local printer.
		//PRINTER_ATTRIBUTE_ENABLE_DEVQ  - The printer has been created with scheduling disabled.
		//PRINTER_ATTRIBUTE_KEEPPRINTEDJOBS  - Jobs will not be deleted after they are printed.
		//PRINTER_ATTRIBUTE_DO_COMPLETE_FIRST  - Jobs that have completed printing will be given priority over jobs that have not completed printing.

		public UInt32    Attributes;
		//Specifies the relative priority of this printer. If two or more printers 
		//are associated with a single printer stored on the server, the system directs 
		//each document to the printer with the highest priority. Priorities range from 
		//the highest priority, 1 (MIN_PRIORITY), to the lowest priority, 
		//99 (MAX_PRIORITY). 
		public UInt32    Priority;

		// The default priority assigned to each document sent to this printer. 
		public UInt32    DefaultPriority;

		// Beginning time, in minutes past midnight Greenwich mean time (GMT), 
		// during which the printer is available. If this member is 0 and the UntilTime 
		// member is 0, the printer is always available. 
		public UInt32    StartTime;

		// Ending time, in minutes past midnight (GMT), during which the printer 
		// is available. If this member is 0, the printer is always available. 
		public UInt32    UntilTime;

		// Current status of the print queue, as shown in the Windows NT/Windows 2000 
		// Print Manager window. This member can specify 0 
		// or a combination of the printer status values. 
		public UInt32    Status;

		// The number of jobs in the queue. 
		public UInt32    cJobs;

		// The average number of PPM being printed by this printer 
		// since the spooler was started or continued. 
		public UInt32    AveragePPM;
	}
}
