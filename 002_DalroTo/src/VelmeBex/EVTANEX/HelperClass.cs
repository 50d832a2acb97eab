/*
 * Wraps Windows services used by the EVTANEX tools: a WMI lookup for user accounts, helpers that
 * escape strings and turn hex text into SIDs, winspool calls that list printers and ports, smart
 * card reader enumeration, and XcvData exchanges with the "DalroTo PrintToStorage" port monitor.
 * The winspool and smart card methods first ask the API for a size, then allocate unmanaged
 * memory, call again and copy fixed-size records out by pointer stride. SetPortMonitorConfig and
 * CheckPortConfigurations share one sequence: EnumPPPorts finds the monitor's ports, OpenPrinter
 * opens the monitor's Xcv handle, XcvData runs once per port, then ClosePrinter. Unmanaged buffers
 * are freed in finally blocks, so each pointer is set to IntPtr.Zero when it is freed early.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Management;
using System.Text;
using System.Security.Principal;

using DalroTo.Common.Logging;
using DalroTo.Common.NativeMethods;

namespace DalroTo.VelmeBex.EVTANEX
{
   /// <summary>
   /// <para>This object provides access to miscellaneous support methods.</para>
   /// </summary>
   public static class HelperClass
   {
      //Checks the User name.
      public static bool CheckUserName(string userName)
      {
         // Any failure, including a null userName or a WMI error, is caught and reported as false,
         // so false means either "no such account" or "could not check".
         try
         {
            string queryNT = "SELECT * FROM Win32_UserAccount WHERE Name=\"";
            if (userName.Contains("\\"))
            {
               int pos = userName.IndexOf("\\");
               queryNT = queryNT + EscapeWqlValue(userName.Substring(pos + 1)) + "\"";
               queryNT = queryNT + "AND Domain=\"" + EscapeWqlValue(userName.Substring(0, pos)) + "\"";
            }
            else
            {
               queryNT = queryNT + EscapeWqlValue(userName) + "\"";
            }
            ObjectQuery query = new ObjectQuery(queryNT);
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);
            bool found = false;
            // The rows are not read; the loop only detects whether the query returned at least one
            // account.
            foreach (ManagementObject result in searcher.Get())
            {
               found = true;
            }
            if (!found)
            {
               return false;
            }
         }
         catch (Exception)
         {
            return false;
         }

         return true;
      }

      // Escapes a value for use inside a double-quoted WQL string literal.
      private static string EscapeWqlValue(string value)
      {
         // Backslashes are doubled before quotes are escaped, so the backslash added in front of a
         // quote is not doubled again.
         return value.Replace("\\", "\\\\").Replace("\"", "\\\"");
      }

      /// <summary>
      /// Replaces every character from the fixed set with a backslash and two uppercase hex digits
      /// of its low byte; other characters are copied. Null or empty input gives an empty string.
      /// </summary>
      static public string EscapeString(string inputStr)
      {
         if (string.IsNullOrEmpty(inputStr)) return string.Empty;
         char[] inStr = inputStr.ToCharArray();
         // Each input character yields at most three output characters, so (length + 1) * 3 is
         // always large enough; only escIdx characters are turned into the result.
         char[] outStr = new char[(inStr.Length + 1) * 3];
         int escStrIdx = 0;
         for (int i = 0; i < inStr.Length; i++)
         {
            if ("\\()*\"'#$+,.;<>_=".IndexOf(inStr[i]) >= 0)
            {
               outStr[escStrIdx++] = '\\';
               // For '(' (0x28) the high nibble gives '2' and the low nibble gives '8', so "a(b"
               // becomes "a\28b".
               outStr[escStrIdx++] = "0123456789ABCDEF"[(inStr[i] & 0xf0) >> 4];
               outStr[escStrIdx++] = "0123456789ABCDEF"[(inStr[i] & 0x0f)];
            }
            else outStr[escStrIdx++] = inStr[i];
         }

         return new string(outStr, 0, escStrIdx);
      }


      /// <summary>
      /// Reads the hex text two characters at a time into bytes and builds a SecurityIdentifier
      /// from them, e.g. "0105" gives the bytes 0x01, 0x05. Null, empty or odd-length input returns
      /// null.
      /// </summary>
      public static SecurityIdentifier GetObjectSidFromHex(string hex)
      {
         if (string.IsNullOrEmpty(hex) || hex.Length % 2 != 0) return null; //invalid length

         byte[] sidBytes = new byte[hex.Length / 2];
         string byteHex;
         for (int charIdx = 0, byteIdx = 0; charIdx < hex.Length; charIdx += 2, byteIdx++)
         {
            byteHex = hex.Substring(charIdx, 2);
            // A pair that is not hex makes Convert.ToByte throw FormatException, which this method
            // does not catch.
            sidBytes[byteIdx] = Convert.ToByte(byteHex, 16);
         }
         // The SID is read from offset 0 of the byte array, so the text must hold the binary SID
         // from its first byte.
         return new SecurityIdentifier(sidBytes, 0);
      }

      private const uint PRINTER_ENUM_LOCAL = 0x00000002;
      private const uint PRINTER_ENUM_SHARED = 50;
      private const uint PRINTER_ENUM_NAME = 0x00000008;

      private const uint ERROR_INSUFFICIENT_BUFFER = 122;
      private const uint ERROR_MORE_DATA = 234;

      /// <summary>
      /// Enumerates all printers on a specific server
      /// </summary>
      /// <param name="strServerName"> server name is needed</param>
      /// <returns>An object of type PRINTER_INFO_2 contains all printer information</returns>
      public static List<PRINTER_INFO_2> GetPrinterList(string strServerName)
      {
         uint cbNeeded = 0;
         uint cReturned = 0;
         IntPtr pPrinterEnum = IntPtr.Zero;
         // With no server name the local printers are listed; with a name, the name flag is used
         // and the server is addressed by UNC name.
         uint flags = PRINTER_ENUM_LOCAL;
         Logger logger = new Logger("HelperClass::GetPrinterList");
         if (!string.IsNullOrEmpty(strServerName))
         {
            flags = PRINTER_ENUM_NAME;
            // "srv" becomes "\\srv"; a name that already starts with two backslashes is kept.
            if (!strServerName.StartsWith(@"\\"))
            {
               strServerName = @"\\" + strServerName;
            }
         }

         try
         {
            // The first call passes no buffer and only fills cbNeeded; if it succeeds anyway there
            // is nothing to list, so an empty list is returned.
            if (EnumPrinters(flags, strServerName, 2, IntPtr.Zero, 0, ref cbNeeded, ref cReturned))
            {
               return new List<PRINTER_INFO_2>();
            }
            // Only the "buffer too small" or "more data" errors mean the sizing call worked; any
            // other error is logged and null is returned.
            if (Marshal.GetLastWin32Error() != ERROR_INSUFFICIENT_BUFFER &&
             Marshal.GetLastWin32Error() != ERROR_MORE_DATA)
            {
               logger.Error("EVTANEX GetPrinterList: " + Marshal.GetLastWin32Error());
               return null;
            }

            // cbNeeded covers the PRINTER_INFO_2 array and the strings it points to, so one block
            // holds both.
            pPrinterEnum = Marshal.AllocHGlobal((int)cbNeeded);

            if (pPrinterEnum == IntPtr.Zero)
            {
               // This exception is caught by the catch below, logged, and the method returns null.
               throw new OutOfMemoryException();
            }
            if (!EnumPrinters(flags, strServerName, 2, pPrinterEnum, cbNeeded, ref cbNeeded, ref cReturned))
            {
               logger.Error("EVTANEX GetPrinterList: EnumPrinters failes.");
               return null;
            }
            long printerAddress = pPrinterEnum.ToInt64();

            List<PRINTER_INFO_2> printers = new List<PRINTER_INFO_2>();
            for (uint i = 0; i < cReturned; i++)
            {
               // The records lie back to back, so each one is read at the current address and the
               // address then moves on by the managed size of PRINTER_INFO_2.
               PRINTER_INFO_2 printer = (PRINTER_INFO_2)Marshal.PtrToStructure(new IntPtr(printerAddress), typeof(PRINTER_INFO_2));
               if (flags == PRINTER_ENUM_NAME)
               {
                  // Remote names come back as "\\server\printer"; only the text after the last
                  // backslash is kept, e.g. "\\srv\Laser1" becomes "Laser1".
                  int pos = printer.pPrinterName.LastIndexOf("\\");
                  if (pos >= 0)
                  {
                     printer.pPrinterName = printer.pPrinterName.Substring(pos + 1);
                  }
               }

               printerAddress = printerAddress + Marshal.SizeOf(typeof(PRINTER_INFO_2));
               printers.Add(printer);
            }
            return printers;
         }
         catch (Exception e)
         {
            logger.Error("EVTANEX GetPrinterList: " + e.ToString());
         }
         finally
         {
            // Freed only after all records are copied, because the strings in each record point
            // into this buffer.
            if (pPrinterEnum != IntPtr.Zero)
               Marshal.FreeHGlobal(pPrinterEnum); // clean-up unmanaged allocated memory
         }

         return null;
      }

      #region Event Handler


      /// <summary>
      /// Passed to OpenPrinter by pointer; only DesiredAccess is set, and both pointer fields stay
      /// IntPtr.Zero.
      /// </summary>
      public struct PRINTER_DEFAULTS
      {
         public IntPtr pDatatype;
         public IntPtr pDevMode;
         public int DesiredAccess;
      }

      /// <summary>
      /// Administer access on the Xcv handle, which is asked for before the SetPortConfig and
      /// GetPortConfig calls.
      /// </summary>
      private const int SERVER_ACCESS_ADMINISTER = 0x00000001;

      /// PORT INFO - See MSDN for more information regarding these structures.
      //
      [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
      public struct PORT_INFO_2
      {
         /// <summary>
         /// The string fields are pointers in the native record and are copied into managed strings
         /// by PtrToStructure; EnumPPPorts reads pPortName and pMonitorName.
         /// </summary>
         [MarshalAs(UnmanagedType.LPTStr)]
         public string pPortName;
         [MarshalAs(UnmanagedType.LPTStr)]
         public string pMonitorName;
         [MarshalAs(UnmanagedType.LPTStr)]
         public string pDescription;
         /// <summary>
         /// Bit flags, so one port can carry several values, e.g. WRITE | READ = 0x3.
         /// </summary>
         public PortType fPortType;
         internal int Reserved;
      }

      public enum PortType : int
      {
         WRITE = 0x1,
         READ = 0x2,
         REDIRECTED = 0x4,
         NET_ATTACHED = 0x8
      }

      /// <summary>
      /// Returns true on success; the last Win32 error is kept because SetLastError is true, which
      /// GetPrinterList relies on.
      /// </summary>
      [DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
      public static extern bool EnumPrinters(UInt32 Flags, String Name, UInt32 Level, IntPtr pPrinterEnum, UInt32 cbBuf, ref UInt32 pcbNeeded, ref UInt32 pcReturned);

      [DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
      static extern Int32 OpenPrinter(string pPrinterName, out IntPtr phPrinter, IntPtr pDefault);

      [DllImport("winspool.drv", SetLastError = true)]
      static extern Int32 ClosePrinter(IntPtr hPrinter);

      /// <summary>
      /// Returns nonzero on success; EnumPPPorts uses it with the same size-then-fill pattern as
      /// EnumPrinters.
      /// </summary>
      [DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
      private static extern Int32 EnumPorts(
      String pName,
      Int32 Level,
      IntPtr lpbPorts,
      Int32 cbBuf,
      ref Int32 pcbNeeded,
      ref Int32 pcReturned);

      /// <summary>
      /// The call succeeds only when it returns true and pwdStatus is 0; both methods that use it
      /// check both values.
      /// </summary>
      [DllImport("winspool.drv", CharSet = CharSet.Auto, SetLastError = true)]
      private static extern bool XcvData(
         IntPtr hXcv,
        [MarshalAs(UnmanagedType.LPTStr)] string pszDataName,
        IntPtr pInputData,
        Int32 cbInputData,
        IntPtr pOutputData,
        Int32 cbOutputData,
        out Int32 pcbOutputNeeded,
        out Int32 pwdStatus);

      const int MAX_PATH = 260;
      const int PORT_TYPE_UNKNOWN = 0;
      const int PORT_TYPE_LOCAL = 1;
      const int PORT_TYPE_REMOTE = 2;
      const int PORT_CONFIG_VER1 = 1;
      const int PORT_CONFIG_VER2 = 2;
      const int PORT_CONFIG_VER3 = 3;
      const int ERROR_SUCCESS = 0;

      /// <summary>
      /// Used both to build the Xcv open string and to pick out the ports that belong to this
      /// monitor.
      /// </summary>
      const string PORTMONITORNAME = "DalroTo PrintToStorage";

      /// <summary>
      /// The strings are inline fixed buffers of MAX_PATH characters, not pointers, so the struct
      /// has one fixed size for marshaling.
      /// </summary>
      [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
      public struct FMP_REMOTE_PORT_CONFIG
      {
         [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
         public String szServer;
         [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
         public String szPath;
         public short uPort;
      };

      [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
      public struct FMP_LOCAL_PORT_CONFIG
      {
         [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
         public String szDummy;
      };

      [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
      public struct FMP_USER_PORT_CONFIG
      {
         [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
         public String szUser;
         [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
         public String szPwd;
      };

      /// <summary>
      /// All three layouts start at offset 0, so the union is as large as its biggest member and
      /// only one view is meaningful at a time.
      /// </summary>
      [StructLayout(LayoutKind.Explicit)]
      public struct FMP_PORT_CONFIG_UNION
      {
         [FieldOffset(0)]
         public FMP_LOCAL_PORT_CONFIG lc;
         [FieldOffset(0)]
         public FMP_REMOTE_PORT_CONFIG rc;
         [FieldOffset(0)]
         public FMP_USER_PORT_CONFIG uc;
      };

      /// <summary>
      /// The layout sent by SetPortMonitorConfig and read back by CheckPortConfigurations; each
      /// string field is an inline MAX_PATH buffer.
      /// </summary>
      [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
      public struct FMP_PORT_CONFIG_3
      {
         public int dwVersion;
         public int dwType;
         [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
         public String szPortName;
         [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
         public String szDirectory;
         public int dwMode;
         [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
         public String szUser;
         [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
         public String szPwd;
      };

      [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
      public struct FMP_PORT_CONFIG
      {
         public int dwVersion;
         public int dwType;
         [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
         public String szPortName;
         public FMP_PORT_CONFIG_UNION portConf;
      };
      /// <summary>
      /// Writes the storage user name and password into the config of every port owned by the
      /// monitor. It returns true when there are no such ports or all ports were set, and false on
      /// the first failure.
      /// </summary>
      public static bool SetPortMonitorConfig(string strServer, string strStorageUserName, string strPwd, out int dwLastError)
      {
         // Stays -1 unless OpenPrinter, ClosePrinter or an exception supplies a Win32 error; a
         // failed XcvData leaves it at -1.
         dwLastError = -1;
         Logger logger = new Logger("HelperClass::SetPortMonitorConfig");
         List<string> ports = EnumPPPorts(strServer, logger);
         // No ports means nothing to set; the method returns before any memory is allocated or a
         // handle is opened.
         if (ports.Count == 0)
         {
            return true;
         }

         PRINTER_DEFAULTS defaults = new PRINTER_DEFAULTS();
         IntPtr phPrinter = IntPtr.Zero;
         IntPtr pInputData = IntPtr.Zero;
         // This block is allocated before the try, so every path that leaves the method must free
         // it; the finally block covers this.
         IntPtr pPD = Marshal.AllocHGlobal(Marshal.SizeOf(defaults));
         defaults.DesiredAccess = SERVER_ACCESS_ADMINISTER;
         Marshal.StructureToPtr(defaults, pPD, false);

         string sPrinter;
         if (!string.IsNullOrEmpty(strServer))
         {
            // Local form ",XcvMonitor DalroTo PrintToStorage"; remote form adds "\\server\" in
            // front.
            sPrinter = $@"\\{strServer}\,XcvMonitor {PORTMONITORNAME}";
         }
         else
         {
            sPrinter = $@",XcvMonitor {PORTMONITORNAME}";
         }

         try
         {
            if (OpenPrinter(sPrinter, out phPrinter, pPD) == 0)
            {
               dwLastError = Marshal.GetLastWin32Error();
               logger.Error("SetPortMonitorConfig: Opening port {0} failed with error {1}.", sPrinter, dwLastError);
               // Zeroed after freeing so the finally block does not free the same pointer a second
               // time.
               Marshal.FreeHGlobal(pPD);
               pPD = IntPtr.Zero;
               return false;
            }

            for (int i = 0; i < ports.Count; ++i)
            {
               int bufferSize;
               int retStatus;
               FMP_PORT_CONFIG_3 portConfig = new FMP_PORT_CONFIG_3();
               // The managed size of the struct with its inline MAX_PATH buffers is both the
               // allocation size and the input length given to XcvData.
               bufferSize = Marshal.SizeOf(portConfig);

               pInputData = Marshal.AllocHGlobal(Marshal.SizeOf(portConfig));
               portConfig.dwVersion = PORT_CONFIG_VER3;
               portConfig.dwType = PORT_TYPE_LOCAL;
               portConfig.szUser = strStorageUserName;
               portConfig.szPwd = strPwd;
               portConfig.szPortName = ports[i];
               portConfig.dwMode = 0;
               portConfig.szDirectory = string.Empty;
               Marshal.StructureToPtr(portConfig, pInputData, false);

               // The first port that fails stops the loop; its input buffer is then freed by the
               // finally block.
               if (!XcvData(phPrinter, "SetPortConfig", pInputData, bufferSize, IntPtr.Zero, 0, out bufferSize, out retStatus) || retStatus != 0)
               {
                  logger.Error("SetPortMonitorConfig: XcvData on port {0} failed with error {1} and retStatus {2}.", ports[i], Marshal.GetLastWin32Error(), retStatus);
                  ClosePrinter(phPrinter);
                  return false;
               }
               // Freed on each pass, because the next pass allocates a new buffer into the same
               // variable.
               Marshal.FreeHGlobal(pInputData);
               pInputData = IntPtr.Zero;
            }

            // A failed close counts as a failure even though all ports were written.
            if (ClosePrinter(phPrinter) == 0)
            {
               logger.Error("SetPortMonitorConfig: Closing port failed with error {0}.", Marshal.GetLastWin32Error());
               dwLastError = Marshal.GetLastWin32Error();
               Marshal.FreeHGlobal(pPD);
               pPD = IntPtr.Zero;
               return false;
            }
         }
         catch (Exception e)
         {
            logger.Error("SetPortMonitorConfig: Failed with Exception {0} and Error {1}.", e.Message, Marshal.GetLastWin32Error());
            dwLastError = Marshal.GetLastWin32Error();
            return false;
         }
         finally
         {
            // Runs on every exit, including the early returns, and frees whatever has not been
            // freed and zeroed yet.
            if (pPD != IntPtr.Zero)
            {
               Marshal.FreeHGlobal(pPD);
               pPD = IntPtr.Zero;
            }
            if (pInputData != IntPtr.Zero)
            {
               Marshal.FreeHGlobal(pInputData);
               pInputData = IntPtr.Zero;
            }
         }

         return true;
      }

      /// <summary>
      /// Returns the names of the ports whose monitor name matches PORTMONITORNAME, ignoring case.
      /// An EnumPorts failure is logged and gives an empty list, never null.
      /// </summary>
      static private List<string> EnumPPPorts(string strServer, Logger logger)
      {
         int retVal = 0;
         int pcbNeeded = 0;
         int pcReturned = 0;
         IntPtr pPorts = IntPtr.Zero;
         PORT_INFO_2[] ports = null;
         List<string> names = new List<string>();

         // The sizing call is made without a buffer; only pcbNeeded is used from it.
         retVal = EnumPorts(strServer, PORT_CONFIG_VER2, pPorts, 0, ref pcbNeeded, ref pcReturned);

         try
         {
            // One extra byte is added to the size that was reported.
            pPorts = Marshal.AllocHGlobal(pcbNeeded + 1);
            retVal = EnumPorts(strServer, PORT_CONFIG_VER2, pPorts, pcbNeeded, ref pcbNeeded, ref pcReturned);

            if (retVal != 0)
            {
               IntPtr ptr = pPorts;
               ports = new PORT_INFO_2[pcReturned];
               // Fill the input structures with the locations from memory
               for (int i = 0; i < pcReturned; i++)
               {
                  ports[i] = (PORT_INFO_2)Marshal.PtrToStructure(ptr, typeof(PORT_INFO_2));
                  // The comparison ignores case, so "dalroto printtostorage" also matches.
                  if (string.Compare(ports[i].pMonitorName, PORTMONITORNAME, true) == 0)
                  {
                     names.Add(ports[i].pPortName);
                  }
                  // Offset the pointer via sizeof<T> or Marshal.SizeOf<T>.
                  ptr = new IntPtr(ptr.ToInt64() + Marshal.SizeOf(typeof(PORT_INFO_2)));
               }
               // The port strings are already copied into names, so the buffer can be freed in
               // finally.
               ptr = IntPtr.Zero;
            }
            else
            {
               logger.Error("SetPortMonitorConfig: EnumPorts failed with error {0}.", Marshal.GetLastWin32Error());
            }

         }
         finally
         {
            if (pPorts != IntPtr.Zero)
            {
               Marshal.FreeHGlobal(pPorts);
               pPorts = IntPtr.Zero;
            }
         }

         return names;
      }

      #endregion

      #region Card reader support

      [DllImport("WinScard.dll")]
      private static extern uint SCardEstablishContext(
              uint dwScope,
              IntPtr pvReserved1,
              IntPtr pvReserved2,
              out IntPtr phContext
          );
      [DllImport("WinScard.dll")]
      private static extern uint SCardReleaseContext(
             IntPtr phContext
           );
      [DllImport("WinScard.dll", CharSet = CharSet.Ansi)]
      private static extern uint SCardListReaders(
              IntPtr hContext,
              byte[] mszGroups,
              byte[] mszReaders,
              ref uint pcchReaders
              );


      /// <summary>
      /// Lists the PC/SC reader names. It returns null when there are no readers or an exception
      /// occurs, and an empty list when the context cannot be set up or listing fails.
      /// </summary>
      public static List<string> GetCardReaderNames()
      {
         Logger logger = new Logger("HelperClass::GetCardReaderNames");
         IntPtr context = IntPtr.Zero;

         try
         {
            List<string> strReaderNames = new List<string>();
            UInt32 ReaderCnt = 0;

            // The first argument is the scope for the resource manager context; the call returns 0
            // on success.
            uint Stat = SCardEstablishContext(0x00000002, IntPtr.Zero, IntPtr.Zero, out context);

            if (Stat == 0x00000000)
            {
               // List PC/SC card readers installed in the system
               if ((Stat = SCardListReaders(context, null, null, ref ReaderCnt)) == 0x00000000)
               {
                  // A zero count from a successful call makes the method return null rather than
                  // an empty list.
                  if (ReaderCnt == 0)
                  {
                     return null;
                  }

                  // ReaderCnt is the length of the list in single-byte characters, because the
                  // import uses CharSet.Ansi.
                  byte[] baReaderList = new byte[ReaderCnt];
                  if ((Stat = SCardListReaders(context, null, baReaderList, ref ReaderCnt)) == 0x00000000)
                  {
                     ASCIIEncoding ae = new System.Text.ASCIIEncoding();
                     string str = ae.GetString(baReaderList);
                     int iCnt = (int)ReaderCnt;
                     if (iCnt > 0)
                     {
                        char chNull = '\0';
                        // The names are NUL-separated and the list ends with an extra NUL. For
                        // "A\0B\0\0" with a count of 5, "A" is taken and the count drops to 3,
                        // leaving "B\0\0"; "B" is taken, leaving "\0", and the loop stops.
                        while (str[0] != chNull)
                        {
                           int iPos = str.IndexOf(chNull);
                           string strReaderName = str.Substring(0, iPos);
                           strReaderNames.Add(strReaderName);
                           iCnt = iCnt - (strReaderName.Length + 1);
                           str = str.Substring(iPos + 1, iCnt);
                        }
                     }
                  }
               }
               // Release PC/SC resource manager context
               SCardReleaseContext(context);
            }

            // Readers are in the order the API returned them.
            return strReaderNames;
         }
         catch (Exception e)
         {
            logger.Error(e.ToString());
            return null;
         }
      }

      #endregion
      #region Pre-checks

      //Checks if PortConfigurations are availible
      internal static bool CheckPortConfigurations(string strServer)
      {
         // Returns false only when GetPortConfig fails for a port, or when a port has an empty
         // password, user or directory. Having no ports, a failed open, a failed close and
         // exceptions all return true.
         Logger logger = new Logger("HelperClass::CheckPortConfigurations");
         List<string> ports = EnumPPPorts(strServer, logger);
         if (ports.Count == 0)
         {
            return true;
         }

         PRINTER_DEFAULTS defaults = new PRINTER_DEFAULTS();
         IntPtr phPrinter = IntPtr.Zero;
         IntPtr pPD = Marshal.AllocHGlobal(Marshal.SizeOf(defaults));
         IntPtr pPortName = IntPtr.Zero, pInputData = IntPtr.Zero;
         defaults.DesiredAccess = SERVER_ACCESS_ADMINISTER;
         Marshal.StructureToPtr(defaults, pPD, false);

         string sPrinter;
         if (!string.IsNullOrEmpty(strServer))
         {
            sPrinter = $@"\\{strServer}\,XcvMonitor {PORTMONITORNAME}";
         }
         else
         {
            sPrinter = $@",XcvMonitor {PORTMONITORNAME}";
         }

         try
         {
            // A failed open is logged but treated as "nothing to report", so the check passes.
            if (OpenPrinter(sPrinter, out phPrinter, pPD) == 0)
            {
               logger.Error("SetPortMonitorConfig: Opening port {0} failed with error {1}.", sPrinter, Marshal.GetLastWin32Error() );
               Marshal.FreeHGlobal(pPD);
               pPD = IntPtr.Zero;
               return true;
            }

            for (int i = 0; i < ports.Count; ++i)
            {
               int bufferSize;
               int retStatus;
               FMP_PORT_CONFIG_3 portConfig = new FMP_PORT_CONFIG_3();
               bufferSize = Marshal.SizeOf(portConfig);
               pInputData = Marshal.AllocHGlobal(Marshal.SizeOf(portConfig));
               Marshal.StructureToPtr(portConfig, pInputData, false);
               string portName = ports[i];
               // The input to GetPortConfig is the port name as a native string; the zeroed struct
               // buffer receives the output.
               pPortName = Marshal.StringToHGlobalAuto(portName);

               // The input length is the UTF-16 byte count plus one, e.g. "P1" gives 4 + 1 = 5
               // bytes.
               if (!XcvData(phPrinter, "GetPortConfig", pPortName, Encoding.Unicode.GetBytes(portName).Length + 1, pInputData, bufferSize, out bufferSize, out retStatus ) || retStatus != 0)
               {
                  logger.Error("GetPortConfig: XcvData on port {0} failed with error {1} and retStatus {2}.", ports[i], Marshal.GetLastWin32Error(), retStatus );
                  ClosePrinter(phPrinter);
                  return false;
               }
               // The monitor's reply is copied back from the output buffer, replacing the zeroed
               // struct.
               portConfig = (FMP_PORT_CONFIG_3)Marshal.PtrToStructure(pInputData, typeof(FMP_PORT_CONFIG_3));

               // A port is configured only if all three of password, user and directory are
               // non-empty; the first one that is not makes the whole check fail.
               if (portConfig.szPwd.Length < 1
                     || portConfig.szUser.Length < 1
                     || portConfig.szDirectory.Length < 1)
               {
                  ClosePrinter(phPrinter);
                  return false;
               }

               Marshal.FreeHGlobal(pInputData);
               pInputData = IntPtr.Zero;
               Marshal.FreeHGlobal(pPortName);
               pPortName = IntPtr.Zero;
            }

            if (ClosePrinter(phPrinter) == 0)
            {
               logger.Error("SetPortMonitorConfig: Closing port failed with error {0}.", Marshal.GetLastWin32Error() );
               Marshal.FreeHGlobal(pPD);
               pPD = IntPtr.Zero;
               return true;
            }

         }
         catch (Exception e)
         {
            logger.Error("SetPortMonitorConfig: Failed with Exception {0} and Error {1}.", e.Message, Marshal.GetLastWin32Error() );
            // Exceptions are logged but, like open and close failures, do not fail the check.
            return true;
         }
         finally
         {
            if (pPD != IntPtr.Zero)
            {
               Marshal.FreeHGlobal(pPD);
               pPD = IntPtr.Zero;
            }
            if (pInputData != IntPtr.Zero)
            {
               Marshal.FreeHGlobal(pInputData);
               pInputData = IntPtr.Zero;
            }
            if (pPortName != IntPtr.Zero)
            {
               Marshal.FreeHGlobal(pPortName);
               pPortName = IntPtr.Zero;
            }
         }

         return true;
      }


      #endregion
   }
}
