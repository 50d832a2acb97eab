//
// TPLocal.cs: Implementation of the TPLocal class.
//
using System;
using System.IO;
using System.Configuration;
using System.Diagnostics;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using System.Threading;
using System.Globalization;
using Microsoft.Win32;

using DalroTo.Common.Logging;

namespace DalroTo.Common.Localization {
    /// <summary>
    /// This class manages the language being used by the product.
    /// </summary>
    public class TPLocal
    {
        /// <summary>
        /// Registry key that contains the language configuration value.
        /// </summary>
        protected static string DalroToKeyName = @"SOFTWARE\DalroTo";

        /// <summary>
        /// Name of the value in registry DalroToKeyName that contains the language configuration of the TP products.
        /// </summary>
        protected static string DalroToLangValName = "Lang";

        /// <summary>
        /// File extension for configuration files.
        /// </summary>
        protected static string ConfigFileExtension = ".config";

        /// <summary>
        /// Name of the config file entry that contains the language configuration of the TP product.
        /// </summary>
        protected static string ConfigNameLanguage = "Language";

        /// <summary>
        /// Initializes the UI-culture used by the product using a registry language configuration or a config file language configuration.
        /// 
        /// If none of the configurations listed above exists the current UI-culture is not changed.
        /// </summary>
        /// <param name="skipModuleConfig">
        /// If set the language configuration of the product (product registry keys or product binary config files) is skipped.
        /// If not set the configuration looked up in the following order:
        /// 
        /// - Product configuration in registry -> [HKCU]\Software\DalroTo\[product name], value Lang
        /// - Global configuration in registry -> [HKCU]\Software\DalroTo, value Lang
        /// - Product configuration in registry -> [HKLM]\Software\DalroTo\[product name], value Lang
        /// - Global configuration in registry -> [HKLM]\Software\DalroTo, value Lang
        /// - Product configuration in config file -> [product name].config, config file entry Language
        /// - Product configuration in config file -> [product name].[extension].config, config file entry Language
        /// </param>
        public static void SetCurrentUICulture(bool skipModuleConfig) {
            // GetCallingAssembly gives the assembly that called this method. Its file name selects
            // the product specific registry key and config files.
            string configLanguageName = GetLangConfig(skipModuleConfig, Assembly.GetCallingAssembly().Location);

            // If no language is configured, the thread keeps whatever UI culture it already had.
            if (String.IsNullOrEmpty(configLanguageName)) {
                DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPLocal.cpp", 41, "No language configured -> fall back to default.");
                return;
            }
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPLocal.cpp", 45, "Language '{0}' configured.", configLanguageName);

            // Enumerate available cultures for the ones wit a ThreeLetterWindowsLanguageName camparable with the langName.
            CultureInfo[] availableInstalledWin32Cultures = CultureInfo.GetCultures(CultureTypes.InstalledWin32Cultures);
            // Matching uses ThreeLetterWindowsLanguageName, ignoring case, for example "ENU" or
            // "enu". The first installed culture that matches wins, even if several share the
            // name.
            for (int c = 0; c < availableInstalledWin32Cultures.Length; c++) {
                CultureInfo cultureInfoCurrent = availableInstalledWin32Cultures[c];

                if (String.Compare(cultureInfoCurrent.ThreeLetterWindowsLanguageName, configLanguageName, true) == 0) {
                    // Found available UI-culture for searched configuration.
                    Thread.CurrentThread.CurrentUICulture = cultureInfoCurrent;
                    return;
                }
            }
            // An unknown name only gets logged, and the current UI culture stays unchanged.
            DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "TPLocal.cpp", 56, "Requested language '{0}' not supported by the system.", configLanguageName);
        }

        /// <summary>
        /// Reads the currently configured language from registry or config file.
        /// </summary>
        /// <param name="skipModuleConfig">
        /// If set the language configuration of the product (product registry keys or product binary config files) is skipped.
        /// See 'SetCurrentUICulture' for the lookup order.
        /// </param>
        /// <param name="callingAssembly">
        /// Path of the binary of the calling assembly.
        /// </param>
        /// <returns>
        /// Name of the configured language - three letter windows language name e.g. ENU.
        /// The caller has to check given name if the configured laguage is included in the language package!
        /// </returns>
        protected static string GetLangConfig(bool skipModuleConfig, string callingAssembly) {
            // Read config from registry.
            string assemblyPath;
            string binaryName;
            string extension = String.Empty;

            // Get binary name (without extension)
            assemblyPath = binaryName = callingAssembly;
            // A path without a directory separator yields no language at all. Even the global
            // registry keys are not read in that case.
            int startIndex = binaryName.LastIndexOf(Path.DirectorySeparatorChar);
            if(startIndex < 0) {
                return null;
            }
            int extensionCharPosition = assemblyPath.LastIndexOf('.');
            // A dot before the last directory separator belongs to a folder name, so the name then
            // counts as having no extension. For example, C:\App\Tool.exe gives the name "Tool" and
            // the extension ".exe", while C:\A.b\Tool gives the name "Tool" and an empty extension.
            if(extensionCharPosition < 0 || extensionCharPosition < startIndex) {
                extensionCharPosition = assemblyPath.Length;
            } else {
                extension = assemblyPath.Substring(extensionCharPosition);           
            }
                        
            // Extract the binary name.
            binaryName = binaryName.Substring(startIndex + 1, extensionCharPosition - (startIndex + 1));

            // The array index is the lookup priority: 0 is the per-user product key, 1 per-user
            // global, 2 per-machine product and 3 per-machine global. Slots 0 and 2 stay null when
            // the product configuration is skipped.
            RegistryKey[] regKeyArray = new RegistryKey[4];
            if(skipModuleConfig == false) {
                regKeyArray[0] = Registry.CurrentUser.OpenSubKey(DalroToKeyName + @"\" + binaryName);
                regKeyArray[2] = Registry.LocalMachine.OpenSubKey(DalroToKeyName + @"\" + binaryName);
            }
            regKeyArray[1] = Registry.CurrentUser.OpenSubKey(DalroToKeyName);
            regKeyArray[3] = Registry.LocalMachine.OpenSubKey(DalroToKeyName);

            try {
                // The first non-empty Lang value wins, so a per-user setting overrides a
                // per-machine one. A Lang value that is not a string makes the cast throw, and the
                // finally block still closes the keys.
                for (int i = 0; i < regKeyArray.Length; i++) {
                    if(regKeyArray[i] != null) {
                        // Read the configured language.
                        string configLanguageName = (string) regKeyArray[i].GetValue(DalroToLangValName);
                        if(String.IsNullOrEmpty(configLanguageName) == false) {
                            return configLanguageName;
                        }
                    }
                }

                // Config files are only consulted when no registry key has supplied a language.
                if(skipModuleConfig == false) {
                    // Read config from config file.
                    // Remark: Specific configuration is the following:
                    //
                    //      'DalroToRMConsole.exe.config': 'DalroToRMConsole.exe'
                    //
                    // First we check the config file named after the binary without its extension.
                    string configFilePath = callingAssembly.Substring(0, startIndex + 1) + binaryName;
                    // For C:\App\Tool.exe, the first file tried is C:\App\Tool.config and the
                    // second is C:\App\Tool.exe.config.
                    string configFile = configFilePath + ConfigFileExtension;

                    string result = GetLangFromConfigFile(configFile);
                    if(String.IsNullOrEmpty(result) == false) {
                        return result;
                    }

                    // Check if we need here to check another config file (if we can not find some corrent configuration)!
                    if(extension.Length > 0) {
                        // Do a second check with declaration of extension.
                        configFile = configFilePath + extension + ConfigFileExtension;
                        result = GetLangFromConfigFile(configFile);
                        if(String.IsNullOrEmpty(result) == false) {
                            return result;
                        }
                    }
                }
            } finally {
            // Every key that was opened gets closed, including on the early returns above.
            for(int i = 0; i < regKeyArray.Length; i++) {
                if (regKeyArray[i] != null) { 
                        regKeyArray[i].Close();
                    }
                }
            }

            // No language configuration available!
            return null;
        }

        /// <summary>
        /// Checks if the language configuration contains the language configuration (see 'ConfigNameLanguage').
        /// If the value exists the value is returned to the caller, otherwise the function returns 'null'.
        /// </summary>
        /// <param name="configFile">Configuration file to process.</param>
        /// <returns>
        /// Is found the name of the laguage otherwise null.
        /// The caller has to check given name if the configured laguage is included in the language package!
        /// </returns>
        protected static string GetLangFromConfigFile(string configFile) {
            // A null or empty path reads nothing and is not an error.
            if (String.IsNullOrEmpty(configFile)) {
                return null;
            }

            // Check if the configuration file contains the 'Language' configuration.
            try {
                ExeConfigurationFileMap fileMap = new ExeConfigurationFileMap();
                fileMap.ExeConfigFilename = configFile;
                
                // Open config file.
                // OpenMappedExeConfiguration loads the given file as if it were the exe
                // configuration. Load errors land in the catch below.
                Configuration config = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None);
                if(config == null) {
                    return null;
                }

                // Only declared section groups are searched, and inside them only
                // ClientSettingsSection entries, as used by applicationSettings and userSettings.
                // The first setting named Language, ignoring case, wins.
                foreach (ConfigurationSectionGroup section in config.SectionGroups) {
                    if (section.IsDeclared == false) {
                        continue;
                    }
                    foreach (ConfigurationSection sectionSetting in section.Sections) {
                        ClientSettingsSection clientSection = sectionSetting as ClientSettingsSection;
                        if(clientSection == null) {
                            continue;
                        }
                        foreach (SettingElement setting in clientSection.Settings) {
                            if(String.Compare(setting.Name, ConfigNameLanguage, true) == 0) {
                                string configLanguageName = setting.Value.ValueXml.InnerText;
                                DbgLog.GetInstance().Log(DbgLog.LogLevel.Trace, "TPLocal.cpp", 170, "Found language configuration '{0}' in configuration file '{1}'.", configLanguageName, configFile);
                                return configLanguageName; // that's it
                            }
                        }
                    }
                }
            } catch (Exception exp) {
                // Parse errors are logged and swallowed so the caller can go on to the next
                // candidate file. For the caller this looks the same as no setting.
                DbgLog.GetInstance().Log(DbgLog.LogLevel.Error, "TPLocal.cpp", 179, "Error '{0}' occurred while parsing config file '{1}'.", exp.Message, configFile);
            }

            // No configuration available.
            return null;
        }
    }
}
