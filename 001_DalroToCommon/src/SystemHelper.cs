/*
 * Static utilities for a Windows desktop or service program: XML settings files, three independent
 * string encryption schemes, process launching, a TCP license probe, WMI queries for printers,
 * disks, the OS and installed products, directory ACL changes, network shares through Netapi32,
 * account, SID and domain lookups, and validation and escaping helpers. The methods share no state
 * except one static logger, and most of them write a Trace line on entry and on exit. Several
 * members only work in matched pairs: EncryptString and DecryptString, TeaEncypher and TeaDecypher
 * (built on Encypher and Decypher), and SerializeXmlObjectToReg with DeserializeXmlObjectFromReg.
 * Error handling differs by method: many catch, log and return false, an empty string, 0 or -1,
 * while the ACL, share, account, domain and registry helpers throw to the caller.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Diagnostics;
using System.Collections.Generic;
using System.Management;

namespace DalroTo.Common
{
    /// <summary>
    /// The class holds no instance state, so every member can be called directly. When changing one
    /// half of an encrypt/decrypt pair or the registry serialize/deserialize pair, change the other
    /// half to match, or data written earlier can no longer be read back.
    /// </summary>
    public static class SystemHelper
    {
        /// <summary>
        /// The BaseLogger.
        /// </summary>
        private static BaseLogger logger = new BaseLogger("DalroTo.Common", "SystemHelper");

        /// <summary>
        /// Log assembly versions.
        /// </summary>
        public static void LogAssemblyVersions()
        {
            // Logs the executing assembly first, then every assembly already loaded into the
            // current AppDomain, so the executing assembly appears twice. Assemblies that load
            // later are not listed. Any exception is logged here and does not reach the caller.
            try
            {
                System.Reflection.AssemblyName thisName = System.Reflection.Assembly.GetExecutingAssembly().GetName();
                logger.Info("{0} | {1}", thisName.Name, thisName.Version);

                foreach (System.Reflection.Assembly asm in System.AppDomain.CurrentDomain.GetAssemblies())
                {
                    // GetName() is called twice per assembly, once for the name and once for the
                    // version. Both values come from the same assembly identity.
                    logger.Info("{0} | {1}", asm.GetName().Name, asm.GetName().Version);
                }
            }
            catch (Exception exc)
            {
                logger.Error(exc);
            }
        }

        /// <summary>
        /// Save settings to xml file.
        /// </summary>
        /// <param name="fileName">File name</param>	
        /// <param name="objectToSave">The object to save.</param>
        /// <param name="objectType">The type of the object.</param>
        /// <returns>True on succes otherwise false.</returns>
        public static bool SaveSettings(string fileName, object objectToSave, Type objectType)
        {
            // Returns false instead of throwing: an empty path and a null object are rejected
            // first, and any I/O or serialization exception is caught below. objectType is not
            // checked; a null type makes the XmlSerializer constructor throw, which also ends as
            // false.
            logger.Trace("SaveSettings...");

            if (string.IsNullOrEmpty(fileName))
            {
                logger.Error("The parameter 'fileName' is null or empty.");
                logger.Trace("SaveSettings...finished.");
                return false;
            }
            if (objectToSave == null)
            {
                logger.Error("The parameter 'objectToSave' is null.");
                logger.Trace("SaveSettings...finished.");
                return false;
            }

            try
            {
                // Because append is false, an existing file is truncated as soon as the writer
                // opens. If Serialize then throws, the file is left empty or partly written, not
                // with its earlier content.
                using (System.IO.StreamWriter wr = new System.IO.StreamWriter(fileName, false, System.Text.Encoding.UTF8))
                {
                    // The serializer is built for objectType, not objectToSave.GetType(). The
                    // object must fit that type, and LoadSettings must be given the same type to
                    // read the file back.
                    XmlSerializer xs = new XmlSerializer(objectType);
                    xs.Serialize(wr, objectToSave);
                }
                return true;
            }
            catch (Exception exc)
            {
                logger.Error(exc);
                return false;
            }
            finally
            {
                // Runs after both the return true and the catch path, so the exit trace is written
                // once in either case.
                logger.Trace("SaveSettings...finished.");
            }
        }
        /// <summary>
        /// Load settings from xml file.
        /// </summary>
        /// <param name="fileName">The FileName.</param>
        /// <param name="objectToLoad">Out the deserialized object.</param>
        /// <param name="objectType">The type of the object.</param>
        /// <returns>True on succes false otherwise.</returns>
        public static bool LoadSettings(string fileName, Type objectType, out object objectToLoad)
        {
            // A missing file counts as success and leaves objectToLoad null, so callers must check
            // the out value and fall back to defaults. false means bad arguments, or a failure
            // while reading or deserializing.
            logger.Trace("LoadSettings...");

            // Assigned before any check so the out parameter has a value on every return path,
            // including the early false returns inside the try.
            objectToLoad = null;
            try
            {
                if (string.IsNullOrEmpty(fileName))
                {
                    logger.Error("The parameter 'fileName' is null or empty.");
                    return false;
                }
                if (objectType == null)
                {
                    logger.Error("The parameter 'objectType' is null.");
                    return false;
                }

                // The path is logged before the existence check, so the log shows which file was
                // looked for even when it is absent.
                logger.Info("Settings file: '{0}'", fileName);
                if (!File.Exists(fileName))
                {
                    logger.Info("Settings file not found.");
                    // Here true means "nothing to load", not "loaded". ValidateSettingsFile can
                    // create the file with default content beforehand.
                    return true;
                }
                else
                {
                    // Reads as UTF-8, the same encoding that SaveSettings and ValidateSettingsFile
                    // write.
                    using (System.IO.StreamReader rd = new System.IO.StreamReader(fileName, System.Text.Encoding.UTF8))
                    {
                        XmlSerializer xs = new XmlSerializer(objectType);
                        // Deserialize throws InvalidOperationException for malformed XML or for a
                        // root element that does not match objectType. Because the assignment
                        // never completes, objectToLoad stays null and the catch returns false.
                        objectToLoad = xs.Deserialize(rd);
                    }
                    logger.Info("Settings loaded.");
                    return true;
                }

            }
            catch (Exception exc)
            {
                logger.Error(exc);
                return false;
            }
            finally
            {
                logger.Trace("LoadSettings...finished.");
            }
        }

        /// <summary>
        /// Validate settings file.
        /// </summary>
        /// <param name="fileName">The FileName</param>
        /// <param name="obj">The object to serialize.</param>
        /// <param name="objectType">The type of the object.</param>
        /// <returns>True when the file exist or the file is created otherwise false.</returns>
        public static bool ValidateSettingsFile(string fileName, object obj, Type objectType)
        {
            // Makes sure a settings file exists. An existing file is kept, whatever its content,
            // and reported as success. Otherwise the folder chain is created and obj is written as
            // the initial content, so a later LoadSettings finds defaults instead of nothing.
            logger.Trace("ValidateSettingsFile...");

            if (string.IsNullOrEmpty(fileName))
            {
                logger.Error("The parameter 'fileName' is null or empty.");
                logger.Trace("ValidateSettingsFile...finished.");
                return false;
            }
            if (obj == null)
            {
                logger.Error("The parameter 'obj' is null.");
                logger.Trace("ValidateSettingsFile...finished.");
                return false;
            }

            try
            {
                FileInfo fileInfo = new FileInfo(fileName);
                // The existence check covers only the file. A file that holds invalid XML still
                // counts as present and is not rewritten.
                if (fileInfo.Exists)
                {
                    logger.Info("The file '{0}' exists already.", fileName);
                    return true;
                }

                // The folder comes from the full path of the file. DirectoryInfo.Create also
                // builds every missing parent, so a new, deep path needs only this one call.
                DirectoryInfo dirInfo = fileInfo.Directory;
                if (!dirInfo.Exists)
                {
                    dirInfo.Create();
                }
                // Creates an empty file and closes it at once, and the StreamWriter below then
                // overwrites it. If serialization fails after this point, the empty file stays,
                // and the next call finds it and returns true.
                fileInfo.CreateText().Close();

                using (System.IO.StreamWriter wr = new System.IO.StreamWriter(fileName, false, System.Text.Encoding.UTF8))
                {
                    // objectType is not checked for null here. A null type makes the XmlSerializer
                    // constructor throw, which the catch turns into false.
                    XmlSerializer xs = new XmlSerializer(objectType);
                    xs.Serialize(wr, obj);
                }
                logger.Info("File '{0}' created successfully.", fileName);
                return true;
            }
            catch (Exception exc)
            {
                logger.Error(exc);
                return false;
            }
            finally
            {
                logger.Trace("ValidateSettingsFile...finished.");
            }
        }

        /// <summary>
        /// Encrypts input with TripleDES in ECB mode and returns Base64. The key is the MD5 hash of
        /// the ASCII bytes of the key string, which gives 16 bytes. DecryptString repeats the same
        /// derivation, so the two must stay identical. Empty arguments and any exception both
        /// return an empty string, so callers cannot tell an empty result from a failure.
        /// </summary>
        public static string EncryptString(string input, string key)
        {
            logger.Trace("EncryptString...");
            if (string.IsNullOrEmpty(input))
            {
                logger.Error("The parameter 'input' is null or empty.");
                logger.Trace("EncryptString...finished.");
                return string.Empty;
            }
            if (string.IsNullOrEmpty(key))
            {
                logger.Error("The parameter 'key' is null or empty.");
                logger.Trace("EncryptString...finished.");
                return string.Empty;
            }

            //Instantiate the cryptographic service provider object
            TripleDESCryptoServiceProvider tripleDesCryptoService = new TripleDESCryptoServiceProvider();

            //Instantiate the MD5 hash service provider object
            MD5CryptoServiceProvider hashMD5Provider = new MD5CryptoServiceProvider();

            //Get this key into an array type of byte
            byte[] byteHash;
            try
            {
                // ASCII encoding replaces every non-ASCII character with '?', so keys that differ
                // only in such characters produce the same hash and the same cipher key.
                byteHash = hashMD5Provider.ComputeHash(ASCIIEncoding.ASCII.GetBytes(key));
            }
            catch (Exception exc)
            {
                logger.Error(exc);
                logger.Trace("EncryptString...finished.");
                return string.Empty;
            }

            //Assign to the tripleDESCryptoService Key value of num array type type byteHash
            tripleDesCryptoService.Key = byteHash;
            // ECB uses no IV: each 8-byte block is encrypted on its own, and the same input and
            // key always give the same output. The provider's default PKCS7 padding fills the last
            // block.
            tripleDesCryptoService.Mode = CipherMode.ECB;

            //Need to cast to byte and then use the method CreateEncryptor for the Encryption
            byte[] byteBuff;
            try
            {
                byteBuff = Encoding.UTF8.GetBytes(input);
                // The UTF-8 bytes go through a single TransformFinalBlock call. Example: a
                // 5-character ASCII input is padded to one 8-byte block, and Base64 turns 8 bytes
                // into 12 characters.
                return Convert.ToBase64String(tripleDesCryptoService.CreateEncryptor().TransformFinalBlock(byteBuff, 0, byteBuff.Length));
            }
            catch (Exception exc)
            {
                logger.Error(exc);
                return string.Empty;
            }
            finally
            {
                logger.Trace("EncryptString...finished.");
            }
        }
        /// <summary>
        /// Reverses EncryptString: Base64 decode, TripleDES-ECB decrypt with the MD5 hash of the
        /// ASCII key, then UTF-8 decode. It returns an empty string for empty arguments, malformed
        /// Base64, or any exception. A wrong key usually fails the padding check and ends there
        /// too.
        /// </summary>
        public static string DecryptString(string input, string key)
        {
            logger.Trace("DecryptString...");
            if (string.IsNullOrEmpty(input))
            {
                logger.Error("The parameter 'input' is null or empty.");
                logger.Trace("DecryptString...finished.");
                return string.Empty;
            }
            if (string.IsNullOrEmpty(key))
            {
                logger.Error("The parameter 'key' is null or empty.");
                logger.Trace("DecryptString...finished.");
                return string.Empty;
            }

            //Instantiate the cryptographic service provider object
            TripleDESCryptoServiceProvider tripleDesCryptoService = new TripleDESCryptoServiceProvider();

            //Instantiate the MD5 hash service provider object
            MD5CryptoServiceProvider hashMD5Provider = new MD5CryptoServiceProvider();

            //Get this key into an array type of byte
            byte[] byteHash;
            try
            {
                // The key must be derived exactly as in EncryptString. Any change here without the
                // same change there makes every stored value undecryptable.
                byteHash = hashMD5Provider.ComputeHash(ASCIIEncoding.ASCII.GetBytes(key));
            }
            catch (Exception exc)
            {
                logger.Error(exc);
                logger.Trace("DecryptString...finished.");
                return string.Empty;
            }

            //Assign to the tripleDESCryptoService Key value of num array type type byteHash 
            tripleDesCryptoService.Key = byteHash;
            tripleDesCryptoService.Mode = CipherMode.ECB;

            //Need to cast to byte and then use the method CreateDecryptor for the Decryption
            byte[] byteBuff;
            try
            {
                // A FormatException from malformed Base64 is caught by the same handler as the
                // cryptographic errors.
                byteBuff = Convert.FromBase64String(input);
                return Encoding.UTF8.GetString(tripleDesCryptoService.CreateDecryptor().TransformFinalBlock(byteBuff, 0, byteBuff.Length));
            }
            catch (Exception exc)
            {
                logger.Error(exc);
                return string.Empty;
            }
            finally
            {
                logger.Trace("DecryptString...finished.");
            }
        }

        /// <summary>
        /// Create a directory of specified name.
        /// </summary>
        /// <param name="directoryName">The name of the directory.</param>
        /// <returns>True on success otherwise false</returns>	
        public static bool CreateDirectory(string directoryName)
        {
            // Succeeds when the folder already exists or is created; DirectoryInfo.Create adds any
            // missing parents. A path with invalid syntax already fails when DirectoryInfo is
            // constructed and returns false.
            logger.Trace("CreateDirectory...");

            if (string.IsNullOrEmpty(directoryName))
            {
                logger.Error("The parameter 'directoryName' is null or empty.");
                logger.Trace("CreateDirectory...finished.");
                return false;
            }

            DirectoryInfo dirinfo;
            try
            {
                dirinfo = new DirectoryInfo(directoryName);
            }
            catch (Exception exc)
            {
                logger.Error(exc);
                logger.Trace("CreateDirectory...finished.");
                return false;
            }

            // An existing folder counts as success without further checks, for example of access
            // rights.
            if (dirinfo.Exists)
            {
                logger.Info("Directory already exist.");
                logger.Trace("CreateDirectory...finished.");
                return true;
            }

            try
            {
                dirinfo.Create();
                logger.Info("Directory created: '{0}'", dirinfo.FullName);
                return true;
            }
            catch (Exception exc)
            {
                // Creation failures such as access denied are logged at Info level with the
                // exception text and reported as false.
                logger.Info("Error creating Directory '{0}'. {1}", dirinfo.FullName, exc);
                return false;
            }
            finally
            {
                logger.Trace("CreateDirectory...finished.");
            }
        }


        /// <summary>
        /// Primitive function to start a process
        /// </summary>
        /// <param name="application">The name of the application</param>
        /// <param name="commandLine">The command line</param>
        /// <param name="wait">Wait for process end</param>
        /// <param name="hidden">Hidden</param>
        /// <param name="exitCode">The exit code of the process.</param>
        /// <returns>True when the process started successfully otherwise false.</returns>
        public static bool StartProcess(string application, string commandLine, bool wait, bool hidden, out int exitCode)
        {
            // Launches through the shell and, when wait is true, blocks until the process ends and
            // reports its exit code. exitCode stays 0 when wait is false or the start fails, so 0
            // alone does not prove success; the bool result does.
            exitCode = 0;

            logger.Trace("StartProcess...");
            logger.Info("Application: {0}", application);
            logger.Info("Command line: {0}", commandLine);

            if (string.IsNullOrEmpty(application))
            {
                logger.Error("Parameter 'application' is null or empty.");
                logger.Trace("StartProcess...finished.");
                return false;
            }

            // A null command line becomes empty, so Arguments below always receives a string.
            if (string.IsNullOrEmpty(commandLine))
            {
                commandLine = string.Empty;
            }

            string workingDirectory;
            try
            {
                // The working directory is the folder part of the executable path. A bare file
                // name gives an empty string. A path with invalid characters throws and also falls
                // back to empty; an empty working directory makes the process use the current
                // directory.
                workingDirectory = Path.GetDirectoryName(application);
            }
            catch (Exception)
            {
                workingDirectory = string.Empty;
            }

            // The Process object is created outside the try, so the finally can always close it.
            Process process = new Process();
            process.StartInfo.FileName = application;
            process.StartInfo.WorkingDirectory = workingDirectory;
            process.StartInfo.Arguments = commandLine;
            // CreateNoWindow has no effect while UseShellExecute is true. In this overload only
            // the Hidden window style controls visibility.
            process.StartInfo.CreateNoWindow = true;

            if (hidden == true)
            {
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            }

            // With shell execute true it calls calls CreateProcess via ShellExecute.
            // With shell execute false it calls CreateProcess directly.
            process.StartInfo.UseShellExecute = true;

            // For direct calls to CreateProcess this must be false. 
            process.StartInfo.RedirectStandardOutput = false;

            try
            {
                // Start throws for a missing file or access denied. That path returns false, and
                // the finally still closes the handle.
                process.Start();
                if (wait == true)
                {
                    process.WaitForExit();
                }
                return true;
            }
            catch (Exception exc)
            {
                logger.Error(exc);
                return false;
            }
            finally
            {
                // The exit code is read only when waiting. If Start threw, reading ExitCode throws
                // InvalidOperationException, which is logged here and leaves exitCode at 0.
                if (wait == true)
                {
                    try
                    {
                        exitCode = process.ExitCode;
                    }
                    catch (Exception exc)
                    {
                        logger.Error(exc);
                    }
                }
                // Close releases only the Process handle. When wait is false, the child keeps
                // running.
                process.Close();
                logger.Trace("StartProcess...finished.");
            }
        }
        /// <summary>
        /// The exitCode overload with the code discarded, for callers that only need to know
        /// whether the start worked.
        /// </summary>
        public static bool StartProcess(string application, string commandLine, bool wait, bool hidden)
        {
            int exitCode;
            return StartProcess(application, commandLine, wait, hidden, out exitCode);
        }
        /// <summary>
        /// Captures standard output instead of an exit code. Redirecting output requires
        /// UseShellExecute false, so application is started directly rather than through the shell:
        /// only executables can be launched, not documents or URLs opened by file association.
        /// </summary>
        public static bool StartProcess(string application, string commandLine, bool wait, bool hidden, out string stdOutput)
        {
            logger.Trace("StartProcess...");
            logger.Info("Application: {0}", application);
            logger.Info("Command line: {0}", commandLine);

            // Set before validation so every return path has a defined value, including the early
            // false.
            stdOutput = string.Empty;

            if (string.IsNullOrEmpty(application))
            {
                logger.Error("Parameter 'application' is null or empty.");
                logger.Trace("StartProcess...finished.");
                return false;
            }

            if (string.IsNullOrEmpty(commandLine))
            {
                commandLine = string.Empty;
            }

            string workingDirectory;
            try
            {
                workingDirectory = Path.GetDirectoryName(application);
            }
            catch (Exception)
            {
                workingDirectory = string.Empty;
            }

            Process process = new Process();
            process.StartInfo.FileName = application;
            process.StartInfo.WorkingDirectory = workingDirectory;
            process.StartInfo.Arguments = commandLine;
            process.StartInfo.CreateNoWindow = true;

            if (hidden == true)
            {
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            }

            // With shell execute false, we can redirect standard output.
            // But on that account, process.StartInfo.FileName must be always the full path
            // even when the process is executing in the "Windows" directory.
            process.StartInfo.UseShellExecute = false;

            // For direct calls to CreateProcess this must be false. 
            process.StartInfo.RedirectStandardOutput = true;

            try
            {
                process.Start();
                // ReadToEnd returns only when the child closes its output, so this call waits for
                // the output even when wait is false. Reading before WaitForExit also keeps a
                // child that fills the output pipe from blocking while the parent waits for it to
                // exit.
                stdOutput = process.StandardOutput.ReadToEnd();
                if (wait == true)
                {
                    // By now the output stream is closed; WaitForExit only waits for the process
                    // itself to end.
                    process.WaitForExit();
                }
                return true;
            }
            catch (Exception exc)
            {
                logger.Error(exc);
                return false;
            }
            finally
            {
                // This overload reads no exit code; Close only releases the handle.
                process.Close();
                logger.Trace("StartProcess...finished.");
            }
        }

        /// <summary>
        /// Primitive function to start a process.
        /// </summary>
        /// <param name="applicationName">The application name.</param>
        /// <param name="commandLine">The command line.</param>
        /// <param name="wait">Wait for the process.</param>
        /// <param name="hidden">Set state of process window.</param>
        /// <param name="exitCode">The exit code of the process.</param>
        public static void StartProcessWithExceptions(string applicationName, string commandLine, bool wait, bool hidden, out int exitCode)
        {
            // The same shell-execute launch as the first StartProcess overload, but failures reach
            // the caller as exceptions instead of a false return, and the exit code is logged when
            // waiting.
            logger.Trace("StartProcessWithExceptions...");
            exitCode = 0;

            if (string.IsNullOrEmpty(applicationName))
            {
                logger.Trace("StartProcessWithExceptions...finished.");
                throw new ArgumentNullException(applicationName);
            }

            if (string.IsNullOrEmpty(commandLine))
            {
                commandLine = string.Empty;
            }

            logger.Info("Application: {0}", applicationName);
            logger.Info("Command line: {0}", commandLine);

            // Not wrapped in try, unlike the other overloads: a path with invalid characters
            // throws to the caller before any process is created.
            string workingDirectory = Path.GetDirectoryName(applicationName);

            Process process = null;
            try
            {
                process = new Process();
                process.StartInfo.FileName = applicationName;
                process.StartInfo.WorkingDirectory = workingDirectory;
                process.StartInfo.Arguments = commandLine;
                process.StartInfo.CreateNoWindow = true;
                if (hidden == true)
                {
                    process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                }

                // With shell execute true it calls calls CreateProcess via ShellExecute.
                // With shell execute false it calls CreateProcess directly.
                process.StartInfo.UseShellExecute = true;

                // For direct calls to CreateProcess this must be false. 
                process.StartInfo.RedirectStandardOutput = false;

                bool started;
                try
                {
                    logger.Info("Start process '{0}'.", applicationName);
                    // Process.Start returns false when no new process was started, for example
                    // when the shell passes the request to an instance that is already running.
                    // That case becomes an exception here.
                    started = process.Start();
                    if (started == false)
                    {
                        string errorMessage = string.Format("Could not start process '{0}'.", applicationName);
                        logger.Error(errorMessage);
                        logger.Trace("StartProcessWithExceptions...finished.");
                        throw new Exception(errorMessage);
                    }

                    // Without wait, the method returns right after the start, and exitCode stays
                    // 0.
                    if (wait == true)
                    {
                        logger.Info("Wait for process '{0}' to exit.", applicationName);
                        process.WaitForExit();
                    }
                }
                finally
                {
                    // The inner finally closes the handle once the start block ends. The outer
                    // finally then disposes the same object, so resources are released whether or
                    // not Start throws.
                    if (wait == true)
                    {
                        exitCode = process.ExitCode;
                        logger.Info("Exit code: {0}", exitCode);
                    }
                    process.Close();
                }
            }
            finally
            {
                if (process != null)
                    process.Dispose();
            }
            logger.Trace("StartProcessWithExceptions...finished.");
        }

        /// <summary>
        /// Test license state with threeinstall.html
        /// </summary>
        /// <param name="server">The server address</param>
        /// <param name="port">The port.</param>
        /// <returns>True if license is valid otherwise false.</returns>
        public static bool IsLicenseValid(string server, int port)
        {
            // Probes a license server by sending a raw HTTP GET over TCP and reading the status
            // line and headers. The license counts as invalid only when that text contains the "No
            // License" status checked below; any other reply counts as valid. Connection and
            // timeout failures are not caught and reach the caller. The finally only closes the
            // streams and the client.
            logger.Trace("IsLicenseValid...");

            System.Net.Sockets.TcpClient client = null;
            StreamWriter sw = null;
            StreamReader sr = null;
            try
            {
                if (string.IsNullOrEmpty(server))
                {
                    logger.Error("The parameter 'server' is null or empty.");
                    throw new ArgumentNullException("server");
                }

                logger.Info("Creating TcpClient.");
                client = new System.Net.Sockets.TcpClient();
                // These 3000 ms limits apply to socket sends and receives: a ReadLine that waits
                // longer throws IOException to the caller. Connect is not limited by these values.
                client.SendTimeout = 3000;
                client.ReceiveTimeout = 3000;
                logger.Info("TcpClient SendTimeout: '{0}' ReceiveTimeout: '{1}'.", client.SendTimeout, client.ReceiveTimeout);

                logger.Info("Connecting to server '{0}:{1}'.", server, port);
                client.Connect(server, port);

                // Connect throws on failure instead of returning, so this branch runs only if the
                // socket reports itself disconnected right after connecting.
                if (!client.Connected)
                {
                    logger.Error("Not connected.");
                    return false;
                }
                logger.Info("Connected to server '{0}:{1}'.", server, port);

                logger.Info("Prepare to send command.");
                // Encoding.Default is the system ANSI code page on the .NET Framework. The reader
                // below uses the same encoding on the same NetworkStream.
                sw = new StreamWriter(client.GetStream(), System.Text.Encoding.Default);
                logger.Info("Write command.");
                // The request text already ends with the header terminator, and WriteLine appends
                // one more platform newline.
                sw.WriteLine("GET /gui_3/?txtschema=1 HTTP/1.1\r\n\r\n");
                logger.Info("Send command.");
                sw.Flush();

                logger.Info("Prepare to receive response.");
                StringBuilder sb = new StringBuilder(512);
                sr = new StreamReader(client.GetStream(), System.Text.Encoding.Default);
                // Collects lines until end of stream or the first empty line. ReadLine strips line
                // endings, so the blank line that ends an HTTP header block comes back as an empty
                // string and stops the loop. The buffer then holds only the status line and the
                // headers, never the body.
                for (; ; )
                {
                    logger.Info("Read response as line.");
                    string Line = sr.ReadLine();
                    if (Line == null)
                    {
                        logger.Info("Received end of response (null data).");
                        break;
                    }
                    if (String.IsNullOrEmpty(Line))
                    {
                        logger.Info("Received end of response (empty data).");
                        break;
                    }
                    if (Line.Equals("\r\n\r\n"))
                    {
                        logger.Info("Received end of response (marker).");
                        break;
                    }
                    logger.Info("Line: '{0}'", Line);

                    logger.Info("Add response line to buffer.");
                    sb.AppendLine(Line);
                }

                logger.Info("Prepare to validate response.");
                string response = sb.ToString();

                logger.Info("Validate response.");
                // Both sides are lower-cased, so the match ignores case. Contains searches all
                // collected header text, not only the status line.
                if (response.ToLower().Contains("HTTP/1.1 503 No License".ToLower()))
                {
                    logger.Info("The license is not valid.");
                    return false;
                }
                else
                {
                    logger.Info("The license is valid.");
                    return true;
                }
            }
            finally
            {
                // The reader and writer are closed before the client. Both wrap the NetworkStream
                // from the same client.
                if (sr != null)
                {
                    logger.Info("Closing StreamReader.");
                    sr.Close();
                    logger.Info("Closed StreamReader.");
                }
                if (sw != null)
                {
                    logger.Info("Closing StreamWriter.");
                    sw.Close();
                    logger.Info("Closed StreamWriter.");
                }
                if (client != null)
                {
                    logger.Info("Closing TcpClient.");
                    client.Close();
                    logger.Info("Closed TcpClient.");
                }
                logger.Trace("IsLicenseValid...finished.");
            }
        }

        /// <summary>
        /// Checks whether a printer with the specified name exists.
        /// </summary>
        /// <param name="wmiCredentials">The WmiCredentials of the server on which the printer is installed.</param>
        /// <param name="printerName">The name of the printer.</param>
        /// <returns>True if the printer exists otherwise false.</returns>
        public static bool PrinterExits(WmiCredentials wmiCredentials, string printerName)
        {
            // Lists every Win32_Printer on the server given by the credentials and compares each
            // Name with printerName by exact, case-sensitive string equality. The collection is
            // disposed before each of the three returns. A null wmiCredentials returns false, with
            // only a Trace log entry.
            logger.Trace("PrinterExits...");

            if (wmiCredentials == null)
            {
                logger.Trace("Parameter 'wmiCredentials' is null.");
                logger.Trace("PrinterExits...finished.");
                return false;
            }

            // The query has no WHERE clause, so the whole printer list is transferred and filtered
            // here. That is why printerName needs no WQL escaping, unlike in GetPrinterPort.
            ManagementObjectCollection managementObjCollection = WmiHelper.GetManagementObjectCollection(wmiCredentials.ServerName, wmiCredentials.UserName, wmiCredentials.Password, @"root\cimv2", "SELECT * FROM Win32_Printer");
            if (!WmiHelper.ValidateManagementCollection(managementObjCollection))
            {
                logger.Error("The management collection object is not valid.");
                logger.Trace("PrinterExits...finished.");
                managementObjCollection.Dispose();
                return false;
            }

            // Stops at the first printer whose name matches; later entries are not read.
            foreach (ManagementObject managementObj in managementObjCollection)
            {
                string name = WmiHelper.GetProperty<string>(managementObj, "Name", string.Empty);
                if (printerName == name)
                {
                    logger.Info("The printer exists: {0}", printerName);
                    logger.Trace("PrinterExits...finished.");
                    managementObjCollection.Dispose();
                    return true;
                }
            }

            managementObjCollection.Dispose();
            logger.Info("The printer: {0} doesn't exist.", printerName);
            logger.Trace("PrinterExits...finished.");
            return false;
        }

        /// <summary>
        /// Adds access rules for the specified identities to a directory.
        /// </summary>
        /// <param name="directoryName">The directory.</param>
        /// <param name="identityList">The identities to grant or deny access.</param>
        /// <param name="fileSystemRights">The file system rights.</param>
        /// <param name="inheritanceFlags">The inheritance flags.</param>
        /// <param name="accessControlType">Allow or deny.</param>
        public static void SetAccessControls(string directoryName, List<System.Security.Principal.IdentityReference> identityList, FileSystemRights fileSystemRights, InheritanceFlags inheritanceFlags, AccessControlType accessControlType)
        {
            // Adds one access rule per identity to the directory's existing ACL and writes the ACL
            // back once; existing rules are kept. Bad arguments and a missing directory throw, and
            // errors from reading or writing the ACL, such as missing rights, propagate unchanged.
            logger.Trace("SetAccessControls...");

            if (string.IsNullOrEmpty(directoryName))
            {
                logger.Error("The parameter 'directoryName' is null or empty.");
                logger.Trace("SetAccessControls...finished.");
                throw new ArgumentNullException("directoryName");
            }

            if (identityList == null)
            {
                logger.Error("The parameter 'identityList' is null.");
                logger.Trace("SetAccessControls...finished.");
                throw new ArgumentNullException("identityList");
            }

            // An empty list is rejected, so a successful call always changes the ACL by at least
            // one rule.
            if (identityList.Count == 0)
            {
                logger.Error("The identity list is empty.");
                logger.Trace("SetAccessControls...finished.");
                throw new ArgumentOutOfRangeException("identityList");
            }

            logger.Info("Create DirectoryInfo for path '{0}'.", directoryName);
            DirectoryInfo dirInfo = new DirectoryInfo(directoryName);
            if (!dirInfo.Exists)
            {
                string errorMessage = string.Format("The directory '{0}' does not exist.", directoryName);
                logger.Error(errorMessage);
                logger.Trace("SetAccessControls...finished.");
                throw new DirectoryNotFoundException(errorMessage);
            }

            logger.Info("Get DirectorySecurity for path '{0}'.", directoryName);
            // This is the current ACL of the folder; the rules added below are merged into it in
            // memory.
            DirectorySecurity dirSecurity = dirInfo.GetAccessControl();
            foreach (System.Security.Principal.IdentityReference identity in identityList)
            {
                logger.Info("Create FileSystemAccessRule for IdentityReference '{0}'.", identity.Value);
                // PropagationFlags is always None, so the rule always applies to the folder
                // itself, and only inheritanceFlags decides whether subfolders and files inherit
                // it.
                FileSystemAccessRule rule = new FileSystemAccessRule(identity, fileSystemRights, inheritanceFlags, PropagationFlags.None, accessControlType);

                logger.Info("Add FileSystemAccessRule for IdentityReference '{0}' to DirectorySecurity.", identity.Value);
                dirSecurity.AddAccessRule(rule);
            }

            logger.Info("Set access control for path '{0}'.", directoryName);
            // Nothing changes on disk before this call. If it throws, the folder keeps its
            // previous ACL, including for identities that were processed earlier in the loop.
            dirInfo.SetAccessControl(dirSecurity);
            logger.Trace("SetAccessControls...finished.");
        }

        /// <summary>
        /// Sets the protection of the access rules of a directory.
        /// </summary>
        /// <param name="directoryName">The directory.</param>
        /// <param name="isProtected">True to protect the access rules from inheritance.</param>
        /// <param name="preserveInheritance">True to keep inherited access rules.</param>
        public static void SetAccessRuleProtection(string directoryName, bool isProtected, bool preserveInheritance)
        {
            // Reads the directory ACL, changes only its inheritance protection, and writes it
            // back. With isProtected true, inherited rules stop flowing in: preserveInheritance
            // true copies them in as explicit rules, and false drops them, which can leave only
            // the explicit rules. With isProtected false, preserveInheritance is ignored.
            logger.Trace("SetAccessRuleProtection...");

            if (string.IsNullOrEmpty(directoryName))
            {
                logger.Error("The parameter 'directoryName' is null or empty.");
                logger.Trace("SetAccessRuleProtection...finished.");
                throw new ArgumentNullException("directoryName");
            }

            logger.Info("Create DirectoryInfo for path '{0}'.", directoryName);
            DirectoryInfo dirInfo = new DirectoryInfo(directoryName);
            if (!dirInfo.Exists)
            {
                string errorMessage = string.Format("The directory '{0}' does not exist.", directoryName);
                logger.Error(errorMessage);
                logger.Trace("SetAccessRuleProtection...finished.");
                throw new DirectoryNotFoundException(errorMessage);
            }

            logger.Info("Get DirectorySecurity for path '{0}'.", directoryName);
            DirectorySecurity dirSecurity = dirInfo.GetAccessControl();

            logger.Info("Set access rule protection for path '{0}'. IsProtected: {1}, PreserveInheritance: {2}", directoryName, isProtected, preserveInheritance);
            // The change exists only in memory until SetAccessControl below writes it to the
            // folder.
            dirSecurity.SetAccessRuleProtection(isProtected, preserveInheritance);

            logger.Info("Set access control for path '{0}'.", directoryName);
            dirInfo.SetAccessControl(dirSecurity);
            logger.Trace("SetAccessRuleProtection...finished.");
        }

        /// <summary>
        /// Encrypts one 8 byte block with a 16 byte key.
        /// </summary>
        /// <param name="src">The 8 byte plain block.</param>
        /// <param name="dest">The 8 byte encrypted block.</param>
        /// <param name="bKey">The 16 byte key.</param>
        public static void Encypher(byte[] src, byte[] dest, byte[] bKey)
        {
            // Works on one 8-byte block. The block and the 16-byte key are read as little-endian
            // 32-bit words, mixed over 32 rounds, and written back little-endian. src, dest and
            // bKey need at least 8, 8 and 16 bytes or the indexing throws. Both words are read
            // before dest is written, so src and dest may be the same array.
            uint v0 = (uint)src[0] | ((uint)src[1] << 8) | ((uint)src[2] << 16) | ((uint)src[3] << 24);
            uint v1 = (uint)src[4] | ((uint)src[5] << 8) | ((uint)src[6] << 16) | ((uint)src[7] << 24);

            uint[] key = new uint[4];
            for (int index = 0; index < 4; index++)
            {
                int offset = index * 4;
                // Key word i comes from bytes 4i to 4i+3, least significant first. Example: bytes
                // 01 00 00 00 give the word value 1.
                key[index] = (uint)bKey[offset] | ((uint)bKey[offset + 1] << 8) | ((uint)bKey[offset + 2] << 16) | ((uint)bKey[offset + 3] << 24);
            }

            const uint delta = 0x9E3779B9;
            uint sum = 0;
            // Each round updates v0 with a key word chosen by the low two bits of sum, adds delta
            // to sum, then updates v1 with a key word chosen by bits 11 and 12 of the new sum. All
            // arithmetic is on uint in the default unchecked context, so it wraps modulo 2^32.
            for (int round = 0; round < 32; round++)
            {
                v0 += (((v1 << 4) ^ (v1 >> 5)) + v1) ^ (sum + key[sum & 3]);
                sum += delta;
                v1 += (((v0 << 4) ^ (v0 >> 5)) + v0) ^ (sum + key[(sum >> 11) & 3]);
            }

            // The output uses the same little-endian layout as the input, so Decypher can read
            // dest directly.
            dest[0] = (byte)v0;
            dest[1] = (byte)(v0 >> 8);
            dest[2] = (byte)(v0 >> 16);
            dest[3] = (byte)(v0 >> 24);
            dest[4] = (byte)v1;
            dest[5] = (byte)(v1 >> 8);
            dest[6] = (byte)(v1 >> 16);
            dest[7] = (byte)(v1 >> 24);
        }

        /// <summary>
        /// Decrypts one 8 byte block with a 16 byte key.
        /// </summary>
        /// <param name="src">The 8 byte encrypted block.</param>
        /// <param name="dest">The 8 byte plain block.</param>
        /// <param name="bKey">The 16 byte key.</param>
        public static void Decypher(byte[] src, byte[] dest, byte[] bKey)
        {
            // Inverts Encypher by running the 32 rounds backwards: v1 is undone before v0 and sum
            // is decreased. Any change to the round count, delta or key schedule in one method
            // must be mirrored in the other.
            uint v0 = (uint)src[0] | ((uint)src[1] << 8) | ((uint)src[2] << 16) | ((uint)src[3] << 24);
            uint v1 = (uint)src[4] | ((uint)src[5] << 8) | ((uint)src[6] << 16) | ((uint)src[7] << 24);

            uint[] key = new uint[4];
            for (int index = 0; index < 4; index++)
            {
                int offset = index * 4;
                key[index] = (uint)bKey[offset] | ((uint)bKey[offset + 1] << 8) | ((uint)bKey[offset + 2] << 16) | ((uint)bKey[offset + 3] << 24);
            }

            const uint delta = 0x9E3779B9;
            // This start value is delta times 32 truncated to 32 bits (0x9E3779B9 × 32 =
            // 0x13C6EF3720, low 32 bits 0xC6EF3720), which is where sum ends after Encypher's 32
            // additions. It must change if the round count changes.
            uint sum = 0xC6EF3720;
            for (int round = 0; round < 32; round++)
            {
                // v1 is undone with the sum from before the decrement and v0 with the sum after
                // it. This mirrors Encypher, where v0 uses the old sum and v1 the new one.
                v1 -= (((v0 << 4) ^ (v0 >> 5)) + v0) ^ (sum + key[(sum >> 11) & 3]);
                sum -= delta;
                v0 -= (((v1 << 4) ^ (v1 >> 5)) + v1) ^ (sum + key[sum & 3]);
            }

            dest[0] = (byte)v0;
            dest[1] = (byte)(v0 >> 8);
            dest[2] = (byte)(v0 >> 16);
            dest[3] = (byte)(v0 >> 24);
            dest[4] = (byte)v1;
            dest[5] = (byte)(v1 >> 8);
            dest[6] = (byte)(v1 >> 16);
            dest[7] = (byte)(v1 >> 24);
        }

        /// <summary>
        /// Decrypts a base64 string that was encrypted with TeaEncypher.
        /// </summary>
        /// <param name="data">The encrypted base64 data.</param>
        /// <param name="key">The key, only the first 16 characters are used.</param>
        /// <returns>The decrypted string.</returns>
        public static string TeaDecypher(string data, string key)
        {
            // Decrypts Base64 produced by TeaEncypher. The key is reduced to 16 bytes in the same
            // way, each 8-byte block goes through Decypher, and the zero padding is cut off. An
            // empty key returns data unchanged, matching TeaEncypher, so text "encrypted" with an
            // empty key comes back as plain text.
            if (string.IsNullOrEmpty(data))
            {
                return string.Empty;
            }
            if (string.IsNullOrEmpty(key))
            {
                return data;
            }

            // Characters after the 16th are ignored; a shorter key leaves the remaining key bytes
            // zero.
            if (key.Length > 16)
            {
                key = key.Substring(0, 16);
            }
            byte[] keyBytes = new byte[16];
            for (int index = 0; index < key.Length; index++)
            {
                // Each char is cast to byte, which keeps only its low 8 bits, so characters above
                // U+00FF collapse onto lower byte values.
                keyBytes[index] = (byte)key[index];
            }

            // Malformed Base64 throws FormatException, and a decoded length that is not a multiple
            // of 8 makes Array.Copy throw on the last block. Neither exception is caught here.
            byte[] cipher = Convert.FromBase64String(data);
            byte[] plain = new byte[cipher.Length];
            // Blocks are decrypted independently with no chaining, in the same order TeaEncypher
            // wrote them.
            for (int offset = 0; offset < cipher.Length; offset += 8)
            {
                byte[] srcBlock = new byte[8];
                byte[] destBlock = new byte[8];
                Array.Copy(cipher, offset, srcBlock, 0, 8);
                Decypher(srcBlock, destBlock, keyBytes);
                Array.Copy(destBlock, 0, plain, offset, 8);
            }

            // The text ends at the first zero byte, which removes the padding added by
            // TeaEncypher. A plaintext that itself contained a NUL character comes back cut off
            // there. Example: "abc" decrypts to 61 62 63 00 00 00 00 00, IndexOf returns 3, and
            // three bytes are decoded.
            int length = Array.IndexOf(plain, (byte)0);
            if (length < 0)
            {
                length = plain.Length;
            }
            return Encoding.UTF8.GetString(plain, 0, length);
        }

        /// <summary>
        /// Encrypts a string and returns it as base64.
        /// </summary>
        /// <param name="data">The string to encrypt.</param>
        /// <param name="key">The key, only the first 16 characters are used.</param>
        /// <returns>The encrypted data as base64.</returns>
        public static string TeaEncypher(string data, string key)
        {
            // Encodes data as UTF-8, pads it with zero bytes to a multiple of 8, encrypts each
            // block on its own with Encypher, and returns Base64. Because there is no chaining,
            // equal 8-byte blocks give equal cipher blocks wherever they occur.
            if (string.IsNullOrEmpty(data))
            {
                return string.Empty;
            }
            if (string.IsNullOrEmpty(key))
            {
                return data;
            }

            if (key.Length > 16)
            {
                key = key.Substring(0, 16);
            }
            byte[] keyBytes = new byte[16];
            // Key handling must stay identical to TeaDecypher: at most 16 characters, each
            // truncated to its low byte, with zero fill.
            for (int index = 0; index < key.Length; index++)
            {
                keyBytes[index] = (byte)key[index];
            }

            byte[] dataBytes = Encoding.UTF8.GetBytes(data);
            int padding = 0;
            // Example: 13 bytes give 13 % 8 = 5, so padding is 8 - 5 = 3 and the result is 16
            // bytes in two blocks, 24 Base64 characters. A length already divisible by 8 gets no
            // padding.
            if (dataBytes.Length % 8 > 0)
            {
                padding = 8 - dataBytes.Length % 8;
            }
            // A new byte array starts zeroed, so the padding bytes after the copied data are
            // zeros, which TeaDecypher uses to find the end of the text.
            byte[] plain = new byte[dataBytes.Length + padding];
            Array.Copy(dataBytes, plain, dataBytes.Length);

            byte[] cipher = new byte[plain.Length];
            for (int offset = 0; offset < plain.Length; offset += 8)
            {
                byte[] srcBlock = new byte[8];
                byte[] destBlock = new byte[8];
                Array.Copy(plain, offset, srcBlock, 0, 8);
                Encypher(srcBlock, destBlock, keyBytes);
                Array.Copy(destBlock, 0, cipher, offset, 8);
            }
            return Convert.ToBase64String(cipher);
        }

        /// <summary>
        /// Encrypts a string with DES using the first 8 characters of the key as key and IV.
        /// </summary>
        /// <param name="data">The string to encrypt.</param>
        /// <param name="key">The key.</param>
        /// <returns>The encrypted data as base64.</returns>
        public static string EncypherLowDes(string data, string key)
        {
            // Encrypts data with DES, using the first 8 key characters as ASCII for both key and
            // IV. The text is written as UTF-8 through a CryptoStream and the result returned as
            // Base64. Substring throws for a key shorter than 8 characters, and nothing here is
            // caught, so exceptions reach the caller.
            DES des = new DESCryptoServiceProvider();
            // PKCS7 pads the last block. DES defaults to CBC mode, but with the IV fixed to the
            // key, the same text and key always give the same output.
            des.Padding = PaddingMode.PKCS7;
            ASCIIEncoding encoding = new ASCIIEncoding();
            byte[] keyBytes = encoding.GetBytes(key.Substring(0, 8));

            ICryptoTransform encryptor = null;
            MemoryStream memoryStream = null;
            CryptoStream cryptoStream = null;
            StreamWriter writer = null;
            try
            {
                encryptor = des.CreateEncryptor(keyBytes, keyBytes);
                memoryStream = new MemoryStream();
                cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write);
                // StreamWriter without an explicit encoding writes UTF-8 without a byte order
                // mark.
                writer = new StreamWriter(cryptoStream);
                writer.Write(data);
                // Closing the writer flushes it and closes the CryptoStream, which writes the
                // final padded block. ToArray has to come after this, or the last block would be
                // missing. MemoryStream.ToArray still works on a closed stream.
                writer.Close();
                cryptoStream.Close();
                byte[] encrypted = memoryStream.ToArray();
                memoryStream.Close();
                return Convert.ToBase64String(encrypted, 0, encrypted.Length);
            }
            finally
            {
                // These Dispose calls only release the objects when an exception interrupted the
                // close sequence; otherwise they run on objects that are already closed.
                if (writer != null)
                {
                    writer.Dispose();
                }
                if (cryptoStream != null)
                {
                    cryptoStream.Dispose();
                }
                if (memoryStream != null)
                {
                    memoryStream.Dispose();
                }
                if (encryptor != null)
                {
                    encryptor.Dispose();
                }
            }
        }

        /// <summary>
        /// Get the current Printer port name and the local port name of the specified printer.
        /// </summary>
        /// <param name="printerName">The name of the printer.</param>
        /// <returns>The printer port name.</returns>
        [Obsolete("This function is obsolete and is only used for some legacy methods. Use GetPrinterPort(DalroTo.Common.WmiCredentials wmiCredentials, string printerName) instead")]
        public static string GetPrinterPort(string printerName)
        {
            // Passes a new default WmiCredentials to the two-argument overload, so the result is
            // whatever that overload returns for that instance.
            return GetPrinterPort(new WmiCredentials(), printerName);
        }
        /// <summary>
        /// Get the current Printer port name and the local port name of the specified printer.
        /// </summary>
        /// <param name="wmiCredentials">The WmiCredentials of server on which the printer is installed.</param>
        /// <param name="printerName">The name of the printer.</param>
        /// <returns></returns>
        public static string GetPrinterPort(WmiCredentials wmiCredentials, string printerName)
        {
            // Unlike PrinterExits, a null wmiCredentials is replaced by a default instance instead
            // of failing. The printer is filtered in the WQL query, so its name is escaped first.
            // An empty result means bad input, a collection that WmiHelper rejects, no matching
            // printer, or an empty PortName.
            logger.Trace("GetPrinterPort...");
            if (wmiCredentials == null)
            {
                logger.Info("The parameter 'wmiCredentials' is null. Create a new instance.");
                wmiCredentials = new WmiCredentials();
            }

            if (string.IsNullOrEmpty(printerName))
            {
                logger.Error("The parameter 'printerName' is null or empty.");
                logger.Trace("GetPrinterPort...finished.");
                return string.Empty;
            }

            // Escaping keeps a quote in the printer name from ending the WQL string literal early.
            string sqlQuery = string.Format(@"SELECT * FROM Win32_Printer WHERE Name = '{0}'", WmiHelper.EscapeValueForWqlWhere(printerName));
            ManagementObjectCollection managementObjCollection = WmiHelper.GetManagementObjectCollection(wmiCredentials, @"root\cimv2", sqlQuery);
            if (!WmiHelper.ValidateManagementCollection(managementObjCollection))
            {
                logger.Error("The management collection object is not valid.");
                logger.Trace("GetPrinterPort...finished.");
                managementObjCollection.Dispose();
                return string.Empty;
            }

            string portName = string.Empty;
            // If several printers matched, each one overwrites portName, so the last one
            // enumerated wins.
            foreach (ManagementObject managementObj in managementObjCollection)
            {
                portName = WmiHelper.GetProperty<string>(managementObj, "PortName", string.Empty);
            }

            logger.Info("Printer port found: {0}", portName);
            managementObjCollection.Dispose();
            logger.Trace("GetPrinterPort...finished.");
            return portName;
        }

        /// <summary>
        /// Get the disk space.
        /// </summary>
        /// <param name="driveLetter">The name of the logical disk.</param>
        /// <returns>The disk space or 0 if function failed</returns>
        public static long GetFreeDiskSpace(string driveLetter)
        {
            // Passes a new default WmiCredentials to the two-argument overload.
            return GetFreeDiskSpace(new WmiCredentials(), driveLetter);
        }
        /// <summary>
        /// Get the disk space.
        /// </summary>
        /// <param name="wmiCredentials">The WmiCredentials.</param>
        /// <param name="driveLetter">The name of the logical disk.</param>
        /// <returns>The disk space or 0 if function fails</returns>
        public static long GetFreeDiskSpace(WmiCredentials wmiCredentials, string driveLetter)
        {
            // Queries Win32_LogicalDisk for one DeviceID, which has the form "C:", and returns the
            // FreeSpace of the first match in bytes. Zero is returned for every failure and when
            // nothing matches, so callers cannot tell a full disk from an error.
            logger.Trace("GetFreeDiskSpace...");

            if (wmiCredentials == null)
            {
                logger.Trace("Parameter 'wmiCredentials' is null.");
                logger.Trace("GetFreeDiskSpace...finished.");
                return 0;
            }

            if (string.IsNullOrEmpty(driveLetter))
            {
                logger.Trace("Parameter 'driveLetter' is null or empty.");
                logger.Trace("GetFreeDiskSpace...finished.");
                return 0;
            }

            // The drive letter is escaped so that a quote inside it cannot end the WQL literal.
            string query = string.Format("SELECT * FROM Win32_LogicalDisk WHERE DeviceID='{0}'", WmiHelper.EscapeValueForWqlWhere(driveLetter));
            ManagementObjectCollection moc = WmiHelper.GetManagementObjectCollection(wmiCredentials.ServerName, wmiCredentials.UserName, wmiCredentials.Password, @"root\cimv2", query);
            if (!WmiHelper.ValidateManagementCollection(moc))
            {
                logger.Error("The management collection object is not valid.");
                logger.Trace("GetFreeDiskSpace...finished.");
                moc.Dispose();
                return 0;
            }

            foreach (ManagementObject logicalDisk in moc)
            {
                // 0UL is the default handed to GetProperty for this uint64 property.
                // Convert.ToInt64 throws OverflowException above long.MaxValue, which the catch
                // below absorbs, leaving space at 0.
                var freeSpaceObj = WmiHelper.GetProperty(logicalDisk, "FreeSpace", 0UL);
                long space = 0;

                try
                {
                    space = Convert.ToInt64(freeSpaceObj);
                }
                catch (Exception exc)
                {
                    logger.Error(exc);
                }

                logger.Info("Disk space of drive '{0}' is {1}'.", driveLetter, space);
                logger.Trace("GetFreeDiskSpace...finished.");
                // The method returns inside the loop after the first disk, disposing the
                // collection first.
                moc.Dispose();
                return space;
            }

            moc.Dispose();
            logger.Trace("GetFreeDiskSpace...finished.");
            return 0;
        }
        /// <summary>
        /// Gets the folder size.
        /// </summary>
        /// <param name="directory">The directory.</param>
        /// <returns>The folder size or 0 if function fails</returns>
        public static long GetFolderSize(string directory)
        {
            // Adds up the lengths of all files under directory, including every subfolder. Returns
            // -1 when the directory does not exist, when enumeration fails, or when reading a
            // length fails, and 0 for a tree with no files.
            logger.Trace("GetFolderSize...");

            if (!System.IO.Directory.Exists(directory))
            {
                logger.Error("The folder: {0} not exist.", directory);
                logger.Trace("GetFolderSize...finished.");
                return -1;
            }

            System.IO.DirectoryInfo info = new System.IO.DirectoryInfo(directory);
            System.IO.FileInfo[] infos;

            try
            {
                // AllDirectories collects the whole tree before any summing. One inaccessible
                // subfolder throws, for example UnauthorizedAccessException, and the whole call
                // returns -1.
                infos = info.GetFiles("*", System.IO.SearchOption.AllDirectories);
            }
            catch (Exception exc)
            {
                logger.Error(exc);
                logger.Trace("GetFolderSize...finished.");
                return -1;
            }

            long retVal = 0;
            foreach (System.IO.FileInfo fi in infos)
            {
                try
                {
                    // The list was taken earlier, so a file deleted in the meantime throws
                    // FileNotFoundException here and makes the result -1 instead of being skipped.
                    retVal += fi.Length;
                }
                catch (System.IO.FileNotFoundException exFnF)
                {
                    logger.Error(exFnF);
                    return -1;
                }
                catch (System.IO.IOException exIO)
                {
                    logger.Error(exIO);
                    return -1;
                }
                finally
                {
                    logger.Trace("GetFolderSize...finished.");
                }
            }
            logger.Info("The folder {0} has a size of {1}.", directory, retVal);
            logger.Trace("GetFolderSize...finished.");
            return retVal;
        }

        /// <summary>
        /// Reads a file from EmbeddedResource in a byte array and writes this file into the path.
        /// </summary>
        /// <param name="bytes">The byte array contain the file content.</param>
        /// <param name="targetFileName">The target file name with path.</param>
        /// <returns></returns>
        public static bool UnwrapFilesFromResource(byte[] bytes, string targetFileName)
        {
            // Writes bytes to targetFileName only once. An existing file is kept as it is and
            // reported as success, so new resource content never replaces a file that is already
            // there. FileStream does not create missing folders; that failure returns false.
            logger.Trace("UnwrapFilesFromResource...");

            if (bytes == null)
            {
                logger.Error("Input parameter 'bytes' is null");
                logger.Trace("UnwrapFilesFromResource...finished.");
                return false;
            }

            if (string.IsNullOrEmpty(targetFileName))
            {
                logger.Error("Input parameter 'targetFileName' is null or empty");
                logger.Trace("UnwrapFilesFromResource...finished.");
                return false;
            }

            if (System.IO.File.Exists(targetFileName))
            {
                logger.Info("The file {0} already exist.", targetFileName);
                logger.Trace("UnwrapFilesFromResource...finished.");
                return true;
            }

            try
            {
                // FileMode.Create would truncate an existing file, but that case has already
                // returned above. An empty byte array produces a zero-length file.
                using (FileStream fs = new FileStream(targetFileName, FileMode.Create))
                {
                    using (BinaryWriter bw = new BinaryWriter(fs))
                    {
                        bw.Write(bytes);
                        bw.Close();
                    }
                }
                return true;
            }
            catch (Exception exc)
            {
                logger.Error(exc);
                return false;
            }
            finally
            {
                logger.Trace("UnwrapFilesFromResource...finished.");
            }
        }

        /// <summary>
        /// Create a random string with specified length.
        /// </summary>
        /// <param name="length">The length of the random string.</param>
        /// <returns>Random string.</returns>
        public static string CreateRandomString(int length)
        {
            // Takes the first length characters of a new GUID in its default 36-character
            // hyphenated form: lowercase hex digits, with the ninth character a hyphen. Example:
            // length 8 gives eight hex digits, and lengths of 9 or more include hyphens. A length
            // above 36 or below 0 throws ArgumentOutOfRangeException, which is caught and returned
            // as an empty string.
            logger.Trace("CreateRandomString...");
            try
            {
                string retVal = Guid.NewGuid().ToString();
                retVal = retVal.Substring(0, length);
                return retVal;
            }
            catch (Exception exc)
            {
                logger.Error(exc);
                return string.Empty;
            }
            finally
            {
                logger.Trace("CreateRandomString...finished.");
            }
        }

        /// <summary>
        /// Validate syntax of an email address.
        /// </summary>
        /// <param name="emailAdr">The email address</param>
        /// <returns>True if syntax is valid otherwise false.</returns>
        public static bool ValidateEmailAdr(string emailAdr)
        {
            // The pattern has no ^ or $ anchors, so Match succeeds when any part of the input has
            // the local@domain shape, and surrounding text is accepted. The domain must be
            // dot-terminated labels or a bracketed three-part numeric prefix, followed by 2 to 4
            // letters or 1 to 3 digits.
            logger.Trace("ValidateEmailAdr...");

            if (string.IsNullOrEmpty(emailAdr))
            {
                logger.Error("The parameter 'emailAdr' is null or empty.");
                logger.Trace("ValidateEmailAdr...finished.");
                return false;
            }

            try
            {
                System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(@"([a-zA-Z0-9_\-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})");
                System.Text.RegularExpressions.Match m = r.Match(emailAdr);
                // Only Success is used; the captured groups are not read.
                var retVal = m.Success;
                logger.Info("Validate email adr: '{0}' result: {1}", emailAdr, retVal);
                return retVal;
            }
            catch (Exception exc)
            {
                logger.Error(exc);
                return false;
            }
            finally
            {
                logger.Trace("ValidateEmailAdr...finished.");
            }
        }

        /// <summary>
        /// Valid port between 0 and 65535.
        /// </summary>
        /// <param name="input">A string that could be cast to port</param>
        /// <returns>True when port is valid otherwise false.</returns>
        public static bool ValidatePort(string input)
        {
            // Accepts decimal strings from 1 to 65535 with no sign, spaces or leading zeros. The
            // alternatives split the range by digit count and leading digits: "65535" matches the
            // first branch, "70000" matches none, and "0" and "080" fail because every branch
            // requires a non-zero first digit. The ^ and $ anchors make the whole string count.
            if (string.IsNullOrEmpty(input))
            {
                return false;
            }
            try
            {
                if (System.Text.RegularExpressions.Regex.IsMatch(input, "^(6553[0-5]|655[0-2]\\d|65[0-4]\\d\\d|6[0-4]\\d{3}|[1-5]\\d{4}|[1-9]\\d{0,3})$"))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception exc)
            {
                logger.Error(exc);
                return false;
            }
        }

        /// <summary>
        /// Valid url inlcude http or https
        /// </summary>
        /// <param name="input">A string that could be cast to url</param>
        /// <returns>True when url is valid otherwise false.</returns>
        public static bool ValidateUrl(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return false;
            }
            try
            {
                // Accepts only http or https, in any letter case, followed by a host made of
                // dot-separated labels of letters, digits, '_' or '-'. Anything after the host,
                // such as a port, a path or a query, makes the match fail, as does a trailing dot.
                if (System.Text.RegularExpressions.Regex.IsMatch(input, "^[hH][tT][tT][pP][sS]?://([a-zA-Z0-9_-]+([.][a-zA-Z0-9_-]+)*)$"))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception exc)
            {
                logger.Error(exc);
                return false;
            }
        }

        /// <summary>
        /// Gets the servername from an UNC path
        /// </summary>
        /// <param name="inputPath">The UNC path</param>
        /// <returns>The computer identifier from UNC path or the empty string if function fails.</returns>
        public static string GetServernameFromUncPath(string inputPath)
        {
            // Expects the path to start with the two backslashes. Example for \\srv\share:
            // startPos = 0 + 2 = 2, the next backslash is at 5, length = 5 - 2 = 3, result "srv".
            // With no backslash after the server name, the length is negative, Substring throws,
            // and the empty string is returned.
            logger.Trace("GetServernameFromUncPath...");

            if (string.IsNullOrEmpty(inputPath))
            {
                logger.Error("The parameter 'inputPath' is null or empty.");
                logger.Trace("GetServernameFromUncPath...finished.");
                return string.Empty;
            }

            try
            {
                //The first two characters of a UNC path are always the marker ("\\")
                int startPos = inputPath.IndexOf(@"\\") + @"\\".Length;
                int length = inputPath.IndexOf(@"\", startPos) - @"\\".Length;
                string server = inputPath.Substring(startPos, length);
                logger.Info("The server name of UNC path: '{0}' is: '{1}'.", inputPath, server);
                return server;
            }
            catch (Exception exc)
            {
                logger.Error(exc);
                return string.Empty;
            }
            finally
            {
                logger.Trace("GetServernameFromUncPath...finished.");
            }
        }

        /// <summary>
        /// Gets the shared path of the specified folder name of an UNC path.
        /// </summary>
        /// <param name="inputPath">The folder name with UNC path.</param>
        /// <returns>The shared part of the specified folder name or the empty string if function fails.</returns>
        public static string GetShareFromUncPath(string inputPath)
        {
            logger.Trace("GetShareFromUncPath...");

            if (string.IsNullOrEmpty(inputPath))
            {
                logger.Error("The parameter 'inputPath' is null or empty.");
                logger.Trace("GetShareFromUncPath...finished.");
                return string.Empty;
            }

            try
            {
                int startPos = inputPath.IndexOf(@"\\") + @"\\".Length;
                // Returns everything after the backslash that ends the server name, so deeper
                // folders are included: for \\srv\share\dir, startPos is 2, endPos is 5, and
                // Substring(6) gives "share\dir". Without that backslash, endPos is -1 and
                // Substring(0) returns the whole input.
                int endPos = inputPath.IndexOf(@"\", startPos + @"\".Length);
                string path = inputPath.Substring(endPos + @"\".Length);
                logger.Info("The share name of UNC path: '{0}' is: '{1}'.", inputPath, path);
                return path;
            }
            catch (Exception exc)
            {
                logger.Error(exc);
                return string.Empty;
            }
            finally
            {
                logger.Trace("GetShareFromUncPath...finished.");
            }
        }

        /// <summary>
        /// Gets the instance handle for the specified module.
        /// </summary>
        /// <param name="module">The module</param>
        /// <returns>The instance handle or 0 if function fails.</returns>
        public static IntPtr GetInstanceHandle(System.Reflection.Module module)
        {
            // Returns Marshal.GetHINSTANCE for the module. IntPtr.Zero is this method's signal for
            // a null module or an exception thrown by the call.
            logger.Trace("GetInstanceHandle...");

            if (module == null)
            {
                logger.Error("The module is null.");
                logger.Trace("GetInstanceHandle...finished.");
                return IntPtr.Zero;
            }

            try
            {
                return System.Runtime.InteropServices.Marshal.GetHINSTANCE(module);
            }
            catch (Exception exc)
            {
                logger.Error(exc);
                return IntPtr.Zero;
            }
            finally
            {
                logger.Trace("GetInstanceHandle...finished.");
            }
        }

        /// <summary>
        /// Gets the Windows temp folder.
        /// </summary>
        /// <returns>The Windows temp folder or the empty string if function fails.</returns>
        public static string GetWindowsTempFolder()
        {
            // Prefers the Temp folder under the windir environment variable, the system-wide one.
            // It falls back to Path.GetTempPath, the temp path of the current user, only when
            // windir is unset or combining fails. Neither folder is checked for existence; an
            // empty string means both attempts failed.
            logger.Trace("GetWindowsTempFolder...");

            string strTempPath = string.Empty;
            try
            {
                //Change to be independent to different windows versions and localisation.
                string strSystemPath = System.Environment.GetEnvironmentVariable(@"windir");
                if (strSystemPath != null)
                {
                    strTempPath = Path.Combine(strSystemPath, @"Temp");
                }

            }
            catch (Exception exc)
            {
                logger.Error(exc);
                strTempPath = string.Empty;
            }
            // Also reached when windir is missing, because strTempPath is then still empty.
            if (string.IsNullOrEmpty(strTempPath))
            {
                try
                {
                    strTempPath = Path.GetTempPath();
                }
                catch (Exception exc)
                {
                    logger.Error(exc);
                    strTempPath = string.Empty;
                }
            }

            logger.Info("The temp folder is: {0}", strTempPath);
            logger.Trace("GetWindowsTempFolder...finished.");
            return strTempPath;
        }

        /// <summary>
        /// Gets the name of the currently logonuser.
        /// </summary>
        /// <returns></returns>
        public static string GetCurrentlyLoggedonUserName()
        {
            logger.Trace("GetCurrentlyLoggedonUserName...");

            System.Security.Principal.WindowsIdentity identity = null;
            try
            {
                identity = System.Security.Principal.WindowsIdentity.GetCurrent();
                if (identity == null)
                    return string.Empty;
                else
                    return identity.Name;

            }
            catch (Exception exc)
            {
                logger.Error(exc);
                return string.Empty;
            }
            finally
            {
                if (identity != null)
                    identity.Dispose();
                logger.Trace("GetCurrentlyLoggedonUserName...finished.");
            }
        }

        /// <summary>
        /// Tests a local port by trying to bind an IPv4 socket on all interfaces. A successful bind
        /// means free (false) and AddressAlreadyInUse means in use (true). Other socket errors,
        /// such as access denied, and any other exception also return false, so false does not
        /// guarantee the port is usable.
        /// </summary>
        public static bool PortUsage(int port, System.Net.Sockets.ProtocolType protocolType)
        {
            logger.Trace("PortUsage...");
            logger.Info("Test port: {0}", port);
            System.Net.Sockets.Socket socket = null;
            try
            {
                // UDP gets a datagram socket, and every other protocolType a stream socket. A
                // protocol that does not fit a stream socket makes the constructor throw, which
                // ends as false.
                socket = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork,
                    protocolType == System.Net.Sockets.ProtocolType.Udp ? System.Net.Sockets.SocketType.Dgram : System.Net.Sockets.SocketType.Stream, protocolType);
                socket.Bind(new System.Net.IPEndPoint(System.Net.IPAddress.Any, port));
                logger.Info("Port is unused.");
                return false;
            }
            catch (System.Net.Sockets.SocketException exSocket)
            {
                if (exSocket.SocketErrorCode == System.Net.Sockets.SocketError.AddressAlreadyInUse)
                {
                    logger.Info("Port is in use.");
                    return true;
                }
                else
                {
                    logger.Error(exSocket);
                    return false;
                }
            }
            catch (System.Exception exc)
            {
                logger.Error(exc);
                return false;
            }
            finally
            {
                if (socket != null)
                {
                    // Closing releases the test binding right away, so the probe itself leaves the
                    // port free.
                    socket.Close();
                }
                logger.Trace("PortUsage...finished.");
            }
        }

        /// <summary>
        /// Determines if the operation system is 64-Bit.
        /// </summary>
        /// <returns></returns>
        public static bool Is64BitOs()
        {
            // Describes the operating system, not the process, so a 32-bit process on 64-bit
            // Windows still gets true.
            logger.Trace("Is64BitOs...");

            if (Environment.Is64BitOperatingSystem)
            {
                logger.Info("The operation system is 64-Bit.");
                logger.Trace("Is64BitOs...finished.");
                return true;
            }
            else
            {
                logger.Info("The operation system is not 64-Bit.");
                logger.Trace("Is64BitOs...finished.");
                return false;
            }
        }

        /// <summary>
        /// Gets the description of a system error code.
        /// </summary>
        /// <param name="systemErrorCode"></param>
        /// <returns></returns>
        public static string GetSystemErrorMessage(int systemErrorCode)
        {
            // Win32Exception turns the code into the system's message text. CreateShare uses this
            // to describe NetShareAdd failures.
            System.ComponentModel.Win32Exception ex = new System.ComponentModel.Win32Exception(systemErrorCode);
            return ex.Message;
        }

        /// <summary>
        /// Get the host name from URI.
        /// </summary>
        /// <param name="uriString">The URI.</param>
        /// <returns>The host name of URI or the URI if function fails.</returns>
        public static string GetHostNameFromUri(string uriString)
        {
            // Returns the host of an absolute URI. When parsing fails, the original string is
            // returned, so a bare name such as "server01" (not absolute, UriFormatException) comes
            // back unchanged. Empty input returns an empty string.
            logger.Trace("GetHostNameFromUri...");

            if (string.IsNullOrEmpty(uriString))
            {
                logger.Error("The parameter 'uriString' is null or empty.");
                logger.Trace("GetHostNameFromUri...finished.");
                return string.Empty;
            }

            logger.Info("URI string: '{0}'", uriString);
            try
            {
                Uri uri = new Uri(uriString);
                logger.Info("URI string host name: '{0}'", uri.Host);
                return uri.Host;
            }
            catch (Exception exc)
            {
                logger.Error(exc);
                return uriString;
            }
            finally
            {
                logger.Trace("GetHostNameFromUri...finished.");
            }
        }
        /// <summary>
        /// Extract the port from URI.
        /// </summary>
        /// <param name="uriString">The URI as string.</param>
        /// <returns>The port.</returns>
        public static int GetPortFromUri(string uriString, int defaultPort)
        {
            logger.Trace("GetPortFromUri...");

            if (string.IsNullOrEmpty(uriString))
            {
                logger.Error("The parameter 'uriString' is null or empty.");
                logger.Trace("GetPortFromUri...finished.");
                return defaultPort;
            }

            logger.Info("URI string: '{0}', Default port: '{1}'", uriString, defaultPort);
            try
            {
                Uri uri = new Uri(uriString);
                logger.Info("URI string port: '{0}'", uri.Port);
                return uri.Port;
            }
            catch (Exception exc)
            {
                logger.Error(exc);
                return defaultPort;
            }
            finally
            {
                logger.Trace("GetPortFromUri...finished.");
            }
        }

        /// <summary>
        /// Gets numbers from string.
        /// </summary>
        /// <param name="data">The stringt to analyze.</param>
        /// <returns>The Numbers as string or the empty string if function fails.</returns>
        public static string GetNumbersFromString(string data)
        {
            // Keeps, in order, only the characters for which Char.IsDigit is true, so "A1-b2"
            // gives "12". IsDigit also accepts non-ASCII decimal digits, which are copied
            // unchanged. The result is text, so leading zeros stay.
            logger.Trace("GetNumbersFromString...");

            try
            {
                if (string.IsNullOrEmpty(data))
                {
                    logger.Info("The parameter 'data' is null or empty.");
                    return string.Empty;
                }

                logger.Info("Data: '{0}'", data);
                StringBuilder sb = new StringBuilder(data.Length);
                foreach (char c in data)
                {
                    if (Char.IsDigit(c))
                    {
                        sb.Append(c);
                    }
                }
                var retVal = sb.ToString();
                logger.Info("Numbers: '{0}'", retVal);
                return retVal;
            }
            catch (Exception exc)
            {
                logger.Error(exc);
                return string.Empty;
            }
            finally
            {
                logger.Trace("GetNumbersFromString...finished.");
            }
        }

        /// <summary>
        /// Extract all exception messages.
        /// </summary>
        /// <param name="baseMessage">The base message.</param>
        /// <param name="exception">The exception.</param>
        /// <returns>Exception messages.</returns>
        public static string AddExceptionMessage(string baseMessage, Exception exception)
        {
            // Appends exception.Message and then recurses into each InnerException, separating the
            // parts with one space. Example: base "Failed", outer "A", inner "B" gives "Failed A",
            // then "Failed A B". A null exception returns baseMessage unchanged, even when that is
            // null.
            if (exception == null)
            {
                return baseMessage;
            }

            if (string.IsNullOrEmpty(baseMessage))
            {
                // An empty base means the result starts with the message itself, with no leading
                // space.
                baseMessage = string.Format("{0}", exception.Message);
            }
            else
            {
                baseMessage = string.Format("{0} {1}", baseMessage, exception.Message);
            }

            if (exception.InnerException != null)
            {
                // Recursion continues until an exception has no InnerException, so the depth
                // equals the length of the chain.
                baseMessage = AddExceptionMessage(baseMessage, exception.InnerException);
            }
            return baseMessage;
        }

        /// <summary>
        /// Gets the operating system name
        /// </summary>
        /// <param name="wmiCredentials"></param>
        /// <param name="systemDrive">The system drive on success otherwise "C:"</param>
        public static bool GetOSVersion(WmiCredentials wmiCredentials, out System.OperatingSystem osVersion, out string systemDrive)
        {
            // Reads the first Win32_OperatingSystem instance, maps its OSType to a PlatformID,
            // parses Version, and reads SystemDrive. systemDrive keeps "C:" whenever SystemDrive
            // is missing or empty, even when the method returns true. Any exception, including a
            // Version string that System.Version cannot parse, is caught and returns false.
            logger.Trace("GetOSVersion...");
            osVersion = null;
            systemDrive = "C:";

            ManagementObjectCollection osCollection = null;
            try
            {
                if (wmiCredentials == null)
                {
                    logger.Error("The parameter 'wmiCredentials' is null.");
                    return false;
                }

                osCollection = WmiHelper.GetManagementObjectCollection(wmiCredentials, @"root\cimv2", "SELECT * FROM Win32_OperatingSystem");
                if (osCollection == null)
                {
                    logger.Error("The ManagementObjectCollection object is null.");
                    return false;
                }
                // Count enumerates the query result, so a WMI failure can already surface here and
                // be caught below.
                logger.Info("{0} Win32_OperatingSystem(s) found.", osCollection.Count);

                foreach (ManagementBaseObject os in osCollection)
                {
                    var osTypeObj = os.GetPropertyValue("OSType");
                    if (osTypeObj == null)
                    {
                        logger.Error("The OSType is null.");
                        return false;
                    }
                    logger.Info("OSType: '{0}'", osTypeObj);

                    // OSType is a uint16 in WMI; Convert.ToUInt16 accepts the boxed value whatever
                    // integer type it arrives as.
                    ushort osType = Convert.ToUInt16(osTypeObj);
                    System.PlatformID platformId;
                    switch (osType)
                    {
                        //VER_PLATFORM_WIN32s
                        case 15: platformId = PlatformID.Win32S; break;
                        //VER_PLATFORM_WIN32_WINDOWS
                        case 16: platformId = PlatformID.Win32Windows; break;
                        //Win98 4.10.1998 
                        case 17: platformId = PlatformID.Win32Windows; break;
                        //VER_PLATFORM_WIN32_NT
                        case 18: platformId = PlatformID.Win32NT; break;
                        //VER_PLATFORM_WIN32_CE
                        case 19: platformId = PlatformID.WinCE; break;
                        //MacOS X 
                        case 12: platformId = PlatformID.MacOSX; break;
                        // Any OSType not listed ends the method with false, so other platform
                        // codes count as failure rather than being mapped.
                        default: logger.Error("The OSType '{0}' is unknown.", osType); return false;
                    }

                    var versionObj = os.GetPropertyValue("Version");
                    if (versionObj == null)
                    {
                        logger.Error("The Version is null.");
                        return false;
                    }
                    string versionString = versionObj.ToString();
                    logger.Info("Version: '{0}'", versionString);

                    // System.Version needs two to four numeric parts separated by dots. Anything
                    // else throws and ends in the catch as false.
                    Version version = new Version(versionString);
                    osVersion = new OperatingSystem(platformId, version);

                    var driveObj = os.GetPropertyValue("SystemDrive");
                    if (driveObj == null)
                    {
                        logger.Error("The SystemDrive is null. Take default.");
                    }
                    else
                    {
                        var drive = driveObj.ToString();
                        if (string.IsNullOrEmpty(drive))
                        {
                            logger.Error("The SystemDrive is null or empty. Take default.");
                        }
                        else
                        {
                            systemDrive = drive;
                        }
                    }
                    logger.Info("SystemDrive: '{0}'", systemDrive);
                    // Only the first instance is used; the loop exists to reach it.
                    break;
                }

                // osVersion can still be null here only when the collection had no entries.
                if (osVersion == null)
                {
                    logger.Error("No OS version found.");
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception exc)
            {
                logger.Error(exc);
                return false;
            }
            finally
            {
                if (osCollection != null)
                {
                    osCollection.Dispose();
                }
                logger.Trace("GetOSVersion...finished");
            }
        }

        /// <summary>
        /// Prepare an email address
        /// </summary>
        /// <param name="eMailAddress">The emailaddress</param>
        /// <returns></returns>
        public static string PrepareEmailAddressForSending(string eMailAddress)
        {
            // Wraps the address in angle brackets and adds only the missing side: plain text gets
            // both, text ending in '>' gets '<' in front, text starting with '<' gets '>' at the
            // end, and text that has both is returned unchanged. The address itself is not
            // validated.
            logger.Trace("PrepareEmailAddressForSending...");

            if (string.IsNullOrEmpty(eMailAddress))
            {
                logger.Error("The parameter 'eMailAddress' is null or empty.");
                logger.Trace("PrepareEmailAddressForSending...finished.");
                return string.Empty;
            }

            bool leftbracket = eMailAddress.StartsWith("<");
            bool rightbracket = eMailAddress.EndsWith(">");
            if (leftbracket == false && rightbracket == false)
            {
                eMailAddress = string.Format("<{0}>", eMailAddress);
                logger.Info("Changed e-mail address to '{0}'.", eMailAddress);
            }
            else if (leftbracket == false)
            {
                eMailAddress = string.Format("<{0}", eMailAddress);
                logger.Info("Changed e-mail address to '{0}'.", eMailAddress);
            }
            else if (rightbracket == false)
            {
                eMailAddress = string.Format("{0}>", eMailAddress);
                logger.Info("Changed e-mail address to '{0}'.", eMailAddress);
            }

            logger.Trace("PrepareEmailAddressForSending...finished.");
            return eMailAddress;
        }

        /// <summary>
        /// Deserialize an xml formatted object from windows registry.
        /// </summary>
        /// <param name="wmiCredentials">The credentials of the server on which the registry resides.</param>
        /// <param name="rootKey">The base key in the registry.</param>
        /// <param name="subKeyPath">The subpath of rootkey.</param>
        /// <param name="valueName">The value name.</param>
        /// <param name="objectType">The type of the object to deserialize.</param>
        /// <returns>On success the xml formatted object deserialized from registry otherwise null.</returns>
        public static object DeserializeXmlObjectFromReg(WmiCredentials wmiCredentials,
            Microsoft.Win32.RegistryHive rootKey, string subKeyPath, string valueName, Type objectType)
        {
            // Connects to the registry of the server in wmiCredentials through WmiRegistry, reads
            // the value as a multi-string, and deserializes it with DeserializeXmlObject. A
            // missing or empty value returns null. A null objectType or invalid XML throws,
            // because the finally only cleans up.
            logger.Trace("DeserializeXmlObjectFromReg...");

            WmiRegistry reg = null;
            try
            {
                if (wmiCredentials == null)
                {
                    logger.Error("The parameter 'wmiCredentials' is null.");
                    throw new ArgumentNullException("wmiCredentials");
                }

                reg = new WmiRegistry();
                // Connect runs inside the try, so the connection is disposed even when connecting
                // throws after the object was created.
                reg.Connect(wmiCredentials);

                //Get Xml Data
                var data = reg.GetMultiStringValue(rootKey, subKeyPath, valueName, string.Empty);
                if (string.IsNullOrEmpty(data))
                {
                    logger.Info("No data found.");
                    return null;
                }

                // The multi-string value is handed over as one string, so it must form a complete
                // XML document for objectType.
                return DeserializeXmlObject(data, objectType);
            }
            finally
            {
                if (reg != null)
                {
                    reg.Dispose();
                }
                logger.Trace("DeserializeXmlObjectFromReg...finished.");
            }
        }
        /// <summary>
        /// Deserializes an XML string into objectType. Empty data returns null, while malformed
        /// XML, a root element that does not match objectType, or a null objectType throw to the
        /// caller. It is used by DeserializeXmlObjectFromReg and can also be called on its own.
        /// </summary>
        public static object DeserializeXmlObject(string data, Type objectType)
        {
            logger.Trace("DeserializeXmlObject...");

            if (string.IsNullOrEmpty(data))
            {
                logger.Info("Data is null or empty.");
                logger.Trace("DeserializeXmlObject...finished.");
                return null;
            }

            object obj;
            using (System.IO.StringReader sr = new System.IO.StringReader(data))
            {
                logger.Info("Create XmlSerializer for '{0}'.", objectType);
                var xs = new System.Xml.Serialization.XmlSerializer(objectType);

                logger.Info("Deserialize '{0}' from XML.", objectType);
                obj = xs.Deserialize(sr);
            }

            // A null result from Deserialize is also returned as null, so callers cannot tell it
            // from empty input.
            if (obj == null)
            {
                logger.Info("No object found in deserialized data.");
                logger.Trace("DeserializeXmlObject...finished.");
                return null;
            }

            logger.Info("Deserialized object.");
            logger.Trace("DeserializeXmlObject...finished.");
            return obj;
        }

        /// <summary>
        /// Serialize a xml formatted object to windows registry.
        /// </summary>
        /// <param name="wmiCredentials">The credentials of the server on which the registry resides.</param>
        /// <param name="rootKey">The base key in the registry.</param>
        /// <param name="subKeyPath">The subpath of rootkey.</param>
        /// <param name="valueName">The value name.</param>
        /// <param name="value">The value to serialize.</param>
        /// <param name="objectType">The type of the object to serialize.</param>
        public static void SerializeXmlObjectToReg(WmiCredentials wmiCredentials, 
            Microsoft.Win32.RegistryHive rootKey, string subKeyPath, string valueName, object value, Type objectType)
        {
            // Serializes value to XML in memory and stores it as a multi-string registry value,
            // one string per XML line, through WmiRegistry on the server in wmiCredentials. A null
            // wmiCredentials or value throws ArgumentNullException, and other failures propagate
            // after the connection is disposed.
            logger.Trace("SerializeXmlObjectToReg...");

            WmiRegistry reg = null;
            try
            {
                if (wmiCredentials == null)
                {
                    logger.Error("The parameter 'wmiCredentials' is null.");
                    throw new ArgumentNullException("wmiCredentials");
                }

                if (value == null)
                {
                    logger.Error("The parameter 'value' is null.");
                    throw new ArgumentNullException("value");
                }

                reg = new WmiRegistry();
                // The connection is opened before serializing, so a serialization error still
                // causes a round trip to the server; the finally disposes it either way.
                reg.Connect(wmiCredentials);

                string data;
                using (System.IO.StringWriter sw = new System.IO.StringWriter())
                {
                    logger.Info("Create XmlSerializer for '{0}'.", objectType);
                    var xs = new System.Xml.Serialization.XmlSerializer(objectType);

                    logger.Info("Serialize '{0}' to XML.", objectType);
                    xs.Serialize(sw, value);

                    // Get Xml Data
                    logger.Info("Get XML data from StringWriter.");
                    // XmlSerializer writing to a StringWriter declares utf-16 in the XML
                    // declaration, because that is the encoding StringWriter reports.
                    data = sw.ToString();
                }

                // Write data to reg
                logger.Info("Split XML data to string array.");
                // Splitting on Environment.NewLine turns the indented XML into one registry string
                // per line. StringSplitOptions.None keeps empty lines, so the line structure is
                // preserved.
                string[] split = data.Split(new string[] { Environment.NewLine }, System.StringSplitOptions.None);
                reg.SetValue(rootKey, subKeyPath, valueName, split, Microsoft.Win32.RegistryValueKind.MultiString);
                logger.Info("Serialized object.");
            }
            finally
            {
                if (reg != null)
                {
                    reg.Dispose();
                }
                logger.Trace("SerializeXmlObjectToReg...finished.");
            }
        }

        /// <summary>
        /// Create a share for UNC.
        /// </summary>
        /// <param name="serverName">The server name</param>
        /// <param name="shareFolderPath">The shared folder path with full path to the remote computer</param>
        /// <param name="shareName">A null-terminated string that specifies the share name.</param>
        /// <param name="shareDescription">A null-terminated string that contains a comment that describes the share.</param>
        /// <param name="bAdmin">True to create a special (hidden administrative) share.</param>
        public static void CreateShare(string serverName, string shareFolderPath, string shareName, string shareDescription, bool bAdmin)
        {
            // Builds a SHARE_INFO_502 structure, copies it into unmanaged memory, and calls
            // NetShareAdd at level 502, the level that matches this structure. Success and an
            // existing share name both return normally; every other result code becomes an
            // exception that includes the system message. The unmanaged block is freed in the
            // finally on every path.
            logger.Trace("CreateShare...");

            IntPtr structPtr = IntPtr.Zero;
            try
            {
                if (string.IsNullOrEmpty(serverName))
                {
                    logger.Error("The parameter 'serverName' is null or empty.");
                    throw new ArgumentNullException(serverName);
                }

                if (string.IsNullOrEmpty(shareFolderPath))
                {
                    logger.Error("The parameter 'shareFolderPath' is null or empty.");
                    throw new ArgumentNullException(shareFolderPath);
                }

                if (string.IsNullOrEmpty(shareName))
                {
                    logger.Error("The parameter 'shareName' is null or empty.");
                    throw new ArgumentNullException(shareName);
                }

                if (string.IsNullOrEmpty(shareDescription))
                {
                    logger.Error("The parameter 'shareDescription' is null or empty.");
                    throw new ArgumentNullException(shareDescription);
                }

                DalroTo.Common.NativeMethods.Netapi32.SHARE_INFO_502 shareInfo502 = new DalroTo.Common.NativeMethods.Netapi32.SHARE_INFO_502();
                shareInfo502.shi502_netname = shareName;
                shareInfo502.shi502_type = 0;
                // bAdmin sets the high bit of the type and appends "$" to the share name, which
                // together request the hidden special share the bAdmin parameter describes.
                if (bAdmin)
                {
                    shareInfo502.shi502_type = 0x80000000u;
                    shareInfo502.shi502_netname += "$";
                }
                shareInfo502.shi502_permissions = 0;
                shareInfo502.shi502_path = shareFolderPath;
                shareInfo502.shi502_passwd = IntPtr.Zero;
                shareInfo502.shi502_remark = shareDescription;
                // -1 as the maximum number of uses means no limit on concurrent connections.
                shareInfo502.shi502_max_uses = -1;
                shareInfo502.shi502_security_descriptor = IntPtr.Zero;

                // The shared resource is being created on a remote computer, so the UNC format is required.
                string uncServer = serverName;
                // A name that already starts with a backslash is passed unchanged, so callers may
                // give either srv or \\srv.
                if (serverName.Length > 0 && serverName[0] != '\\')
                {
                    uncServer = string.Format(@"\\{0}", serverName);
                }

                int structSize = System.Runtime.InteropServices.Marshal.SizeOf(shareInfo502);
                // StructureToPtr gets fDeleteOld false because the block is freshly allocated and
                // holds no earlier structure that would need releasing.
                structPtr = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(structSize);
                System.Runtime.InteropServices.Marshal.StructureToPtr(shareInfo502, structPtr, false);
                logger.Info("Creating share... ServerName: '{0}', ShareName: '{1}', ShareFolderPath: '{2}'", uncServer, shareName, shareFolderPath);
                // The last argument is the optional error-parameter pointer, left as IntPtr.Zero,
                // so only the return code reports failures.
                int returnValue = DalroTo.Common.NativeMethods.Netapi32.NetShareAdd(uncServer, 502, structPtr, IntPtr.Zero);
                if (returnValue == 0)
                {
                    logger.Info("Created share.");
                    return;
                }

                // The code treats 2118 as "share name already in use", so creating an existing
                // share is not an error. The existing share is not compared with shareFolderPath.
                if (returnValue == 2118)
                {
                    logger.Info("The share name is already in use on this server.");
                    return;
                }

                logger.Error("Return value: {0}", returnValue);
                // The numeric code is turned into text through GetSystemErrorMessage and included
                // in the exception thrown below.
                string msg = GetSystemErrorMessage(returnValue);
                msg = string.Format("The share '{0}', for the folder '{1}', could not be created on the server '{2}'. {3}", shareName, shareFolderPath, uncServer, msg);
                logger.Error(msg);
                throw new Exception(msg);
            }
            finally
            {
                if (structPtr != IntPtr.Zero)
                {
                    System.Runtime.InteropServices.Marshal.FreeCoTaskMem(structPtr);
                }
                logger.Trace("CreateShare...finished.");
            }
        }

        /// <summary>
        /// Removes a share.
        /// </summary>
        /// <param name="serverName">A pointer to a constant string that specifies the DNS or NetBIOS name of the remote server on which the function is to execute. If this parameter is null, the local computer is used.</param>
        /// <param name="shareName">A pointer to a constant string that specifies the double-null-terminated share name of the server resource that the function is to delete.</param>
        /// <returns>If the function succeeds, the return value is NERR_Success. 
        /// If the function fails, the return value is a system error code. 
        /// For a list of error codes, see Network Management Error Codes.</returns>
        public static int RemoveShare(string serverName, string shareName)
        {
            // Calls NetShareDel and returns its result code unchanged: 0 means the share was
            // removed, and other values are system or network error codes. -1 is this method's own
            // signal for an empty argument or a caught exception.
            logger.Trace("RemoveShare...");

            try
            {
                if (string.IsNullOrEmpty(serverName))
                {
                    logger.Error("The parameter 'serverName' is null or empty.");
                    return -1;
                }

                if (string.IsNullOrEmpty(shareName))
                {
                    logger.Error("The parameter 'shareName' is null or empty.");
                    return -1;
                }
                logger.Info("Removing share... ServerName: '{0}', ShareName: '{1}'", serverName, shareName);

                // The last argument is the reserved parameter of NetShareDel and is passed as 0.
                int returnValue = DalroTo.Common.NativeMethods.Netapi32.NetShareDel(serverName, shareName, 0);

                logger.Info("Return value: {0}", returnValue);
                return returnValue;
            }
            catch (Exception exc)
            {
                logger.Error(exc);
                return -1;
            }
            finally
            {
                logger.Trace("RemoveShare...finished.");
            }
        }

        /// <summary>
        /// Gets a value indicating whether a installed software is installed.
        /// </summary>
        /// <param name="wmiCredentials">The WmiCredentials.</param>
        /// <param name="productName">The 'DisplayName' property of an installed  software.</param>
        /// <returns>True if the software is installed otherwise false.</returns>
        public static bool IsProductInstalled(WmiCredentials wmiCredentials, string productName)
        {
            // Queries Win32_Product for an exact Name match and returns true when at least one
            // entry exists. An empty productName throws, and WMI errors are not caught.
            // wmiCredentials is passed on without a null check.
            logger.Trace("IsProductInstalled...");
            try
            {
                if (string.IsNullOrEmpty(productName))
                {
                    logger.Error("The parameter 'productName' is null or empty.");
                    throw new ArgumentNullException("productName");
                }

                logger.Info("ProductName: '{0}'", productName);
                // The product name is escaped so that a quote in it cannot end the WQL literal.
                string query = string.Format(@"SELECT * FROM Win32_Product WHERE Name = '{0}'", WmiHelper.EscapeValueForWqlWhere(productName));
                ManagementObjectCollection managementObjCollection = WmiHelper.GetManagementObjectCollection(wmiCredentials, @"root\cimv2", query);
                try
                {
                    // The inner finally disposes the collection whether or not the product was
                    // found, before the outer finally writes the exit trace.
                    if (managementObjCollection.Count > 0)
                    {
                        logger.Info("The product '{0}' is installed.", productName);
                        return true;
                    }
                }
                finally
                {
                    if (managementObjCollection != null)
                        managementObjCollection.Dispose();
                }

                logger.Info("The product '{0}' is not installed.", productName);
                return false;
            }
            finally
            {
                logger.Trace("IsProductInstalled...finished.");
            }
        }

        /// <summary>
        /// Creates IdentityReference for accountName.
        /// </summary>
        /// <param name="domainName">The domain the account belongs to. Can be null on the local machine.</param>
        /// <param name="accountName">The account name to create IdentityReference.</param>
        /// <returns>The IdentityReference on success otherwise throw an exception.</returns>
        public static System.Security.Principal.IdentityReference GetIdentityReferenceForNTAccount(string domainName, string accountName)
        {
            // Builds an NTAccount for accountName and translates it, which makes the system look
            // the account up; an unknown account throws IdentityNotMappedException. A null
            // domainName is replaced by the computer's domain, or by the machine name when the
            // computer is not joined to a domain. An empty domainName is not replaced.
            logger.Trace("GetIdentityReferenceForNTAccount...");
            try
            {
                if (string.IsNullOrEmpty(accountName))
                {
                    logger.Error("The parameter 'accountName' is null or empty.");
                    throw new ArgumentNullException("accountName");
                }

                //Domain name not passed in? then see if we have a local
                //domain to use instead
                if (domainName == null)
                {
                    try
                    {
                        logger.Info("Get computer domain.");
                        // GetComputerDomain throws ActiveDirectoryObjectNotFoundException when the
                        // machine is not in a domain; other directory errors are not caught here.
                        System.DirectoryServices.ActiveDirectory.Domain domain = System.DirectoryServices.ActiveDirectory.Domain.GetComputerDomain();
                        domainName = domain.ToString();
                        logger.Info("Got computer domain '{0}'.", domainName);
                    }
                    catch (System.DirectoryServices.ActiveDirectory.ActiveDirectoryObjectNotFoundException)
                    {
                        //ok, no domain to use, will have to rely on LookupAccountName
                        logger.Info("The computer is not joined to an domain. The machine name '{0}' is used.", System.Environment.MachineName);
                        domainName = System.Environment.MachineName;
                    }
                }

                System.Security.Principal.NTAccount ntAccount;
                // The name is used as given when it already contains the domain name, a backslash
                // or an '@'; otherwise it is qualified with domainName. An empty domainName always
                // takes the first branch, because Contains(string.Empty) is true.
                if (accountName.Contains(domainName) || accountName.Contains(@"\") || accountName.Contains("@"))
                {
                    logger.Info("Get NTAccount for '{0}'.", accountName);
                    ntAccount = new System.Security.Principal.NTAccount(accountName);
                }
                else
                {
                    logger.Info("Get NTAccount for '{0}' in domain '{1}'.", accountName, domainName);
                    ntAccount = new System.Security.Principal.NTAccount(domainName, accountName);
                }

                logger.Info("Tranlate NTAccount to IdentityReference.");
                // Translating to NTAccount instead of SecurityIdentifier still forces the lookup,
                // and returns the name as the system resolved it.
                System.Security.Principal.IdentityReference idRef = ntAccount.Translate(typeof(System.Security.Principal.NTAccount));
                logger.Info("Translated to IdentityReference '{0}'.", idRef.Value);
                return idRef;
            }
            finally
            {
                logger.Trace("GetIdentityReferenceForNTAccount...finished.");
            }
        }

        /// <summary>
        /// Gets the SecurityIdentifier of the account.
        /// </summary>
        /// <param name="accountName">The name of the account.</param>
        /// <returns>The SecurityIdentifier or null.</returns>
        public static System.Security.Principal.SecurityIdentifier GetAccountSid(string accountName)
        {
            // Turns the name into a SecurityIdentifier through NTAccount.Translate. Unknown names
            // throw IdentityNotMappedException from Translate, and the two checks below turn
            // unexpected results into plain exceptions. The name is used exactly as given, without
            // the domain completion that GetIdentityReferenceForNTAccount performs.
            logger.Trace("GetAccountSid...");
            try
            {
                if (string.IsNullOrEmpty(accountName))
                {
                    logger.Error("The parameter 'accountName' is null or empty.");
                    throw new ArgumentNullException("accountName");
                }

                logger.Info("Create NTAccount for '{0}'.", accountName);
                System.Security.Principal.NTAccount ntAccount = new System.Security.Principal.NTAccount(accountName);

                logger.Info("Translate NTAccount '{0}' to SecurityIdentifier.", accountName);
                System.Security.Principal.IdentityReference idRef = ntAccount.Translate(typeof(System.Security.Principal.SecurityIdentifier));
                if (idRef == null)
                {
                    string msg = string.Format("The IdentityReference of NTAccount '{0}' is null.", accountName);
                    logger.Error(msg);
                    throw new Exception(msg);
                }

                logger.Info("Get SecurityIdentifier from IdentityReference.");
                // The "as" cast yields null when Translate returned a type other than
                // SecurityIdentifier, which the next check reports.
                var sid = idRef as System.Security.Principal.SecurityIdentifier;
                if (sid == null)
                {
                    string msg = string.Format("The IdentityReference of NTAccount '{0}' is not an SecurityIdentifier.", accountName);
                    logger.Error(msg);
                    throw new Exception(msg);
                }
                else
                {
                    logger.Info("Got SecurityIdentifier of NTAccount '{0}'.", accountName);
                    return sid;
                }
            }
            finally
            {
                logger.Trace("GetAccountSid...finished.");
            }
        }

        /// <summary>
        /// Gets the SecurityIdentifier as string of the account.
        /// </summary>
        /// <param name="accountName">The name of the account.</param>
        /// <returns>The SecurityIdentifier as string.</returns>
        public static string GetAccountSidAsString(string accountName)
        {
            // Returns the SID from GetAccountSid in its string form, which begins with "S-1-".
            // Every exception from the lookup passes through to the caller.
            logger.Trace("GetAccountSidAsString...");
            try
            {
                var sid = GetAccountSid(accountName);

                logger.Info("Get SID of NTAccount '{0}'.", accountName);
                var strSid = sid.ToString();

                logger.Info("The SID of NTAccount '{0}' is '{1}'.", accountName, strSid);
                return strSid;
            }
            finally
            {
                logger.Trace("GetAccountSidAsString...finished.");
            }
        }

        /// <summary>
        /// Validate if the local computer is an domain controller. 
        /// </summary>
        /// <returns>True if the local computer is a domain controller otherwise false.</returns>
        public static bool IsLocalComputerAnDomainController()
        {
            // Builds machine.domain from the machine name and the computer's domain, then compares
            // it case-insensitively with the name of each domain controller. A computer outside
            // any domain returns false; other directory errors, such as an unreachable domain,
            // propagate.
            logger.Trace("IsLocalComputerAnDomainController...");
            try
            {
                string computerName = System.Environment.MachineName;

                System.DirectoryServices.ActiveDirectory.Domain domain;
                string strDomain;
                try
                {
                    logger.Info("Get domain of computer '{0}'.", computerName);
                    domain = System.DirectoryServices.ActiveDirectory.Domain.GetComputerDomain();
                    strDomain = domain.ToString();
                    logger.Info("Got computer domain '{0}'.", strDomain);
                }
                catch (System.DirectoryServices.ActiveDirectory.ActiveDirectoryObjectNotFoundException)
                {
                    logger.Info("The computer '{0}' is not joined to a domain.", computerName);
                    return false;
                }

                // Environment.MachineName is the NetBIOS name, so this matches only when the DNS
                // host label of the controller equals that name.
                string computerFqdn = string.Format("{0}.{1}", computerName, strDomain);
                logger.Info("Search for computer '{0}' in domain controller list '{1}'.", computerFqdn, domain.DomainControllers.Count);
                // Enumerating DomainControllers queries the directory, so this loop can be slow or
                // throw on a poorly reachable domain.
                foreach (System.DirectoryServices.ActiveDirectory.DomainController c in domain.DomainControllers)
                {
                    logger.Info("Compare with domain controller '{0}'.", c.Name);
                    if (c.Name.Equals(computerFqdn, StringComparison.OrdinalIgnoreCase))
                    {
                        logger.Info("The computer '{0}' is an domain controller.", computerName);
                        return true;
                    }
                }
                logger.Info("The computer '{0}' is no domain controller.", computerName);
                return false;
            }
            finally
            {
                logger.Trace("IsLocalComputerAnDomainController...finished.");
            }
        }

        /// <summary>
        /// Check if a hostname is the local host
        /// </summary>
        /// <param name="hostNameOrAddress">The host name without dots or an ip address.</param>
        /// <returns>True if specified string is the local host otherwise false.</returns>
        public static bool IsLocalHost(string hostNameOrAddress)
        {
            // Checks in order. A string containing '.' or ':' that parses as an IP address is
            // compared with loopback and with the local host's DNS addresses. Anything else is
            // compared case-insensitively with the machine name and then with machine.domain. An
            // empty argument throws, and DNS errors propagate.
            logger.Trace("IsLocalHost...");
            try
            {
                if (string.IsNullOrEmpty(hostNameOrAddress))
                {
                    logger.Error("The parameter 'hostNameOrAddress' is null or empty.");
                    throw new ArgumentNullException("hostNameOrAddress");
                }

                logger.Info("HostNameOrAddress: '{0}'", hostNameOrAddress);

                System.Net.IPAddress ipAddress;
                // Both conditions are needed: IPAddress.TryParse also accepts plain numbers such
                // as "5" as IPv4 addresses, so requiring '.' or ':' keeps short host names on the
                // name path.
                if ((hostNameOrAddress.Contains(".") || hostNameOrAddress.Contains(":")) && System.Net.IPAddress.TryParse(hostNameOrAddress, out ipAddress))
                {
                    logger.Info("Check for loopback address '{0}'.", ipAddress);
                    if (System.Net.IPAddress.IsLoopback(ipAddress))
                    {
                        logger.Info("The address '{0}' is the loopback address. So it is the local host.", ipAddress);
                        return true;
                    }

                    logger.Info("Get local host name.");
                    var hostName = System.Net.Dns.GetHostName();
                    logger.Info("Get host addresses for local host '{0}'.", hostName);
                    // Resolves the local host name through DNS, so the answer depends on DNS
                    // returning every local address.
                    var ipAdressesLocalHost = System.Net.Dns.GetHostAddresses(hostName);

                    logger.Info("Search for address '{0}' in local host addresses list '{1}'.", ipAddress, ipAdressesLocalHost.Length);
                    foreach (System.Net.IPAddress i in ipAdressesLocalHost)
                    {
                        logger.Info("Compare with address '{0}'.", i);
                        if (i.Equals(ipAddress))
                        {
                            logger.Info("The address '{0}' is used by the local host.", ipAddress);
                            return true;
                        }
                    }
                    logger.Info("The address '{0}' is not used by the local host.", ipAddress);
                    return false;
                }

                // A dotted host name that is not an IP address ends up here. It fails this plain
                // name comparison but can still match the machine.domain check below.
                if (string.Equals(hostNameOrAddress, System.Environment.MachineName, StringComparison.OrdinalIgnoreCase))
                {
                    logger.Info("The host name '{0}' is the local host.", hostNameOrAddress);
                    return true;
                }

                var computerName = System.Environment.MachineName;
                try
                {
                    logger.Info("Get domain of computer '{0}'.", computerName);
                    // Only the "not in a domain" exception is caught below; other directory errors
                    // escape the method.
                    System.DirectoryServices.ActiveDirectory.Domain domain = System.DirectoryServices.ActiveDirectory.Domain.GetComputerDomain();
                    var strDomain = domain.ToString();
                    logger.Info("Got computer domain '{0}'.", strDomain);

                    string computerFqdn = string.Format("{0}.{1}", computerName, strDomain);
                    if (string.Equals(hostNameOrAddress, computerFqdn, StringComparison.OrdinalIgnoreCase))
                    {
                        logger.Info("The host name '{0}' is the local host.", hostNameOrAddress);
                        return true;
                    }
                }
                catch (System.DirectoryServices.ActiveDirectory.ActiveDirectoryObjectNotFoundException)
                {
                    logger.Info("The computer '{0}' is not joined to a domain.", computerName);
                }

                logger.Info("The host name '{0}' is not the local host.", hostNameOrAddress);
                return false;
            }
            finally
            {
                logger.Trace("IsLocalHost...finished.");
            }
        }

        /// <summary>
        /// Windows cut off the domain name from NetBIOS.
        /// </summary>
        /// <param name="domainName"></param>
        /// <returns></returns>
        public static string GetDomainNetBiosName(string domainName)
        {
            // Finds the NetBIOS name of a domain over LDAP. It reads defaultNamingContext from
            // rootDSE, opens the Partitions container of the configuration partition beneath it,
            // and returns nETBIOSName of the entry whose nCName equals that naming context. An
            // empty result and directory errors throw; both DirectoryEntry objects are disposed in
            // the finally.
            logger.Trace("GetDomainNetBiosName...");
            System.DirectoryServices.DirectoryEntry rootDse = null;
            System.DirectoryServices.DirectoryEntry partitions = null;
            try
            {
                if (string.IsNullOrEmpty(domainName))
                {
                    logger.Error("The parameter 'domainName' is null or empty.");
                    throw new ArgumentNullException("domainName");
                }

                string ldapPath = string.Format("LDAP://{0}/rootDSE", domainName);
                logger.Info("Create DirectoryEntry for path '{0}'.", ldapPath);
                rootDse = new System.DirectoryServices.DirectoryEntry(ldapPath);

                logger.Info("Get property defaultNamingContext from DirectoryEntry.");
                string defaultNamingContext = (string)rootDse.Properties["defaultNamingContext"][0];
                if (string.IsNullOrEmpty(defaultNamingContext))
                {
                    string msg = string.Format("The property defaultNamingContext of '{0}' is null or empty.", ldapPath);
                    logger.Error(msg);
                    throw new Exception(msg);
                }
                logger.Info("Got property defaultNamingContext: '{0}'", defaultNamingContext);

                // The configuration partition is addressed as CN=Configuration beneath the default
                // naming context. Example: DC=a,DC=b gives
                // CN=Partitions,CN=Configuration,DC=a,DC=b.
                ldapPath = string.Format("LDAP://{0}/CN=Partitions,CN=Configuration,{1}", domainName, defaultNamingContext);
                logger.Info("Create DirectoryEntry for path '{0}'.", ldapPath);
                partitions = new System.DirectoryServices.DirectoryEntry(ldapPath);

                //see who has a defaultNamingContect with this dc
                string netbiosName = string.Empty;
                logger.Info("Search for '{0}' in partitions.", defaultNamingContext);
                foreach (System.DirectoryServices.DirectoryEntry partition in partitions.Children)
                {
                    string dn = (string)partition.Properties["nCName"][0];
                    if (!string.IsNullOrEmpty(dn))
                    {
                        logger.Info("Compare with '{0}'.", dn);
                        // The comparison ignores case, and the loop stops at the first match, so
                        // later partitions are not read.
                        if (string.Equals(dn, defaultNamingContext, StringComparison.OrdinalIgnoreCase))
                        {
                            logger.Info("Found partition '{0}'.", defaultNamingContext);
                            netbiosName = (string)partition.Properties["nETBIOSName"][0];
                            break;
                        }
                    }
                }

                // Also covers a matching partition whose nETBIOSName is empty, which is reported
                // the same way as no match.
                if (string.IsNullOrEmpty(netbiosName))
                {
                    string msg = string.Format("No NetBIOS name found for domain name '{0}'.", domainName);
                    logger.Error(msg);
                    throw new Exception(msg);
                }

                logger.Info("Found NetBIOS name '{0}'.", netbiosName);
                return netbiosName;
            }
            finally
            {
                if (partitions != null)
                    partitions.Dispose();
                if (rootDse != null)
                    rootDse.Dispose();
                logger.Trace("GetDomainNetBiosName...finished.");
            }
        }

        /// <summary>
        /// Sha1 hash of the content of a file
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static string GetSHA1HashFromFileContent(string fileName)
        {
            // Streams the file through SHA-1 and returns the 20-byte digest as 40 uppercase hex
            // digits with no separators. An empty name throws ArgumentNullException, and a missing
            // or locked file throws from File.OpenRead to the caller.
            logger.Trace("GetSHA1HashFromFileContent...");
            if (string.IsNullOrEmpty(fileName))
            {
                logger.Error("The parameter 'fileName' is null or empty.");
                logger.Trace("GetSHA1HashFromFileContent...finished.");
                throw new ArgumentNullException("fileName");
            }

            logger.Info("File name: '{0}'.", fileName);
            using (var sha1 = new SHA1CryptoServiceProvider())
            {
                using (var stream = System.IO.File.OpenRead(fileName))
                {
                    byte[] checksum = sha1.ComputeHash(stream);
                    string strHash = BitConverter.ToString(checksum);
                    // BitConverter yields pairs such as "AB-CD-EF"; removing the hyphens gives
                    // "ABCDEF".
                    strHash = strHash.Replace("-", string.Empty);
                    logger.Info("SHA1 hash: '{0}'.", strHash);
                    logger.Trace("GetSHA1HashFromFileContent...finished.");
                    return strHash;
                }
            }
        }

        /// <summary>
        /// Doubles each single quote so the value can be placed inside a quoted SQL literal, for
        /// example it's becomes it''s. Nothing else changes; null or empty returns an empty string,
        /// and the caller still adds the surrounding quotes.
        /// </summary>
        public static string EscapeValueForSqlWhere(string value)
        {
            logger.Trace("EscapeValueForSqlWhere...");

            if (string.IsNullOrEmpty(value))
            {
                logger.Info("Value is empty.");
                logger.Trace("EscapeValueForSqlWhere...finished.");
                return string.Empty;
            }

            logger.Info("Value: '{0}'", value);
            value = value.Replace("'", "''"); //Escape '
            logger.Info("Escaped value: '{0}'", value);
            logger.Trace("EscapeValueForSqlWhere...finished.");
            return value;
        }
        /// <summary>
        /// Escape special characters for "Like"
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string EscapeLikeValueForSqlWhere(string value)
        {
            // Prepares a value for a LIKE pattern. Each of [ ] % _ * is wrapped in brackets so it
            // matches literally, and single quotes are doubled. Example: 50%_a'b becomes
            // 50[%][_]a''b. The result should not also go through EscapeValueForSqlWhere, or the
            // quotes would be doubled twice.
            logger.Trace("EscapeLikeValueForSqlWhere...");

            if (string.IsNullOrEmpty(value))
            {
                logger.Info("Value is empty.");
                logger.Trace("EscapeLikeValueForSqlWhere...finished.");
                return string.Empty;
            }

            logger.Info("Value: '{0}'", value);
            var sb = new System.Text.StringBuilder(value.Length); //New string should be longer, but this is a good starting point
            foreach (char c in value)
            {
                switch (c)
                {
                    case '[':
                    case '%':
                    case '_':
                    case '*':
                    case ']':
                        // A character inside brackets forms a one-character set. For ']' this
                        // gives "[]]", where the first ']' is the literal and the second closes
                        // the set.
                        sb.AppendFormat("[{0}]", c);
                        break;
                    case '\'': //Escape
                        sb.Append("''");
                        break;
                    default:
                        sb.Append(c);
                        break;
                }
            }
            value = sb.ToString();
            logger.Info("Escaped value: '{0}'", value);
            logger.Trace("EscapeLikeValueForSqlWhere...finished.");
            return value;
        }

        /// <summary>
        /// Gets the windows profiles path.
        /// </summary>
        /// <param name="wmiCredentials">The WMI credentials.</param>
        /// <returns>The windows profiles path.</returns>
        public static string GetWindowsProfilesPath(WmiCredentials wmiCredentials)
        {
            // Reads ProfilesDirectory from the ProfileList key of the target machine's registry
            // through WmiRegistry and returns the value exactly as stored. A null wmiCredentials
            // or an empty value throws, and connection errors propagate. The using block disposes
            // the registry connection on every exit.
            logger.Trace("GetWindowsProfilesPath...");
            if (wmiCredentials == null)
            {
                logger.Error("The parameter 'wmiCredentials' is null or empty.");
                logger.Trace("GetWindowsProfilesPath...finished.");
                throw new ArgumentNullException("wmiCredentials");
            }

            using (WmiRegistry wmiReg = new WmiRegistry())
            {
                wmiReg.Connect(wmiCredentials);
                string path = wmiReg.GetStringValue(Microsoft.Win32.RegistryHive.LocalMachine, @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList", "ProfilesDirectory", string.Empty);
                if (string.IsNullOrEmpty(path))
                {
                    string errorMessage = string.Format("The Windows Profiles Directory is null or empty.");
                    logger.Error(errorMessage);
                    logger.Trace("GetWindowsProfilesPath...finished.");
                    throw new Exception(errorMessage);
                }
                logger.Info("WindowsProfilesDirectory: '{0}'", path);
                logger.Trace("GetWindowsProfilesPath...finished.");
                return path;
            }
        }

        /// <summary>
        /// Gets the cert name from cert subject.
        /// </summary>
        /// <param name="certificateSubject">The certificate subject.</param>
        /// <returns>The cert name from cert subject.</returns>
        public static string GetCertNameFromCertSubject(string certificateSubject)
        {
            // Returns the text after the first "CN=" up to the next comma, or to the end of the
            // string. Examples: "CN=Host, O=Org" gives "Host", and "O=Org, CN=Host" also gives
            // "Host". No trimming is done, and a CN value containing an escaped comma is cut at
            // that comma. An empty subject or one without "CN=" throws.
            logger.Trace("GetCertNameFromCertSubject...");
            if (string.IsNullOrEmpty(certificateSubject))
            {
                logger.Error("The parameter 'certificateSubject' is null or empty.");
                throw new ArgumentNullException("certificateSubject");
            }

            string CN = "CN=";
            int startIndex = certificateSubject.IndexOf(CN);
            if (startIndex == -1)
            {
                string errorMessage = string.Format("The certificate subject '{0}' does not contain the value '{1}'.", certificateSubject, CN);
                logger.Error(errorMessage);
                throw new FormatException(errorMessage);
            }
            // Moves past the three characters of "CN=" so the result starts with the name itself.
            startIndex += CN.Length;

            certificateSubject = certificateSubject.Substring(startIndex);
            string delimiter = ",";
            string retval;
            // The comma search runs on the shortened string, so commas before the CN part do not
            // count.
            int endIndex = certificateSubject.IndexOf(delimiter);
            if (endIndex == -1)
            {
                retval = certificateSubject;
            }
            else
            {
                retval = certificateSubject.Substring(0, endIndex);
            }
            logger.Trace("GetCertNameFromCertSubject...finished.");
            return retval;
        }
    }
}
