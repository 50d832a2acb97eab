/*
 * Manages printer objects for one server in an LDAP directory. The constructor finds a working
 * DirectoryEntry for the container CN=<server>,CN=Printers under the given path and creates that
 * container if it is missing. It tries the path as given, then each IP address the host resolves
 * to, then the host name DNS returns, and throws the last recorded error if none of these gives an
 * entry. Every later call searches or changes objects under that entry, matching a printer by its
 * name and driver attributes. List view columns 0 to 4 map to ID, name, driver, location and
 * comment. After a failed add, the next add switches to names ending in a random ID.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.DirectoryServices;
using System.Net;
using System.Windows.Forms;
using DalroTo.Common.Localization;
using DalroTo.Common.Logging;


namespace DalroTo.VelmeBex.EVTANEX
{
    /// <summary>
    /// LDAP verbindung für das einlesen von ADAM.
    /// </summary>
    public class LdapConnection
    {
        //Internal Value for DalroTo Printerclass in ADAM
        const string ADAM_PRINTERID = @"DalroTo-FMPPrinterID";
        const string ADAM_PRINTERName = @"DalroTo-FMPPrinterName";
        const string ADAM_PRINTERDriver = @"DalroTo-FMPPrinterDriver";
        const string ADAM_PRINTERComment = @"DalroTo-FMPPrinterComment";
        const string ADAM_PRINTERLocation = @"DalroTo-FMPPrinterLocation";
        const string ADAM_PRINTERUNCName = @"DalroTo-FMPPrinterUNCPath";

        /// <summary>
        /// Attribute for the server URL; it is stored on the server container entry itself, not on
        /// a printer object.
        /// </summary>
        const string ADAM_SERVERURL = @"DalroTo-fmpPPServerURL";

        /// <summary>
        /// Relative names placed in front of the last path segment to address the users and
        /// printers containers; see GetCyrarixUserCount, CreateSubFolder and TestDirectoryEntry.
        /// </summary>
        const string ADAM_FOLDERNAMEUser = @"CN=Users";
        const string ADAM_FOLDERNAMEPrinter = @"CN=Printers";
        /// <summary>
        /// Object class given to the per-server container that CreateSubFolder adds under
        /// CN=Printers.
        /// </summary>
        const string ADAM_CLASSNAMESERVERCONTAINER = @"DalroTo-ServerContainer";
        const string ADAM_FOLDERNAMEDalroTo = @"CN=DALROTO";

        const string ADAM_USERDisabled = @"msDS-UserAccountDisabled";

        /// <summary>
        /// Working entry for this server's printer container; every search and change runs under
        /// it. TestDirectoryEntry or CreateSubFolder set it, and a failed test sets it back to
        /// null.
        /// </summary>
        DirectoryEntry m_PPDirectoryEntry;
        /// <summary>
        /// Relative name "CN=" plus the server name; the constructor sets it, and
        /// TestDirectoryEntry sets it again.
        /// </summary>
        string m_ServerName;
        /// <summary>
        /// Start path in upper case; only GetCyrarixUserCount reads it.
        /// </summary>
        string m_StartPath;
        string m_UserName;
        /// <summary>
        /// Kept encrypted; each bind passes it through Encryption.Decrypt first.
        /// </summary>
        string m_PwdEnc;

        /// <summary>
        /// Last exception recorded by TestDirectoryEntry; the constructor rethrows it when no
        /// working entry could be made.
        /// </summary>
        Exception m_lastException;

        /// <summary>
        /// Drawn once per instance from Random.Next(10000000, 99999999), so it always has exactly 8
        /// digits; the fallback naming in AddPrinterToAdam appends it.
        /// </summary>
        int m_RandomPrinterID;
        /// <summary>
        /// Set to true by a failed AddPrinterToAdam so that the next call builds a name ending in
        /// m_RandomPrinterID; set back to false once a call gets past the duplicate search.
        /// </summary>
        bool m_StartRandom;

        //Logging
        Logger logger = new Logger("LdapConnection");

        /// <summary>
        /// Initializes a new instance of the <see cref="LdapConnection"/> class and tests the connection.
        /// </summary>
        /// <param name="path">The LDAP path.</param>
        /// <param name="username">The username.</param>
        /// <param name="password">The encrypted password.</param>
        /// <param name="serverName">Name of the server.</param>
        /// <param name="mainBwWorker">The background worker that may cancel the connection attempts.</param>
        public LdapConnection(string path, string username, string password, string serverName, BackgroundWorker mainBwWorker)
        {
            m_ServerName = "CN=" + serverName;
            // Upper-cased copy for GetCyrarixUserCount; the connection tests below still receive
            // the path in its original case.
            m_StartPath = path.ToUpper();
            m_UserName = username;
            m_PwdEnc = password;
            m_lastException = null;

            Random random = new Random();
            // The ID grows by one on each add that follows a failure, so repeated fallback names
            // still differ.
            m_RandomPrinterID = random.Next(10000000, 99999999);
            m_StartRandom = false;

            string uri = @"LDAP://";
            if (path.ToUpper().StartsWith(uri))
            {
                // First attempt uses the path unchanged; on success TestDirectoryEntry has already
                // set m_PPDirectoryEntry and the address loop is skipped.
                if (!TestDirectoryEntry(serverName, path))
                {
                    String fqdn = path.Substring(uri.Length).Split(':', '/')[0];
                    // Tries each resolved address in turn with the host text replaced in the path,
                    // and stops at the first address whose test succeeds.
                    for (int i = 0; i <= Dns.GetHostEntry(fqdn).AddressList.Length-1; i++)
                    {
                        // Checked before each address, so a cancelled background worker ends the
                        // search by throwing the last recorded exception.
                        if (mainBwWorker != null && mainBwWorker.CancellationPending)
                        {
                            throw m_lastException;
                        }

                        String address = Dns.GetHostEntry(fqdn).AddressList[i].ToString();
                        if (!string.IsNullOrEmpty(address))
                        {
                            // String.Replace swaps every occurrence of the host text in the path,
                            // not only the host part.
                            String addressPath = path.Replace(fqdn, address);

                            if (TestDirectoryEntry(serverName, addressPath))
                            {
                                break;
                            }
                        }
                    }

                    // All addresses failed, so the last try uses the host name as DNS returns it,
                    // which can differ from the text in the path.
                    if (m_PPDirectoryEntry == null)
                    {
                        logger.Info("EVTANEX LdapConnection: No IPAddress works, try with HostName");
                        String hostNamePath = path.Replace(fqdn, Dns.GetHostEntry(fqdn).HostName);

                        TestDirectoryEntry(serverName, hostNamePath);
                    }
                }
            }
            else
            {
                throw new Exception(LocalizedResources.GetString("FAIL_StartLDAPPath"));
            }

            // Reached on every route; if no attempt produced an entry, the constructor fails with
            // the last error from TestDirectoryEntry.
            if (m_PPDirectoryEntry == null)
            {
                throw m_lastException;
            }

            logger.Info("EVTANEX LdapConnection: Create and Test LDAPConnection correctly with path:{0}", path);
        }

        /// <summary>
        /// Creates the sub folder.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="username">The username.</param>
        /// <param name="password">The password.</param>
        private void CreateSubFolder(string path, string username, string password)
        {

            int pos = path.LastIndexOf("/");
            //Insert the printercontainer in front of domain environment
            string DN = string.Format("{0}{1},{2}", path.Substring(0, pos + 1), ADAM_FOLDERNAMEPrinter, path.Substring(pos + 1));

            logger.Info("EVTANEX CreateSubFolder: Search for the following LDAP-Path: {0}", DN);

            // The Printers container is created under the path only when binding to it fails.
            if (!DoesDirectoryEntryExist(DN, username, Encryption.Decrypt(password)))
            {
                try
                {
                    logger.Info("EVTANEX CreateSubFolder: Could not find the LDAP-Path, create container \"Printers\"");
                    DirectoryEntry entry = new DirectoryEntry(path, username, Encryption.Decrypt(password));
                    // Adds a plain container named CN=Printers; nothing is written to the
                    // directory until CommitChanges runs.
                    DirectoryEntry child = entry.Children.Add(string.Format("CN={0}", "Printers"), "container");
                    child.CommitChanges();
                    entry.Dispose();

                }
                catch (System.Runtime.InteropServices.COMException comEx)
                {
                    logger.Info("EVTANEX CreateSubFolder: COMException {0}", comEx.Message);
                    // Any COMException from creating Printers is logged and swallowed, and the
                    // method goes on to create the server container; exceptions of other types
                    // propagate.
                    if (comEx.ErrorCode == -2147019886)
                    {
                        logger.Info("EVTANEX CreateSubFolder: Printer Folder already exists, try to create Subfolder.", comEx.Message);
                    }
                }
            }

            //Schreibe Subfolder für Server
            //Anlegen der Servercontainer nach in Domainenviroment
            logger.Info("EVTANEX CreateSubFolder: Create container {0} for the Server", m_ServerName);
            // Binds to the Printers container and adds CN=<server> with the server container
            // class. The new child becomes the working entry, and any exception here propagates to
            // TestDirectoryEntry.
            DirectoryEntry parent = new DirectoryEntry(DN, username, Encryption.Decrypt(password));
            m_PPDirectoryEntry = parent.Children.Add(m_ServerName, ADAM_CLASSNAMESERVERCONTAINER);
            m_PPDirectoryEntry.CommitChanges();
            parent.Dispose();

            logger.Info("EVTANEX CreateSubFolder: Create SubFolder succeeded");
        }

        /// <summary>
        /// Gets the number of users with devices in ADAM.
        /// </summary>
        /// <returns>The number of users found, 0 on error</returns>
        public int GetCyrarixUserCount()
        {
            // Every error is logged and reported as a count of 0, so a result of 0 can mean either
            // no users or a failure.
            try
            {
                //Insert the usercontainer in front of domain environment
                int pos = m_StartPath.LastIndexOf("/");
                // Same split as in CreateSubFolder, with CN=Users inserted in place of
                // CN=Printers.
                string DN = string.Format("{0}{1},{2}", m_StartPath.Substring(0, pos + 1), ADAM_FOLDERNAMEUser, m_StartPath.Substring(pos + 1));
                // The Users container is searched through an entry of its own, so the working entry
                // stays on this server's container.
                DirectoryEntry usersEntry = new DirectoryEntry(DN, m_UserName, Encryption.Decrypt(m_PwdEnc));
                DirectorySearcher dsGroupsearch = new DirectorySearcher(usersEntry);
                // Counts user objects that carry at least one of the two device attributes.
                dsGroupsearch.Filter = "(&(objectClass=user)(|(DalroTo-ccDevice=*)(DalroTo-ccDevices=*)))";
                // Setting PageSize turns on paged search, so FindAll returns every match instead
                // of stopping at a server's per-request result limit.
                dsGroupsearch.PageSize = 1000;
                SearchResultCollection UserSearchResults = dsGroupsearch.FindAll();
                int userCount = UserSearchResults.Count;
                UserSearchResults.Dispose();
                dsGroupsearch.Dispose();
                usersEntry.Dispose();
                return userCount;
            }
            catch (Exception ex)
            {
                logger.Error("EVTANEX GetUserCount: " + ex.ToString());
                return 0;
            }
        }

        /// <summary>
        /// Gets the printer list from adam.
        /// </summary>
        /// <returns>An list with all printers in ADAM</returns>
        public List<ListViewItem> GetPrinterListFromAdam()
        {
            logger.Info("EVTANEX GetPrinterListFromAdam: Read printerlist from ADAM");
            List<ListViewItem> items = new List<ListViewItem>();
            try
            {
                // Returns null, not an empty list, when there is no working entry;
                // TestDirectoryEntry treats that null as failure.
                if (m_PPDirectoryEntry == null)
                {
                    logger.Error("EVTANEX GetPrinterListFromAdam: DirectoryEntry is null");
                    return null;
                }

                DirectorySearcher dsGroupsearch = new DirectorySearcher(m_PPDirectoryEntry);
                dsGroupsearch.Filter = "objectClass=Printer";
                dsGroupsearch.PageSize = 1000;
                // Only these five attributes are requested from the server for each printer.
                dsGroupsearch.PropertiesToLoad.AddRange(new string[] { ADAM_PRINTERID, ADAM_PRINTERName, ADAM_PRINTERDriver, ADAM_PRINTERLocation, ADAM_PRINTERComment});
                SearchResultCollection printerSearchResults = dsGroupsearch.FindAll();

                foreach (SearchResult printerSearchResult in printerSearchResults)
                {
                    // Array slots match the list view columns: 0 ID, 1 name, 2 driver, 3 location,
                    // 4 comment. A missing attribute leaves its slot null, and only the first
                    // value of each attribute is taken.
                    string[] printerItem = new string[5];

                    // Each result is bound as a DirectoryEntry to read its properties, and that
                    // entry is disposed once the item is built.
                    DirectoryEntry printer = printerSearchResult.GetDirectoryEntry();

                    if (printer.Properties.Contains(ADAM_PRINTERID))
                    {
                        printerItem[0] = Convert.ToString(printer.Properties[ADAM_PRINTERID][0]);
                    }
                    if (printer.Properties.Contains(ADAM_PRINTERName))
                    {
                        printerItem[1] = Convert.ToString(printer.Properties[ADAM_PRINTERName][0]);
                    }
                    if (printer.Properties.Contains(ADAM_PRINTERDriver))
                    {
                        printerItem[2] = Convert.ToString(printer.Properties[ADAM_PRINTERDriver][0]);
                    }
                    if (printer.Properties.Contains(ADAM_PRINTERLocation))
                    {
                        printerItem[3] = Convert.ToString(printer.Properties[ADAM_PRINTERLocation][0]);
                    }
                    if (printer.Properties.Contains(ADAM_PRINTERComment))
                    {
                        printerItem[4] = Convert.ToString(printer.Properties[ADAM_PRINTERComment][0]);
                    }

                    printer.Dispose();
                    items.Add(new ListViewItem(printerItem));
                }
                printerSearchResults.Dispose();
                dsGroupsearch.Dispose();
            }
            catch (Exception e)
            {
                // The partial list is cleared and the exception rethrown, so callers get either
                // the whole list or an exception, never part of the list.
                logger.Error("EVTANEX GetPrinterListFromAdam: {0}", e.Message);
                items.Clear();
                throw e;
            }

            logger.Info("EVTANEX GetPrinterListFromAdam: Reading printerlist from ADAM succeeded");
            return items;
        }

        /// <summary>
        /// Adds the printer to adam.
        /// </summary>
        /// <param name="listViewItem">The list view item.</param>
        public int AddPrinterToAdam(ListViewItem listViewItem, out int printerID)
        {
            // Returns 1 when a new printer object was created, 0 when a printer with the same name
            // and driver exists (its ID goes to printerID), and -1 on any exception. printerID
            // stays 0 unless an existing printer is found.
            logger.Info("EVTANEX AddPrinterToAdam: Add the printer {0} to ADAM", listViewItem.SubItems[1]);
            int returnValue = 0;
            printerID = 0;

            try
            {
                // Set only after a failed add; advancing the ID gives this retry a different
                // suffix from the previous fallback name.
                if (m_StartRandom)
                    m_RandomPrinterID++;

                String SubFolderName;

                if (listViewItem.SubItems[1].Text.StartsWith(@"\\") && !listViewItem.SubItems[1].Text.StartsWith(@"\\http://"))
                {
                    // The server part runs from index 2 up to the first '.', or up to the last
                    // backslash when there is no dot. Example: \\srv.dom\P1 gives srv, and
                    // \\srv\P1 also gives srv.
                    if (listViewItem.SubItems[1].Text.IndexOf(@".") > 0)
                    {
                        SubFolderName = listViewItem.SubItems[1].Text.Substring(2, listViewItem.SubItems[1].Text.IndexOf(@".") - 2);
                    }
                    else
                    {
                        SubFolderName = listViewItem.SubItems[1].Text.Substring(2, listViewItem.SubItems[1].Text.LastIndexOf(@"\") - 2);
                    }

                    if (!m_StartRandom)
                    {
                        //Create a unique and descriptive name [SubFolderName + Printername, at most 63 signs]
                        SubFolderName = SubFolderName + "-" + listViewItem.SubItems[1].Text.Substring(listViewItem.SubItems[1].Text.LastIndexOf(@"\") + 1);
                        // Example: \\srv\P1 gives srv-P1; only names longer than 63 characters are
                        // cut to their first 63.
                        if (SubFolderName.Length > 63)
                        {
                            SubFolderName = SubFolderName.Substring(0, 63);
                        }
                    }
                    else
                    {
                        SubFolderName = SubFolderName + "-" + listViewItem.SubItems[1].Text.Substring(listViewItem.SubItems[1].Text.LastIndexOf(@"\") + 1);
                        if (SubFolderName.Length > 63)
                        {
                            // 55 characters plus the 8-digit ID gives 63 characters. A shorter
                            // name instead has its last 8 characters replaced; a name under 8
                            // characters is replaced whole.
                            SubFolderName = SubFolderName.Substring(0, 55) + m_RandomPrinterID.ToString();
                        }
                        else
                        {
                            // Example: srv-Printer1 (12 characters) keeps its first 4 characters
                            // and, with ID 12345678, becomes srv-12345678.
                            SubFolderName = SubFolderName.Substring(0, Math.Max(0, SubFolderName.Length - 8)) + m_RandomPrinterID.ToString(); 
                        }
                    }
                }
                else
                {
                    if (!m_StartRandom)
                    {
                        //Create a unique and descriptive name [Printername, at most 63 signs]
                        SubFolderName = listViewItem.SubItems[1].Text;
                        if (SubFolderName.Length > 63)
                        {
                            SubFolderName = SubFolderName.Substring(0, 63);
                        }
                    }
                    else
                    {
                        SubFolderName = listViewItem.SubItems[1].Text;
                        if (SubFolderName.Length > 63)
                        {
                            SubFolderName = SubFolderName.Substring(0, 55) + m_RandomPrinterID.ToString();
                        }
                        else
                        {
                            SubFolderName = SubFolderName.Substring(0, Math.Max(0, SubFolderName.Length - 8)) + m_RandomPrinterID.ToString(); 
                        }
                    }
                }

                logger.Info("EVTANEX AddPrinterToAdam: Create Object with name {0}.", SubFolderName);

                int pos = m_PPDirectoryEntry.Path.IndexOf(ADAM_FOLDERNAMEDalroTo);
                DirectorySearcher dsGroupSearch = new DirectorySearcher(m_PPDirectoryEntry);
                // Duplicate check: a printer counts as existing when both name (column 1) and
                // driver (column 2) match. Both values go through HelperClass.EscapeString before
                // they enter the filter.
                dsGroupSearch.Filter = string.Format("(&(objectClass=printer)({0}={1})({2}={3}))", ADAM_PRINTERName, HelperClass.EscapeString(listViewItem.SubItems[1].Text), ADAM_PRINTERDriver, HelperClass.EscapeString(listViewItem.SubItems[2].Text));
                logger.Info("EVTANEX AddPrinterToAdam: Search in ADAM for printerentry with following filter: {0}", dsGroupSearch.Filter);
                SearchResult result = dsGroupSearch.FindOne();
                if (result == null)
                {
                    // The object name is the derived SubFolderName, escaped. Only non-empty
                    // columns become attributes, so an empty cell leaves its attribute unset.
                    DirectoryEntry child = m_PPDirectoryEntry.Children.Add(string.Format("CN={0}", HelperClass.EscapeString(SubFolderName)), "Printer");

                    if (!String.IsNullOrEmpty(listViewItem.SubItems[0].Text))
                    {
                        child.Properties[ADAM_PRINTERID].Add(listViewItem.SubItems[0].Text);
                    }
                    if (!String.IsNullOrEmpty(listViewItem.SubItems[1].Text))
                    {
                        child.Properties[ADAM_PRINTERName].Add(listViewItem.SubItems[1].Text);
                    }
                    if (!String.IsNullOrEmpty(listViewItem.SubItems[2].Text))
                    {
                        child.Properties[ADAM_PRINTERDriver].Add(listViewItem.SubItems[2].Text);
                    }
                    if (!String.IsNullOrEmpty(listViewItem.SubItems[3].Text))
                    {
                        child.Properties[ADAM_PRINTERLocation].Add(listViewItem.SubItems[3].Text);
                    }
                    if (!String.IsNullOrEmpty(listViewItem.SubItems[4].Text))
                    {
                        child.Properties[ADAM_PRINTERComment].Add(listViewItem.SubItems[4].Text);
                    }
                    // If CommitChanges throws, the catch below sets m_StartRandom, so the next
                    // call uses a suffixed name.
                    child.CommitChanges();
                    returnValue = 1;

                    dsGroupSearch.Dispose();
                    m_StartRandom = false;
                }
                else
                {
                    DirectoryEntry existingPrinter = result.GetDirectoryEntry();
                    // An ID that Convert.ToInt32 cannot parse throws into the catch, which returns
                    // -1 and turns on fallback naming.
                    printerID = Convert.ToInt32(existingPrinter.Properties[ADAM_PRINTERID].Value);

                    dsGroupSearch.Dispose();
                    returnValue = 0;
                    m_StartRandom = false;
                }
            }
            catch (Exception e)
            {
                logger.Error("EVTANEX AddPrinterToAdam: " + e.ToString());
                returnValue = -1;
                // Any exception from anywhere in the method turns on random-suffix naming for the
                // next call.
                if (!m_StartRandom)
                    m_StartRandom=true;
            }
            logger.Info("EVTANEX AddPrinterToAdam: Adding the printer will be return with {0}", returnValue.ToString());
            return returnValue;
        }

        /// <summary>
        /// Edits the printer in adam.
        /// </summary>
        /// <param name="listViewItem">The list view item.</param>
        public bool EditPrinterInAdam(ListViewItem listViewItem)
        {
            // Returns true even when no matching printer exists; it returns false only after an
            // exception, which is logged and shown in a message box.
            logger.Info("EVTANEX EditPrinterInAdam: Edit printer {0} in ADAM", listViewItem.SubItems[1]);

            try
            {
                int pos = m_PPDirectoryEntry.Path.IndexOf(ADAM_FOLDERNAMEDalroTo);
                DirectorySearcher dsGroupSearch = new DirectorySearcher(m_PPDirectoryEntry);
                dsGroupSearch.Filter = string.Format("(&(objectClass=printer)({0}={1})({2}={3}))", ADAM_PRINTERName, HelperClass.EscapeString(listViewItem.SubItems[1].Text), ADAM_PRINTERDriver, HelperClass.EscapeString(listViewItem.SubItems[2].Text));
                SearchResult result = dsGroupSearch.FindOne();
                if (result != null)
                {
                    DirectoryEntry child = result.GetDirectoryEntry();
                    // Empty columns are skipped, so an edit cannot clear an attribute; each
                    // non-empty column replaces the stored value.
                    if (!String.IsNullOrEmpty(listViewItem.SubItems[0].Text))
                    {
                        child.Properties[ADAM_PRINTERID].Value = listViewItem.SubItems[0].Text;
                    }
                    if (!String.IsNullOrEmpty(listViewItem.SubItems[1].Text))
                    {
                        child.Properties[ADAM_PRINTERName].Value = listViewItem.SubItems[1].Text;
                    }
                    if (!String.IsNullOrEmpty(listViewItem.SubItems[2].Text))
                    {
                        child.Properties[ADAM_PRINTERDriver].Value = listViewItem.SubItems[2].Text;
                    }
                    if (!String.IsNullOrEmpty(listViewItem.SubItems[3].Text))
                    {
                        child.Properties[ADAM_PRINTERLocation].Value = listViewItem.SubItems[3].Text;
                    }
                    if (!String.IsNullOrEmpty(listViewItem.SubItems[4].Text))
                    {
                        child.Properties[ADAM_PRINTERComment].Value = listViewItem.SubItems[4].Text;
                    }

                    child.CommitChanges();
                }
                dsGroupSearch.Dispose();
                logger.Info("EVTANEX EditPrinterInAdam: Edit printer succeeded");
            }
            catch (Exception e)
            {
                logger.Error("EVTANEX EditPrinterInAdam: " + e.ToString());
                MessageBox.Show(e.Message, LocalizedResources.GetString("MESSAGEBOX_HeaderText"));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Deletes the printer from adam.
        /// </summary>
        /// <param name="listViewItem">The list view item.</param>
        public bool DeletePrinterFromAdam(ListViewItem listViewItem)
        {
            // Returns true even when nothing matched; it returns false only after an exception,
            // which is logged and shown in a message box.
            logger.Info("EVTANEX DeletePrinterFromAdam: Delete printer {0} in ADAM", listViewItem.SubItems[1]);
            try
            {
                int pos = m_PPDirectoryEntry.Path.IndexOf(ADAM_FOLDERNAMEDalroTo);
                DirectorySearcher dsGroupSearch = new DirectorySearcher(m_PPDirectoryEntry);
                dsGroupSearch.Filter = string.Format("(&(objectClass=printer)({0}={1})({2}={3}))", ADAM_PRINTERName, HelperClass.EscapeString(listViewItem.SubItems[1].Text), ADAM_PRINTERDriver, HelperClass.EscapeString(listViewItem.SubItems[2].Text));
                SearchResult result = dsGroupSearch.FindOne();
                if (result != null)
                {
                    // Removes the matched object from the working entry's children, then commits
                    // on that entry.
                    this.m_PPDirectoryEntry.Children.Remove(result.GetDirectoryEntry());
                    this.m_PPDirectoryEntry.CommitChanges();
                }
                dsGroupSearch.Dispose();
                logger.Info("EVTANEX DeletePrinterFromAdam: Delete printer succeeded");
            }
            catch (Exception e)
            {
                logger.Error("EVTANEX DeletePrinterFromAdam: " + e.ToString());
                MessageBox.Show(e.Message, LocalizedResources.GetString("MESSAGEBOX_HeaderText"));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Determines whether [is directory entry correct] [the specified path].
        /// </summary>
        /// <param name="serverName">Name of the server.</param>
        /// <param name="path">The path was used to test.</param>
        /// <returns>
        /// 	<c>true</c> if [is directory entry correct] [the specified path]; otherwise, <c>false</c>.
        /// </returns>
        private bool TestDirectoryEntry(string serverName, string path)
        {
            // Returns true when a working entry is bound and a printer search under it succeeds.
            // Any exception that escapes to the outer catch is recorded, clears m_PPDirectoryEntry
            // and gives false.
            try
            {
                logger.Info("EVTANEX TestDirectoryEntry: CreateDirectoryEntry with path:{0}", path);

                m_ServerName = "CN=" + serverName;
                string serverContainerPath = path.ToUpper();

                //Insert the printercontainer in front of domain environment
                int pos = serverContainerPath.LastIndexOf("/");
                if (pos > 1)
                {
                    serverContainerPath = string.Format("{0}{1},{2},{3}", serverContainerPath.Substring(0, pos + 1), m_ServerName, ADAM_FOLDERNAMEPrinter, serverContainerPath.Substring(pos + 1));
                    logger.Info("EVTANEX TestDirectoryEntry: Try to connect with the new path: \"{0}\"", serverContainerPath);

                    // An existing server container is bound directly; otherwise it is created
                    // first and then bound.
                    if (DoesDirectoryEntryExist(serverContainerPath, m_UserName, Encryption.Decrypt(m_PwdEnc)))
                    {
                        m_PPDirectoryEntry = new DirectoryEntry(serverContainerPath, m_UserName, Encryption.Decrypt(m_PwdEnc));
                    }
                    else
                    {
                        logger.Info("EVTANEX TestDirectoryEntry: Create new SubFolder {0} in ADAM with User {1}", serverName, m_UserName);
                        try
                        {
                            // CreateSubFolder receives the still-encrypted password and decrypts
                            // it itself.
                            CreateSubFolder(path.ToUpper(), m_UserName, m_PwdEnc);
                            m_PPDirectoryEntry = new DirectoryEntry(serverContainerPath, m_UserName, Encryption.Decrypt(m_PwdEnc));
                        }
                        catch (System.Runtime.InteropServices.COMException comEx)
                        {
                            logger.Info("EVTANEX TestDirectoryEntry: COMException {0}: ErrorCode {1}", comEx.Message, comEx.ErrorCode);
                            // Only COM errors are caught here, and each is kept as
                            // m_lastException. For this one error code the container is bound and
                            // tested anyway; other codes fall through to the final check.
                            m_lastException = comEx;
                            //bei Fehler HRESULT wird der LDAPPath scheinbar doch gefunden
                            if (comEx.ErrorCode == -2147019886) 
                            {
                                m_PPDirectoryEntry = new DirectoryEntry(serverContainerPath, m_UserName, Encryption.Decrypt(m_PwdEnc));
                                return GetPrinterListFromAdam() != null;
                            }
                        }
                    }

                }

                // GetPrinterListFromAdam returns a list, returns null when no entry is set, or
                // throws into the catch below, so true means a real search ran.
                return GetPrinterListFromAdam() != null;
            }
            catch (Exception e)
            {
                logger.Error("EVTANEX TestDirectoryEntry: " + e.ToString());
                m_lastException = e;
                m_PPDirectoryEntry = null;
                return false;
            }
        }

        /// <summary>
        /// Adds/Edit the PPServerURL
        /// </summary>
        /// <param name="ppServerURL">PrintServerURL</param>
        /// <returns>True if this function was run positive</returns>
        public bool AddPPServerURL(string ppServerURL)
        {
            logger.Info("EVTANEX AddPPServerURL: Add PPServerURL {0}", ppServerURL);
            try
            {
                // The URL is kept on the server container entry: an existing value is replaced,
                // otherwise the attribute is added. Errors are logged and shown in a message box,
                // and the method then returns false.
                if (m_PPDirectoryEntry.Properties.Contains(ADAM_SERVERURL))
                {
                    logger.Info("EVTANEX AddPPServerURL: The PPServerURL Attribute already exist.");
                    m_PPDirectoryEntry.Properties[ADAM_SERVERURL].Value = ppServerURL;
                }
                else
                {
                    logger.Info("EVTANEX AddPPServerURL: The PPServerURL Attribute didn´t exist, try to add it.");
                    m_PPDirectoryEntry.Properties[ADAM_SERVERURL].Add(ppServerURL);
                }
                m_PPDirectoryEntry.CommitChanges();
                return true;
            }
            catch (Exception e)
            {
                logger.Info("EVTANEX AddPPServerURL: ERROR while adding PPServerURL with following error: \"{0}\"", e.ToString());
                MessageBox.Show(e.Message, LocalizedResources.GetString("MESSAGEBOX_HeaderText"));
            }
            return false;
        }

        /// <summary>
        /// Gets the PPServerURL.
        /// </summary>
        /// <returns>The PPServerURL</returns>
        public string GetPPServerURL()
        {
            logger.Info("EVTANEX GetPPServerURL: Get Personal Printing ServerURL");
            try
            {
                // Gives an empty string both when the attribute is absent and after an error, so
                // callers cannot tell these two cases apart.
                if (m_PPDirectoryEntry.Properties.Contains(ADAM_SERVERURL))
                {
                    logger.Info("EVTANEX GetPPServerURL: The PPServerURL Attribute exist.");
                    return m_PPDirectoryEntry.Properties[ADAM_SERVERURL].Value.ToString();
                }
                else
                {
                    logger.Info("EVTANEX GetPPServerURL: The PPServerURL Attribute didn´t exist.");
                    return string.Empty;
                }
            }
            catch (Exception e)
            {
                logger.Info("EVTANEX GetPPServerURL: Exception with following error {0}", e.ToString());
                MessageBox.Show(e.Message, LocalizedResources.GetString("MESSAGEBOX_HeaderText"));
            }
            return string.Empty;
        }

        /// <summary>
        /// Determines whether the directory entry of the specified path exists.
        /// </summary>
        /// <param name="path">The path was used to test.</param>
        /// <param name="user">The user.</param>
        /// <param name="password">The password.</param>
        /// <returns>
        /// 	<c>true</c> if the directory entry exists; otherwise, <c>false</c>.
        /// </returns>
        public bool DoesDirectoryEntryExist(string path, string user, string password)
        {
            logger.Info("DoesDirectoryEntryExist... check if {0} exist", path);

            // An empty path is rejected as well as a null one.
            if (string.IsNullOrEmpty(path))
                throw new ArgumentNullException("Path");

            bool exist = false;
            // Without a user name, the static DirectoryEntry.Exists check runs with the current
            // credentials.
            if (string.IsNullOrEmpty(user))
            {
                exist = DirectoryEntry.Exists(path);
            }
            else
            {
                DirectoryEntry entry = null;
                try
                {
                    entry = new DirectoryEntry(path);
                    entry.Username = user;
                    entry.Password = password;

                    try
                    {
                        // Reading Guid forces a bind with the given credentials. A COMException
                        // from that bind counts as not existing, whether the path is missing or
                        // the login is refused; other exceptions propagate.
                        Guid test = entry.Guid;
                        exist = true;
                    }
                    catch (System.Runtime.InteropServices.COMException)
                    {
                        exist = false;
                    }
                }
                finally
                {
                    // Close releases the entry whether or not the Guid read succeeded.
                    if (entry != null)
                        entry.Close();
                }
            }

            if (exist)
                logger.Info("Path {0} exist.", path);
            else
                logger.Info("Path {0} does not exist.", path);

            return exist;
        }
    }
}
