/*
 * Runs when the assembly is installed as an MMC snap-in. It reads the GUID from the
 * SnapInSettingsAttribute of the PPSnapIn class and writes the snap-in's localized description, a
 * flag that hides the actions pane, and the assembly version under the MMC SnapIns key. It then
 * creates the vendor registry keys under HKLM\Software\Dalroto if they are missing.
 */
using System;
using System.Collections;
using System.Management;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using System.ComponentModel;
using Microsoft.ManagementConsole;
using System.Runtime.InteropServices;
using DalroTo.Common.Localization;
using System.Security.AccessControl;
using Microsoft.Win32;

namespace DalroTo.VelmeBex.EVTANEX
{
   [RunInstaller(true)]
   public class InstallUtilSupport : SnapInInstaller
   {
      // Called after the snap in that's being installed is installed.
      protected override void OnAfterInstall(IDictionary savedState)
      {
         // The type is looked up by its full name as a string, so renaming or moving PPSnapIn
         // makes this return null and the install step fails.
         Type type = Assembly.GetExecutingAssembly().GetType("DalroTo.VelmeBex.EVTANEX.PPSnapIn");
         SnapInSettingsAttribute attribute = (SnapInSettingsAttribute)type.GetCustomAttributes(typeof(SnapInSettingsAttribute), false)[0];
         Guid id = attribute.Guid;
         string guid = id.ToString();

         // Localization is set up before GetString is called, so the description is read in the
         // current UI culture.
         TPLocal.SetCurrentUICulture(false);
         LocalizedResources.Initialize("DalroTo.VelmeBex.EVTANEX.Localization");


         // Registry.SetValue creates the FX:{guid} key if it does not exist yet.
         Registry.SetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\MMC\\SnapIns\\FX:{" + guid + "}",
             "Description", LocalizedResources.GetString("MMCModulDescription"), RegistryValueKind.String);

         Registry.SetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\MMC\\SnapIns\\FX:{" + guid + "}",
             "SuppressActionsPane", "1", RegistryValueKind.String);

         string version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
         Registry.SetValue("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\MMC\\SnapIns\\FX:{" + guid + "}",
            "Version", version, RegistryValueKind.String);

         // Each key is only opened to test whether it exists; the opened and created keys are not
         // used afterwards.
         RegistryKey dalroto = Registry.LocalMachine.OpenSubKey("Software\\Dalroto");
         if (dalroto == null)
            Registry.LocalMachine.CreateSubKey("Software\\Dalroto");

         RegistryKey tppppmmc = Registry.LocalMachine.OpenSubKey("Software\\Dalroto\\EVTANEX");
         if (tppppmmc == null)
            Registry.LocalMachine.CreateSubKey("Software\\Dalroto\\EVTANEX");

         RegistryKey tpfmext = Registry.LocalMachine.OpenSubKey("Software\\Dalroto\\TPFMExt");
         if (tpfmext == null)
            Registry.LocalMachine.CreateSubKey("Software\\Dalroto\\TPFMExt");

         RegistryKey tpfmsisapi = Registry.LocalMachine.OpenSubKey("Software\\Dalroto\\TPFMSISAPIExtension");
         if (tpfmsisapi == null)
            Registry.LocalMachine.CreateSubKey("Software\\Dalroto\\TPFMSISAPIExtension");

         RegistryKey tpfmsmon = Registry.LocalMachine.OpenSubKey("Software\\Dalroto\\TPFMSMon");
         if (tpfmsmon == null)
            Registry.LocalMachine.CreateSubKey("Software\\Dalroto\\TPFMSMon");

         RegistryKey tpview = Registry.LocalMachine.OpenSubKey("Software\\Dalroto\\TPView");
         if (tpview == null)
            Registry.LocalMachine.CreateSubKey("Software\\Dalroto\\TPView");
      }
   }
}
