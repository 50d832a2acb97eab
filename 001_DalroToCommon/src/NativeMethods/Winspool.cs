/*
 * Declares winspool.drv spooler imports and three wrappers that log and return false instead of
 * passing failures to the caller. ConnectToPrinterDlg and CheckPrinterAvailability follow the same
 * path. Each gets a printer handle, either from the connect dialog or from OpenPrinter by name.
 * Each then calls GetPrinter at level 2 twice, first to learn the buffer size and then to fill an
 * unmanaged buffer. That buffer is marshaled into PRINTER_INFO_2, and its name, server and share
 * go into the caller's dictionary. AddPrinter instead builds a PRINTER_INFO_2 from four required
 * strings and creates the printer. Every wrapper frees its buffer and closes its handle in
 * finally, and all of them write to one shared static logger.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace DalroTo.Common.NativeMethods
{
    public class Winspool
    {
        public const int PORT_TYPE_LOCAL = 0x00000001;
        public const int PORT_CONFIG_VER3 = 3;

        /// <summary>
        /// Pointer members are raw IntPtr, so whoever fills this struct owns the memory they point
        /// to.
        /// </summary>
        public struct PRINTER_DEFAULTS
        {
            public IntPtr pDatatype;
            public IntPtr pDevMode;
            public int DesiredAccess;
        }

        /// <summary>
        /// Each ByValTStr field is a fixed inline buffer of 260 characters, so the struct has a
        /// constant marshaled size and longer strings are truncated by the marshaler.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct FMP_PORT_CONFIG_3 {
            public int dwVersion;
            public int dwType;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szPortName;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szDirectory;
            public int dwMode;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szUser;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szPwd;
        }

        /// <summary>
        /// Bit flags for DesiredAccess, combined with bitwise OR when more than one right is
        /// wanted.
        /// </summary>
        public static class DesiredAccess
        {
            public const Int32 SERVER_ACCESS_ADMINISTER = 0x00000001;
            public const Int32 SERVER_ACCESS_ENUMERATE = 0x00000002;
            public const Int32 PRINTER_ACCESS_ADMINISTER = 0x00000004;
            public const Int32 PRINTER_ACCESS_USE = 0x00000008;
        }

        /// <summary>
        /// Returns a printer handle on success or IntPtr.Zero on failure, and SetLastError lets the
        /// caller read the error through Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("winspool.drv", EntryPoint = "AddPrinter",
            SetLastError = true, CharSet = CharSet.Auto)]
        internal static extern IntPtr AddPrinter(
           string pName,
           uint Level,
           [In] ref PRINTER_INFO_2 pPrinter);

        [DllImport("winspool.drv", EntryPoint = "OpenPrinter",
           SetLastError = true,
           CharSet = CharSet.Auto)]
        public static extern bool OpenPrinter(
           String pPrinterName,
           out IntPtr phPrinter,
           IntPtr pDefault);

        [DllImport("winspool.drv", EntryPoint = "ClosePrinter",
            SetLastError = true,
            CharSet = CharSet.Auto)]
        public static extern int ClosePrinter(
            IntPtr hPrinter);

        /// <summary>
        /// The explicit W entry point matches the LPWStr data name. The return value and pdwStatus
        /// report success separately, so both need checking.
        /// </summary>
        [DllImport("winspool.drv", EntryPoint = "XcvDataW",
            SetLastError = true, CharSet = CharSet.Auto)]
        public static extern bool XcvData(
            IntPtr hXcv,
            [MarshalAs(UnmanagedType.LPWStr)] string pszDataName,
            IntPtr pInputData,
            int cbInputData,
            IntPtr pOutputData,
            int cbOutputData,
            out int pcbOutputNeeded,
            out int pdwStatus);

        /// <summary>
        /// Returns a handle to the printer the user picked, or IntPtr.Zero if nothing was
        /// connected. A non-zero handle must be closed with ClosePrinter.
        /// </summary>
        [DllImport("winspool.drv", EntryPoint = "ConnectToPrinterDlg",
            SetLastError = true, CharSet = CharSet.Auto)]
        internal static extern IntPtr ConnectToPrinterDlg(
            IntPtr hwnd,
            uint flags);

        /// <summary>
        /// With a null buffer and cbBuf 0 this fails but sets pcbNeeded to the size required, which
        /// both readers below use to size their allocation.
        /// </summary>
        [DllImport("winspool.drv", EntryPoint = "GetPrinter",
            SetLastError = true, CharSet = CharSet.Auto)]
        internal static extern bool GetPrinter(
            IntPtr hPrinter,
            uint Level,
            IntPtr pPrinter,
            uint cbBuf,
            ref uint pcbNeeded);

        /// <summary>
        /// Shared by every wrapper in the class, so all their messages carry the same source names.
        /// </summary>
        private static BaseLogger logger = new BaseLogger(
            "DalroTo.Common",
            "Winspool");

        /// <summary>
        /// On success printerInfo2 is overwritten and the keys "name", "server" and "share" are
        /// added to printer. If the dictionary already holds one of these keys, Add throws, and the
        /// catch returns false after printerInfo2 has already been set.
        /// </summary>
        public static bool ConnectToPrinterDlg(
            IntPtr windowHandle,
            ref PRINTER_INFO_2 printerInfo2,
            Dictionary<string, string> printer
            )
        {
            logger.Trace("Enter ConnectToPrinterDlg().");
            if (windowHandle == IntPtr.Zero)
            {
                logger.Error("The argument: windowHandle is zero.");
                logger.Trace("Leave ConnectToPrinterDlg().");
                return false;
            }

            IntPtr hPrinterInfo = IntPtr.Zero;
            IntPtr hPrinter = IntPtr.Zero;

            try
            {
                // Flags 0 shows the dialog with its default behaviour, owned by windowHandle.
                hPrinter = ConnectToPrinterDlg(windowHandle, 0);
                if (hPrinter == IntPtr.Zero)
                {
                    // No error is logged on this path, but finally still runs and writes the trace
                    // line.
                    return false;
                }

                uint cbNeeded = 0;
                // This size query is expected to fail. It counts as an error only when cbNeeded
                // stays 0, because then there is no size to allocate.
                bool success = GetPrinter(hPrinter, 2, hPrinterInfo, 0,
                    ref cbNeeded);

                if (!success && (cbNeeded == 0))
                {
                    logger.Error(
                        "GetPrinter 1 failed: {0}",
                        Kernel32.FormatMessage(
                            Marshal.GetLastWin32Error()));
                    return false;
                }

                // GetPrinter level 2 stores its strings in this same buffer after the struct, so
                // cbNeeded is usually larger than the struct. The buffer has to be read before
                // finally frees it.
                hPrinterInfo = Marshal.AllocHGlobal(
                    (int)cbNeeded);

                success = GetPrinter(
                    hPrinter,
                    2,
                    hPrinterInfo,
                    cbNeeded,
                    ref cbNeeded
                    );

                if (!success)
                {
                    logger.Error(
                        "GetPrinter 2 failed: {0}",
                        Kernel32.FormatMessage(
                            Marshal.GetLastWin32Error()));
                    return false;
                }

                printerInfo2 = (PRINTER_INFO_2)Marshal.PtrToStructure(
                    hPrinterInfo,
                    typeof(PRINTER_INFO_2));

                // Keeps the text after the last backslash. For example, "\\\\SRV\\Office" gives
                // "Office", and a name with no backslash gives index -1 + 1 = 0, so the whole name
                // is kept.
                String printerName = printerInfo2.pPrinterName.Substring(
                    printerInfo2.pPrinterName.LastIndexOf('\\') + 1);
                // A null server name falls back to the local machine name. Replace then strips a
                // leading "\\\\", so "\\\\SRV" becomes "SRV".
                String serverName = printerInfo2.pServerName ??
                    Environment.MachineName;
                serverName = serverName.Replace(@"\\", string.Empty);
                // The share name can be null and is then stored in the dictionary as a null value.
                String shareName = printerInfo2.pShareName;

                printer.Add("name", printerName);
                printer.Add("server", serverName);
                printer.Add("share", shareName);

                return true;
            }
            catch (Exception e)
            {
                logger.Error(e);
                return false;
            }
            finally
            {
                // FreeHGlobal does nothing for IntPtr.Zero, so this is correct even when the
                // method returned before allocating.
                Marshal.FreeHGlobal(hPrinterInfo);
                if (hPrinter != IntPtr.Zero)
                    ClosePrinter(hPrinter);
                logger.Trace("Leave ConnectToPrinterDlg().");
            }
        }

        /// <summary>
        /// Looks a printer up by name and fills printerDict the same way ConnectToPrinterDlg does.
        /// It returns false if printerName is empty, if OpenPrinter fails or if either GetPrinter
        /// call fails.
        /// </summary>
        public static bool CheckPrinterAvailability(
            String printerName,
            Dictionary<String, String> printerDict)
        {
            logger.Trace("Enter CheckPrinterAvailability().");
            if (string.IsNullOrEmpty(printerName))
            {
                logger.Error(
                    "The parameter 'printerName' is null or empty.");
                logger.Trace("Leave CheckPrinterAvailability().");
                return false;
            }

            IntPtr hPrinter = IntPtr.Zero;
            IntPtr hPrinterInfo = IntPtr.Zero;

            try
            {
                // pDefault is IntPtr.Zero, so the printer is opened with default data type, device
                // mode and access.
                if (OpenPrinter(
                        printerName,
                        out hPrinter,
                        IntPtr.Zero))
                {
                    uint cbNeeded = 0;

                    bool success = GetPrinter(hPrinter, 2, hPrinterInfo, 0,
                        ref cbNeeded);

                    if (!success && (cbNeeded == 0))
                    {
                        logger.Error(
                            "GetPrinter 1 failed: {0}",
                            Kernel32.FormatMessage(
                                Marshal.GetLastWin32Error()));
                        return false;
                    }

                    hPrinterInfo = Marshal.AllocHGlobal(
                        (int)cbNeeded);

                    success = GetPrinter(
                        hPrinter,
                        2,
                        hPrinterInfo,
                        cbNeeded,
                        ref cbNeeded
                        );

                    if (!success)
                    {
                        logger.Error(
                            "GetPrinter 2 failed: {0}",
                            Kernel32.FormatMessage(
                                Marshal.GetLastWin32Error()));
                        return false;
                    }

                    PRINTER_INFO_2 printerInfo2 =
                        (PRINTER_INFO_2)Marshal.PtrToStructure(
                            hPrinterInfo,
                            typeof(PRINTER_INFO_2));

                    String printer = printerInfo2.pPrinterName.Substring(
                        printerInfo2.pPrinterName.LastIndexOf('\\') + 1);
                    String serverName = printerInfo2.pServerName ??
                        Environment.MachineName;
                    serverName = serverName.Replace(@"\\", string.Empty);
                    String shareName = printerInfo2.pShareName;

                    printerDict.Add("name", printer);
                    printerDict.Add("server", serverName);
                    printerDict.Add("share", shareName);

                    return true;
                }
            }
            catch (Exception ex)
            {
                // The Win32 error logged here may come from an earlier call rather than from
                // whatever threw the exception.
                logger.Error(
                    "{0} GetLastWin32Error: {1}",
                    ex,
                    Kernel32.FormatMessage(Marshal.GetLastWin32Error()));
                return false;
            }
            finally
            {
                // ClosePrinter is wrapped in its own try so a failure while closing still lets
                // FreeHGlobal and the trace line run.
                try
                {
                    if (hPrinter != IntPtr.Zero)
                    {
                        ClosePrinter(hPrinter);
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(
                        "{0} GetLastWin32Error: {1}",
                        ex,
                        Kernel32.FormatMessage(
                            Marshal.GetLastWin32Error()));
                }

                Marshal.FreeHGlobal(hPrinterInfo);
                logger.Trace("Leave CheckPrinterAvailability().");
            }

            // Reached only when OpenPrinter returns false, because every path inside the if block
            // returns.
            return false;
        }

        /// <summary>
        /// Creates a printer at info level 2 after checking that all four strings are non-empty. It
        /// returns true only when the spooler hands back a non-zero handle, and that handle is
        /// closed in finally.
        /// </summary>
        public static bool AddPrinter(
            String printerName,
            String driverName,
            String portName,
            string printProcessor)
        {
            logger.Trace("AddPrinter...");

            if (string.IsNullOrEmpty(printerName))
            {
                logger.Error(
                    "The parameter 'printerName' is null or empty.");
                logger.Trace("AddPrinter...finished.");
                return false;
            }

            if (string.IsNullOrEmpty(driverName))
            {
                logger.Error(
                    "The parameter 'driverName' is null or empty.");
                logger.Trace("AddPrinter...finished.");
                return false;
            }

            if (string.IsNullOrEmpty(portName))
            {
                logger.Error(
                    "The parameter 'portName' is null or empty.");
                logger.Trace("AddPrinter...finished.");
                return false;
            }

            if (string.IsNullOrEmpty(printProcessor))
            {
                logger.Error(
                    "The parameter 'printProcessor' is null or empty.");
                logger.Trace("AddPrinter...finished.");
                return false;
            }

            IntPtr hPrinter = IntPtr.Zero;

            PRINTER_INFO_2 printerInfo2 = new PRINTER_INFO_2();

            try
            {
                logger.Info("ZeroMemory for PRINTER_INFO_2 struct...");
                Kernel32.ZeroMemory(
                    ref printerInfo2,
                    Marshal.SizeOf(printerInfo2));

                logger.Info("Setting PRINTER_INFO_2 struct...");
                // Only these four members are set. Every other member keeps the default value it
                // got from new PRINTER_INFO_2().
                printerInfo2.pPrinterName = printerName;
                printerInfo2.pPortName = portName;
                printerInfo2.pDriverName = driverName;
                printerInfo2.pPrintProcessor = printProcessor;

                logger.Info(
                    "Adding printer '{0}'...",
                    printerName);

                // Level 2 must match the PRINTER_INFO_2 layout passed by reference, and the server
                // name argument is an empty string.
                hPrinter = AddPrinter(
                    "",
                    2,
                    ref printerInfo2);

                if (hPrinter == IntPtr.Zero)
                {
                    // The last Win32 error is read straight after AddPrinter, before the logging
                    // call that follows it could overwrite it.
                    string systemError = SystemHelper.GetSystemErrorMessage(
                        Marshal.GetLastWin32Error());
                    logger.Error(
                        "The printer '{0}' could not be added. SystemError: {1}",
                        printerName,
                        systemError);
                    return false;
                }

                logger.Info(
                    "Printer '{0}' successfully added.",
                    printerName);

                return true;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                return false;
            }
            finally
            {
                try
                {
                    // The returned handle is not used for anything else and is closed here so it
                    // does not stay open.
                    if (hPrinter != IntPtr.Zero)
                    {
                        logger.Info(
                            "Closing printer '{0}'...",
                            printerName);
                        ClosePrinter(hPrinter);
                        logger.Info(
                            "Printer '{0}' closed...",
                            printerName);
                    }
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                }

                logger.Trace("AddPrinter...finished.");
            }
        }
    }
}
