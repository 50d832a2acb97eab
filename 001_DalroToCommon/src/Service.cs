/*
 * Queries and controls Windows services through three channels: WMI queries on Win32_Service,
 * ServiceController objects, and the service's key under HKLM\SYSTEM\CurrentControlSet\Services.
 * Most operations first call CheckExist, which runs a WQL query; the overload without credentials
 * uses a default-constructed WmiCredentials. Methods that take credentials and need a
 * ServiceController get it from GetServiceController, which begins impersonation, so those methods
 * dispose the controller and undo impersonation in their finally block. Restart combines
 * GetActiveDependencies, Stop and Start, and the dependency methods read or rewrite the
 * DependOnService multi-string value. Failures are mostly logged and reported as false, an empty
 * string or an empty list, though a few methods throw.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.ServiceProcess;
using System.Management;
using System.Threading;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Timers;
using System.Security.Permissions;

namespace DalroTo.Common
{
  /// <summary>
  /// Holds no state besides the shared logger, so each method can be called on its own; whoever
  /// calls GetServiceController directly owns both the returned controller and the impersonation it
  /// begins.
  /// </summary>
  public static class Service
  {
    /// <summary>
    /// Reads ImagePath straight from the local registry, after the credential-less CheckExist
    /// confirms the service. Returns an empty string for an empty name, a service that does not
    /// exist, or any exception while reading.
    /// </summary>
    public static string GetImagePathFromRegistry(string serviceName)
    {
      logger.Trace("GetImagePathFromRegistry...");

      if (string.IsNullOrEmpty(serviceName))
      {
        logger.Error("The input parameter 'serviceName' is null or empty.");
        logger.Trace("GetImagePathFromRegistry...finished.");
        return string.Empty;
      }

      if (!CheckExist(serviceName))
      {
        logger.Trace("GetImagePathFromRegistry...finished.");
        return string.Empty;
      }

      RegistryKey regKey = null;
      // For serviceName 'Spooler' this gives SYSTEM\CurrentControlSet\Services\Spooler, opened
      // below under HKLM.
      string key = string.Format("SYSTEM\\CurrentControlSet\\Services\\{0}", serviceName);

      try
      {
        regKey = RegistryHelper.OpenRegistryKey(Registry.LocalMachine, key, RegistryKeyPermissionCheck.ReadSubTree);
        string imagePath = RegistryHelper.GetValueData(regKey, "ImagePath", string.Empty);
        logger.Info("Service image path of '{0}'is: '{1}'", serviceName, imagePath);
        // Trim strips backslashes and double quotes only at the two ends: '"C:\App\app.exe"'
        // becomes C:\App\app.exe, but in '"C:\App\app.exe" -run' only the leading quote goes,
        // because the string ends in argument text.
        return imagePath.Trim(new char[] { '\\', '\"' });
      }
      catch (Exception ex)
      {
        logger.Error(ex);
        return string.Empty;
      }
      finally
      {
        // regKey is still null if opening threw, so the check prevents calling Close on null; this
        // finally also runs after the successful return.
        if (regKey != null)
          regKey.Close();
        logger.Trace("GetImagePathFromRegistry...finished.");
      }
    }

    /// <summary>
    /// Queries Win32_Service over WMI with the caller's credentials, unlike the registry variant.
    /// Null credentials or an empty name throw ArgumentNullException instead of returning empty,
    /// and exceptions from the query also reach the caller; only the collection is cleaned up here.
    /// </summary>
    public static string GetImagePath(WmiCredentials wmiCredentials, string serviceName)
    {
      logger.Trace("GetImagePath...");
      ManagementObjectCollection serviceCol = null;
      
      try
      {
        if (wmiCredentials == null)
        {
          logger.Error("The parameter 'wmiCredentials' is null.");
          throw new ArgumentNullException("wmiCredentials");
        }
        
        if (string.IsNullOrEmpty(serviceName))
        {
          logger.Error("The parameter 'serviceName' is null or empty.");
          throw new ArgumentNullException("serviceName");
        }

        // The name passes through EscapeValueForWqlWhere before it is placed between the single
        // quotes of the WQL string literal.
        string query = string.Format(@"SELECT * FROM Win32_Service WHERE Name = '{0}'",
          WmiHelper.EscapeValueForWqlWhere(serviceName));

        serviceCol = WmiHelper.GetManagementObjectCollection(wmiCredentials, @"root\cimv2", query);

        if (!WmiHelper.ValidateManagementCollection(serviceCol))
        {
          logger.Error("The management collection object is not valid.");
          return string.Empty;
        }

        string imagePath = string.Empty;
        // Service names are unique, so at most one object is expected; the loop reads PathName
        // from the first one and stops. The value is returned as WMI gives it, without the quote
        // trimming done in GetImagePathFromRegistry.
        foreach (ManagementObject serviceObj in serviceCol)
        {
          imagePath = WmiHelper.GetProperty(serviceObj, "PathName", string.Empty);
          break;
        }

        logger.Info("Image path: '{0}'", imagePath);
        return imagePath;
      }
      finally
      {
        if (serviceCol != null)
          serviceCol.Dispose();

        logger.Trace("GetImagePath...finished.");
      }
    }

    /// <summary>
    /// Get the service controller status
    /// </summary>
    public static ServiceControllerStatus GetControllerStatus(string serviceName)
    {
      // ContinuePending is used as the result both when the service does not exist and when
      // reading the status throws, so a caller that gets it must allow for either case besides a
      // real resume.
      logger.Trace("GetControllerStatus...");

      if (!CheckExist(serviceName))
      {
        logger.Trace("GetControllerStatus...finished.");
        return ServiceControllerStatus.ContinuePending;
      }

      ServiceController controller = null;

      try
      {
        // Created without a machine name, so the status is read from the local machine.
        controller = new ServiceController(serviceName);
        ServiceControllerStatus controllerStatus = controller.Status;
        logger.Info("Service '{0}' has the status: '{1}'", serviceName, controllerStatus);
        return controllerStatus;
      }
      catch (Exception ex)
      {
        logger.Error(ex);
        return ServiceControllerStatus.ContinuePending;
      }
      finally
      {
        if (controller != null)
          controller.Dispose();
        logger.Trace("GetControllerStatus...finished.");
      }
    }

    /// <summary>
    /// Stop a service
    /// </summary>
    public static bool Stop(WmiCredentials wmiCredentials, string serviceName)
    {
      // Returns true when the service ends up Stopped, including when it already was; returns
      // false when the service does not exist, the stop does not finish within 30 seconds, or
      // anything throws.
      logger.Trace("Stop...");
      ServiceController controller = null;
      try
      {
        // Null credentials, an empty name and a service that does not exist all yield false here,
        // before any controller is created.
        if (!CheckExist(wmiCredentials, serviceName))
          return false;

        TimeSpan timeout_30_sec = new TimeSpan(0, 0, 0, 30);
        controller = GetServiceController(wmiCredentials, serviceName);

        if (controller.Status != ServiceControllerStatus.Stopped)
        {
          // If a stop is already pending, Stop is not called again and the method only waits for
          // the same transition.
          if (controller.Status != ServiceControllerStatus.StopPending)
          {
            logger.Info("Stopping service '{0}'...", serviceName);
            // ServiceController.Stop also stops the services that depend on this one, which is why
            // Restart records the running dependents before it calls this method.
            controller.Stop();
          }
          else
          {
            logger.Info("Service '{0}' is already stopping...", serviceName);
          }

          try
          {
            logger.Info("Waiting for service '{0}' to be stopped... max {1} seconds...",
              serviceName, timeout_30_sec.TotalSeconds);
            // WaitForStatus throws System.ServiceProcess.TimeoutException rather than
            // System.TimeoutException, so the catch names the full type; after 30 seconds without
            // reaching Stopped the method returns false.
            controller.WaitForStatus(ServiceControllerStatus.Stopped, timeout_30_sec);
          }
          catch (System.ServiceProcess.TimeoutException)
          {
            logger.Error("Service '{0}' could not be stopped within the timeout of {1} seconds.",
                serviceName, timeout_30_sec.TotalSeconds);
            return false;
          }

          // The status is checked again after the wait returns, and anything other than Stopped
          // counts as failure.
          if (controller.Status != ServiceControllerStatus.Stopped)
          {
            logger.Error("Service '{0}' could not be stopped.", serviceName);
            return false;
          }
          else
          {
            logger.Info("Service '{0}' stopped.", serviceName);
          }
        }
        else
        {
          logger.Info("Service '{0}' already stopped.", serviceName);
        }

        return true;
      }
      catch (Exception ex)
      {
        logger.Error(ex);
        return false;
      }
      finally
      {
        // Disposal and undoing impersonation run on every exit path, including the early return
        // for a service that does not exist.
        if (controller != null)
          controller.Dispose();

        if (wmiCredentials != null)
          wmiCredentials.UndoImpersonateUserIfNeeded();

        logger.Trace("Stop...finished.");
      }
    }

    /// <summary>
    /// Wait for the given status
    /// </summary>
    public static bool WaitForStatus(string serviceName, ServiceControllerStatus status)
    {
      // Waits up to 30 seconds on the local machine for the requested status, and returns at once
      // when the service already has it. Returns false for a service that does not exist or a
      // timeout; other exceptions from creating the controller or waiting are not caught and reach
      // the caller.
      logger.Trace("WaitForStatus...");
      if (!CheckExist(serviceName))
      {
        logger.Trace("WaitForStatus...finished.");
        return false;
      }

      TimeSpan timeout_30_sec = new TimeSpan(0, 0, 0, 30);
      ServiceController controller = null;

      try
      {
        controller = new ServiceController(serviceName);
        controller.WaitForStatus(status, timeout_30_sec);
        return true;
      }
      catch (System.ServiceProcess.TimeoutException)
      {
        logger.Error("Status not reached within time span.");
        return false;
      }
      finally
      {
        if (controller != null)
          controller.Dispose();

        logger.Trace("WaitForStatus...finished.");
      }
    }

    /// <summary>
    /// Restart a service
    /// </summary>
    public static bool Restart(WmiCredentials wmiCredentials, string serviceName)
    {
      // Stops the service, starts it again with up to two attempts, then restarts every dependent
      // that was active beforehand. Returns false when the stop fails or neither start attempt
      // succeeds; exceptions outside Stop and Start are not caught here.
      logger.Trace("Restart...");

      try
      {
        List<string> dependencies;
        // The active dependents must be captured before Stop, because stopping this service stops
        // them too and they would no longer show as Running or StartPending. The boolean result is
        // ignored; on failure the out list is just empty and no dependents are restarted.
        GetActiveDependencies(wmiCredentials, serviceName, out dependencies);

        if (!Stop(wmiCredentials, serviceName))
        {
          return false;
        }

        int waitTime;
        bool started = false;
        // The loop runs for i = 1 and i = 2, so Start is tried at most twice: first after a 100 ms
        // pause, then, if that failed, after 1000 ms more. Since each Start can wait 30 s, the
        // worst case is about 100 + 30000 + 1000 + 30000 ms.
        for (int i = 1; i < 3; i++)
        {
          if (i > 1)
            waitTime = 1000;
          else
            waitTime = 100;

          logger.Info("Waiting to give the process of the service '{0}' a chance to terminate... {1} milliseconds...",
            serviceName, waitTime);
          try
          {
            Thread.Sleep(waitTime);
          }
          catch (Exception ex)
          {
            logger.Error(ex);
            return false;
          }

          if (Start(wmiCredentials, serviceName))
          {
            started = true;
            break;
          }
        }

        if (!started)
          return false;

        // Each recorded dependent goes through Restart in list order; their results are not
        // checked, so the return value reflects only this service.
        foreach (string serviceDependency in dependencies)
          Restart(wmiCredentials, serviceDependency);

        return true;
      }
      finally
      {
        logger.Trace("Restart...finished.");
      }
    }

    /// <summary>
    /// List of service which are dependend with this service
    /// </summary>
    public static bool GetActiveDependencies(
      WmiCredentials wmiCredentials,
      string serviceName,
      out List<string> dependencies)
    {
      logger.Trace("GetActiveDependencies...");
      // Assigned before any check, so the out list is never null, even when the method returns
      // false.
      dependencies = new List<string>();
      ServiceController controller = null;

      try
      {
        if (!CheckExist(wmiCredentials, serviceName))
        {
          return false;
        }

        controller = GetServiceController(wmiCredentials, serviceName);

        // Only Running or StartPending dependents are kept; stopped or paused ones are logged and
        // left out, so Restart later starts only services that were active before.
        foreach (ServiceController svc in controller.DependentServices)
        {
          if (svc.Status == ServiceControllerStatus.Running || svc.Status == ServiceControllerStatus.StartPending)
          {
            logger.Info("Add service '{0}' to the list of active dependencies.", svc.ServiceName);
            dependencies.Add(svc.ServiceName);
          }
          else
          {
            logger.Info("Service '{0}' is not running and will not be added to the list of active dependencies.", svc.ServiceName);
          }
        }

        logger.Info("{0} active dependencies found.", dependencies.Count);
        return true;
      }
      catch (Exception ex)
      {
        logger.Error(ex);
        return false;
      }
      finally
      {
        if (controller != null)
          controller.Dispose();

        if (wmiCredentials != null)
          wmiCredentials.UndoImpersonateUserIfNeeded();

        logger.Trace("GetActiveDependencies...finished.");
      }
    }

    /// <summary>
    /// Configre a service
    /// </summary>
    public static bool Configure(
      WmiCredentials wmiCredentials,
      string serviceName,
      string method,
      string param1,
      string param2)
    {
      // Invokes a named Win32_Service method with one input parameter on every object matched by
      // the query, for example method 'ChangeStartMode', param1 'StartMode', param2 'Manual', then
      // writes each object back with Put. All five arguments are required; any null or empty one
      // returns false before WMI is contacted.
      logger.Trace("Configure...");

      if (wmiCredentials == null)
      {
        logger.Error("The parameter 'wmiCredentials' is null.");
        logger.Trace("Configure...finished.");
        return false;
      }
      
      if (String.IsNullOrEmpty(serviceName))
      {
        logger.Error("The parameter 'serviceName' is null or empty.");
        logger.Trace("Configure...finished.");
        return false;
      }

      if (String.IsNullOrEmpty(method))
      {
        logger.Error("The parameter 'method' is null or empty.");
        logger.Trace("Configure...finished.");
        return false;
      }

      if (string.IsNullOrEmpty(param1))
      {
        logger.Error("The parameter 'param1' is null or empty.");
        logger.Trace("Configure...finished.");
        return false;
      }

      if (string.IsNullOrEmpty(param2))
      {
        logger.Error("The parameter 'param2' is null or empty.");
        logger.Trace("Configure...finished.");
        return false;
      }

      string query = string.Format(@"SELECT * FROM Win32_Service WHERE Name= '{0}'",
        WmiHelper.EscapeValueForWqlWhere(serviceName));

      // The scope is built first and passed to the collection query; neither step is inside a try,
      // so an exception from them reaches the caller.
      ManagementScope scope = WmiHelper.GetScope(wmiCredentials, @"root\cimv2");

      ManagementObjectCollection managementObjectCollection =
        WmiHelper.GetManagementObjectCollection(scope, query);

      if (!WmiHelper.ValidateManagementCollection(managementObjectCollection))
      {
        logger.Error("The management collection object is not valid.");
        logger.Trace("Configure...finished.");
        if (managementObjectCollection != null)
          managementObjectCollection.Dispose();
        return false;
      }

      bool result = true;
      // result starts true and only ever turns false; one failing object does not stop the rest
      // from being processed.
      foreach (ManagementObject managementObject in managementObjectCollection)
      {
        ManagementBaseObject inParams = null;

        try
        {
          inParams = managementObject.GetMethodParameters(method);
          // The value is passed as a string; WMI must be able to convert it to the parameter's
          // declared type, or the call throws, this object is skipped and false is returned.
          inParams.SetPropertyValue(param1, param2);
          // InvokeMethod returns the output parameters, whose returnValue holds the WMI method's
          // code; 0 means success and any other value is logged and marks the call as failed.
          // Convert.ToUInt32 accepts whichever numeric type the value is boxed as.
          uint returnValue = Convert.ToUInt32(managementObject.InvokeMethod(method, inParams, null).GetPropertyValue("returnValue"));
          if (returnValue != 0)
          {
            logger.Error("Method '{0}' of service '{1}' failed. WMI Return Code: {2}", method, serviceName, returnValue);
            result = false;
          }
        }
        catch (Exception ex)
        {
          logger.Error(ex);
          result = false;
          if (inParams != null)
            inParams.Dispose();
          // The parameters are disposed here and continue skips Put for this object, because the
          // finally below belongs only to the Put block.
          continue;
        }

        try
        {
          // A failing Put is logged but leaves result unchanged, so true reflects the method calls
          // and not the write-back.
          managementObject.Put();
        }
        catch (Exception ex)
        {
          logger.Error(ex);
        }
        finally
        {
          // inParams cannot be null here, since this point is reached only when
          // GetMethodParameters and the calls on its result did not throw.
          inParams.Dispose();
        }
      }

      managementObjectCollection.Dispose();
      logger.Trace("Configure...finished.");
      return result;
    }

    /// <summary>
    /// Set Logon account for service
    /// </summary>
    public static void SetLogonAccount(string serviceName, string userName, string password)
    {
      // Changes the account a local service runs under through Win32_Service.Change, passing only
      // StartName and StartPassword; a null password is sent as an empty string. Every failure is
      // reported by throwing: ArgumentNullException for an empty service or user name, and
      // Exception carrying the logged message for null WMI results or a non-zero return code.
      logger.Trace("SetLogonAccount...");
      if (String.IsNullOrEmpty(serviceName))
      {
        logger.Error("The parameter 'serviceName' is null or empty.");
        logger.Trace("SetLogonAccount...finished.");
        throw new ArgumentNullException("serviceName");
      }
      if (String.IsNullOrEmpty(userName))
      {
        logger.Error("The parameter 'userName' is null or empty.");
        logger.Trace("SetLogonAccount...finished.");
        throw new ArgumentNullException("userName");
      }

      if (password == null)
        password = String.Empty;

      ManagementObject managementObject = null;
      ManagementBaseObject inParams = null;
      ManagementBaseObject outParams = null;

      try
      {
        string path = string.Format("Win32_Service.Name='{0}'", serviceName);
        logger.Info("Create management object for path '{0}'.", path);
        // The path names no server or namespace, so the object is bound on the local machine in
        // ManagementPath's default namespace.
        managementObject = new ManagementObject(path);

        const string method = "Change";

        logger.Info("Get method parameters for method '{0}'.", method);
        inParams = managementObject.GetMethodParameters(method);

        if (inParams == null)
        {
          string message = string.Format("The method parameters for method '{0}' are null.", method);
          logger.Error(message);
          logger.Trace("SetLogonAccount...finished.");
          throw new Exception(message);
        }

        inParams["StartName"] = userName;
        inParams["StartPassword"] = password;

        logger.Info("Set method parameter StartName to '{0}'.", userName);
        inParams.SetPropertyValue("StartName", userName);
        logger.Info("Set method parameter StartPassword.");
        inParams.SetPropertyValue("StartPassword", password);

        logger.Info("Invoke method '{0}' with parameters.", method);
        outParams = managementObject.InvokeMethod(method, inParams, null);

        if (outParams == null)
        {
          string message = string.Format("The output parameters for method '{0}' are null.", method);
          logger.Error(message);
          logger.Trace("SetLogonAccount...finished.");
          throw new Exception(message);
        }

        object oReturnValue = outParams.GetPropertyValue("returnValue");
        if (oReturnValue == null)
        {
          string message = string.Format("The return value object of method '{0}' is null.", method);
          logger.Error(message);
          logger.Trace("SetLogonAccount...finished.");
          throw new Exception(message);
        }

        // The unboxing cast requires the value to be boxed exactly as uint; Change declares its
        // return value as uint32, which WMI boxes that way.
        uint returnValue = (uint)oReturnValue;
        if (returnValue != 0)
        {
          string message = string.Format("The log on account of service '{0}' could not be changed to '{1}'. WMI Return Code: {2}",
            serviceName, userName, returnValue);
          logger.Error(message);
          logger.Trace("SetLogonAccount...finished.");
          throw new Exception(message);
        }

        logger.Info("Changed log on account of service '{0}' to '{1}'.", serviceName, userName);
        logger.Trace("SetLogonAccount...finished.");
      }
      finally
      {
        // The three objects are disposed in reverse order of creation on every path, including
        // after the exceptions thrown above.
        if (outParams != null)
          outParams.Dispose();

        if (inParams != null)
          inParams.Dispose();

        if (managementObject != null)
          managementObject.Dispose();
      }
    }

    /// <summary>
    /// Check whether service is running
    /// </summary>
    public static bool CheckRunning(WmiCredentials wmiCredentials, string serviceName)
    {
      // Only Running counts as running; StartPending, Paused and every other state return false,
      // as do null credentials, an empty name and any exception, such as reading the status of a
      // service that does not exist.
      logger.Trace("CheckRunning...");

      ServiceController controller = null;
      ServiceControllerStatus controllerStatus;

      try
      {
        if (wmiCredentials == null)
        {
          logger.Error("The parameter 'wmiCredentials' is null.");
          return false;
        }

        if (String.IsNullOrEmpty(serviceName))
        {
          logger.Error("The parameter 'serviceName' is null or empty.");
          return false;
        }

        controller = GetServiceController(wmiCredentials, serviceName);

        controllerStatus = controller.Status;

        if (controllerStatus == ServiceControllerStatus.Running)
        {
          logger.Info("Service '{0}' is running.", serviceName);
          return true;
        }

        logger.Info("Service '{0}' is not running. Status: '{1}'", serviceName, controllerStatus);
        return false;
      }
      catch (Exception ex)
      {
        logger.Error(ex);
        return false;
      }
      finally
      {
        if (controller != null)
          controller.Dispose();

        if (wmiCredentials != null)
          wmiCredentials.UndoImpersonateUserIfNeeded();

        logger.Trace("CheckRunning...finished.");
      }
    }

    /// <summary>
    /// Get controller of a service
    /// </summary>
    public static ServiceController GetServiceController(WmiCredentials wmiCredentials, string serviceName)
    {
      // The caller owns the returned controller and must dispose it, and must call
      // UndoImpersonateUserIfNeeded afterwards, because impersonation begun here stays in effect
      // after this method returns. Existence is not checked; callers run CheckExist first or catch
      // what reading Status throws.
      logger.Trace("GetServiceController...");

      try
      {
        if (wmiCredentials == null)
        {
          logger.Error("The parameter 'wmiCredentials' is null.");
          throw new ArgumentNullException("wmiCredentials");
        }

        // Impersonation begins before the controller is made, so the controller's later calls,
        // which happen before the caller undoes it, run as that user.
        wmiCredentials.ImpersonateUserIfNeeded();

        // An empty ServerName selects the local machine; otherwise the controller targets the
        // named computer.
        if (string.IsNullOrEmpty(wmiCredentials.ServerName))
        {
          logger.Info("Create service controller for service '{0}' on local machine.", serviceName);
          return new ServiceController(serviceName);
        }
        else
        {
          logger.Info("Create service controller for service '{0}' on '{1}'.", serviceName, wmiCredentials.ServerName);
          return new ServiceController(serviceName, wmiCredentials.ServerName);
        }
      }
      finally
      {
        logger.Trace("GetServiceController...finished.");
      }
    }

    /// <summary>
    /// Check whether service exist
    /// </summary>
    public static bool CheckExist(
      WmiCredentials wmiCredentials,
      string serviceName)
    {
      // Every failure, including an exception from an unreachable host or denied access, returns
      // false, so false means either that the service was not found or that the query could not be
      // run.
      logger.Trace("CheckExist...");

      ManagementObjectCollection serviceCol = null;
      try
      {
        if (wmiCredentials == null)
        {
          logger.Error("The parameter 'wmiCredentials' is null.");
          return false;
        }

        if (string.IsNullOrEmpty(serviceName))
        {
          logger.Error("The parameter 'serviceName' is null or empty.");
          return false;
        }

        string query = string.Format(@"SELECT * FROM Win32_Service WHERE Name = '{0}'",
          WmiHelper.EscapeValueForWqlWhere(serviceName));

        serviceCol = WmiHelper.GetManagementObjectCollection(wmiCredentials, @"root\cimv2", query);

        if (serviceCol == null)
        {
          logger.Error("The ManagementObjectCollection object is null.");
          return false;
        }

        // Reading Count runs and enumerates the query; one or more matches means the service
        // exists.
        logger.Info("{0} service(s) found.", serviceCol.Count);
        if (serviceCol.Count > 0)
        {
          logger.Info("Service '{0}' found.", serviceName);
          return true;
        }

        logger.Info("Service '{0}' not found.", serviceName);
        return false;
      }
      catch (Exception ex)
      {
        logger.Error(ex);
        return false;
      }
      finally
      {
        if (serviceCol != null)
          serviceCol.Dispose();

        logger.Trace("CheckExist...finished.");
      }
    }

    /// <summary>
    /// Check whether service exist
    /// </summary>
    public static bool CheckExist(string serviceName)
    {
      // Uses a default-constructed WmiCredentials; the methods calling this overload pair it with
      // local ServiceController or local registry access.
      return Service.CheckExist(new WmiCredentials(), serviceName);
    }

    /// <summary>
    /// Add dependency of a service
    /// </summary>
    public static bool AddDependencyWMI(string serviceName, string serviceDependency)
    {
      // Adds a dependency through Win32_Service.Change on the local machine. Change replaces the
      // whole ServiceDependencies list, so the current list is read from the registry through
      // ListDependencies and the new name is appended before the call. Returns true only when
      // Change reports 0.
      logger.Trace("AddDependencyWMI...");

      if (String.IsNullOrEmpty(serviceName))
      {
        logger.Error("The parameter 'serviceName' is null or empty.");
        logger.Trace("AddDependencyWMI...finished.");
        return false;
      }

      // An empty or null dependency is kept as an empty string and added to the list like any
      // other name.
      if (String.IsNullOrEmpty(serviceDependency))
      {
        serviceDependency = String.Empty;
      }

      string path = String.Format("Win32_Service.Name='{0}'", serviceName);
      // -1 stands for Change never being invoked or giving no output, so those cases and any
      // exception end in false along with a non-zero WMI code.
      int result = -1;

      ManagementObject managementObject = null;
      ManagementBaseObject inParams = null;
      ManagementBaseObject outParams = null;

      try
      {
        ManagementPath mPath = new ManagementPath(path);
        managementObject = new ManagementObject(mPath);

        inParams = managementObject.GetMethodParameters("Change");

        if (inParams != null)
        {
          List<string> dependencies = ListDependencies(serviceName);
          // If the dependency is already listed, Change is still invoked with the unchanged list,
          // and a 0 result still yields true.
          if (dependencies.Contains(serviceDependency))
            logger.Info("Service '{0}' already depends on '{1}'.", serviceName, serviceDependency);
          else
            dependencies.Add(serviceDependency);
          inParams["ServiceDependencies"] = dependencies.ToArray();
          outParams = managementObject.InvokeMethod("Change", inParams, null);
          if (outParams != null)
            result = Convert.ToInt32(outParams.GetPropertyValue("returnValue"));
        }
      }
      catch (Exception ex)
      {
        logger.Error(ex);
      }

      // Each disposal has its own try, so a failure disposing one object neither skips the others
      // nor changes the result computed above.
      try
      {
        if (outParams != null)
          outParams.Dispose();
      }
      catch (Exception ex)
      {
        logger.Error(ex);
      }

      try
      {
        if (inParams != null)
          inParams.Dispose();
      }
      catch (Exception ex)
      {
        logger.Error(ex);
      }

      try
      {
        if (managementObject != null)
          managementObject.Dispose();
      }
      catch (Exception ex)
      {
        logger.Error(ex);
      }

      if (result != 0)
      {
        logger.Error("Could not add Dependency for service: {0}", serviceName);
        logger.Trace("AddDependencyWMI...finished.");
        return false;
      }

      logger.Trace("AddDependencyWMI...finished.");
      return true;
    }

    /// <summary>
    /// Add dependency of a service
    /// </summary>
    public static bool AddDependency(string serviceName, string serviceDependency)
    {
      // Writes the dependency straight into the DependOnService multi-string value of the
      // service's registry key. For example ['RpcSs'] plus 'Tcpip' becomes ['RpcSs', 'Tcpip']; if
      // the name is already listed, the key is closed and true returned without writing.
      logger.Trace("AddDependency startet...");

      if (!CheckExist(serviceName))
      {
        logger.Trace("AddDependency...finished.");
        return false;
      }

      if (String.IsNullOrEmpty(serviceDependency))
      {
        serviceDependency = String.Empty;
      }

      string key = string.Format("SYSTEM\\CurrentControlSet\\Services\\{0}", serviceName);
      RegistryKey regKey = RegistryHelper.OpenRegistryKey(Registry.LocalMachine, key, RegistryKeyPermissionCheck.ReadWriteSubTree);
      
      List<string> depList;
      if (regKey != null)
      {
        // A missing value reads as an empty array, so adding the first dependency creates the
        // value.
        string[] dependencies = RegistryHelper.GetValueData(regKey, "DependOnService", new string[0]);

        try
        {
          depList = new List<string>(dependencies);

          if (depList.Contains(serviceDependency))
          {
            logger.Info("Service '{0}' already depends on '{1}'.", serviceName, serviceDependency);
            regKey.Close();
            return true;
          }

          depList.Add(serviceDependency);
        }
        catch (Exception ex)
        {
          logger.Error(ex);
          regKey.Close();
          return false;
        }
        finally
        {
          logger.Trace("AddDependency finished...");
        }
      }
      else
      {
        // When the key cannot be opened, it is created and a list holding only the new dependency
        // is written into it.
        logger.Info("RegKey not found: '{0}\\DependOnService'", key);
        depList = new List<string>();
        depList.Add(serviceDependency);
        regKey = RegistryHelper.CreateRegKey(Registry.LocalMachine, key, RegistryKeyPermissionCheck.ReadWriteSubTree);
      }

      // SetValueData and Close here are outside any try, so an exception while writing propagates
      // to the caller.
      RegistryHelper.SetValueData(regKey, "DependOnService", depList.ToArray(), RegistryValueKind.MultiString);
      regKey.Close();
      logger.Trace("AddDependency finished...");
      return true;
    }

    /// <summary>
    /// Remove dependency from a service
    /// </summary>
    public static bool RemoveDependency(string serviceName, string serviceDependency)
    {
      // Removes one name from DependOnService and writes the list back. When the name is not
      // listed, the unchanged list is still written and the result is true; false means the
      // service or its key does not exist, or reading or writing threw.
      logger.Trace("RemoveDependency startet...");

      if (!CheckExist(serviceName))
      {
        logger.Trace("RemoveDependency...finished.");
        return false;
      }

      if (String.IsNullOrEmpty(serviceDependency))
      {
        serviceDependency = String.Empty;
      }

      string key = string.Format("SYSTEM\\CurrentControlSet\\Services\\{0}", serviceName);
      RegistryKey regKey = RegistryHelper.OpenRegistryKey(Registry.LocalMachine, key, RegistryKeyPermissionCheck.ReadWriteSubTree);
      List<string> depList;

      if (regKey != null)
      {
        try
        {
          string[] dependencies = RegistryHelper.GetValueData(regKey, "DependOnService", new string[0]);
          depList = new List<string>(dependencies);

          if (depList.Contains(serviceDependency))
          {
            logger.Info("Dependency found.");
            // List.Remove drops only the first occurrence, so ['A', 'B', 'A'] minus 'A' gives
            // ['B', 'A'].
            depList.Remove(serviceDependency);
          }
        }
        catch (Exception ex)
        {
          logger.Error(ex);
          regKey.Close();
          logger.Trace("RemoveDependency...finished.");
          return false;
        }
      }
      else
      {
        logger.Info("RegKey not found: '{0}\\DependOnService'", key);
        logger.Trace("RemoveDependency...finished.");
        return false;
      }

      // depList is definitely assigned here because the catch and else branches both return.
      try
      {
        RegistryHelper.SetValueData(regKey, "DependOnService", depList.ToArray(), RegistryValueKind.MultiString);
        return true;
      }
      catch (Exception ex)
      {
        logger.Error(ex);
        return false;
      }
      finally
      {
        regKey.Close();
        logger.Trace("RemoveDependency...finished.");
      }
    }

    /// <summary>
    /// List services which are dependend with the service
    /// </summary>
    public static List<string> ListDependencies(string serviceName)
    {
      // Returns the services this one depends on, read from DependOnService in the local registry,
      // not the services that depend on it. Every failure, including a service, key or value that
      // does not exist, yields a new empty list, so callers such as AddDependencyWMI can add to
      // the result directly.
      logger.Trace("ListDependencies...");

      if (!CheckExist(serviceName))
      {
        logger.Trace("ListDependencies...finished.");
        return new List<string>();
      }

      string key = string.Format("SYSTEM\\CurrentControlSet\\Services\\{0}", serviceName);
      RegistryKey regKey = RegistryHelper.OpenRegistryKey(Registry.LocalMachine, key, RegistryKeyPermissionCheck.ReadWriteSubTree);

      if (regKey == null)
      {
        logger.Warning("RegKey not found: '{0}\\DependOnService'", key);
        logger.Trace("ListDependencies...finished.");
        return new List<string>();
      }

      try
      {
        string[] dependencies = RegistryHelper.GetValueData(regKey, "DependOnService", new string[0]);
        return new List<string>(dependencies);
      }
      catch (Exception ex)
      {
        logger.Error(ex);
        return new List<string>();
      }
      finally
      {
        regKey.Close();
        logger.Trace("ListDependencies...finished.");
      }
    }

    /// <summary>
    /// Start the service and wait for max 30 seconds.
    /// </summary>
    /// <returns>Returns true if the service can be started. Returns false if the service 
    /// fails to start or the wait time is too short.</returns>
    public static bool Start(WmiCredentials wmiCredentials, string serviceName)
    {
      // Mirrors Stop: returns true when the service reaches Running, whether it was started here,
      // was already starting or was already running, and false for a service that does not exist,
      // a 30-second timeout or any exception.
      logger.Trace("Start...");
      ServiceController controller = null;

      try
      {
        // check if service exist
        if (!CheckExist(wmiCredentials, serviceName))
        {
          return false;
        }

        // max. waiting time
        TimeSpan timeout_30_sec = new TimeSpan(0, 0, 0, 30);
        controller = GetServiceController(wmiCredentials, serviceName);

        if (controller.Status != ServiceControllerStatus.Running)
        {
          // When a start is already pending, Start is not called again, since
          // ServiceController.Start throws for a service that is not stopped; the method only
          // waits.
          if (controller.Status != ServiceControllerStatus.StartPending)
          {
            logger.Info("Starting service '{0}'...", serviceName);
            controller.Start();
          }
          else
          {
            logger.Info("Service '{0}' is already starting...", serviceName);
          }

          logger.Info("Waiting for service '{0}' to be started... max {1} seconds...", serviceName, timeout_30_sec.TotalSeconds);

          try
          {
            controller.WaitForStatus(ServiceControllerStatus.Running, timeout_30_sec);
          }
          catch (System.ServiceProcess.TimeoutException)
          {
            logger.Error("Service '{0}' could not be started within the timeout of {1} seconds.",
                serviceName, timeout_30_sec.TotalSeconds);
            return false;
          }

          if (controller.Status != ServiceControllerStatus.Running)
          {
            logger.Error("Service '{0}' could not be started.", serviceName);
            return false;
          }
          else
          {
            logger.Info("Service '{0}' started.", serviceName);
          }
        }
        else
        {
          logger.Info("Service '{0}' already started.", serviceName);
        }

        return true;
      }
      catch (Exception ex)
      {
        logger.Error(ex);
        return false;
      }
      finally
      {
        // Same cleanup as Stop: dispose the controller, then end the impersonation begun by
        // GetServiceController, on every exit path.
        if (controller != null)
          controller.Dispose();

        if (wmiCredentials != null)
          wmiCredentials.UndoImpersonateUserIfNeeded();

        logger.Trace("Start...finished.");
      }
    }

    /// <summary>
    /// Shared by all methods and set by its static initializer before first use, so every method
    /// can log from its first line.
    /// </summary>
    private static BaseLogger logger = new BaseLogger("DalroTo.Common", "Service");
  }
}
