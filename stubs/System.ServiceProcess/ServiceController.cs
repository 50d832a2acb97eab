// Stand-in for the service control manager: a ServiceController over the Win32_Service instances
// of the WMI stand-in's repository, so a service started here is Running in WMI too.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Threading;

namespace System.ServiceProcess
{
    /// <summary>
    /// Lacks the .NET enum's PausePending and Paused, so a State of Paused fails to parse in
    /// Refresh.
    /// </summary>
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
    }

    public class TimeoutException : SystemException
    {
        public TimeoutException(string message)
            : base(message)
        {
        }
    }

    public class ServiceController : IDisposable
    {
        private ServiceControllerStatus m_Status;

        public ServiceController(string name)
            : this(name, ".")
        {
        }

        public ServiceController(string name, string machineName)
        {
            ServiceName = name;
            // The machine name is only kept; every lookup reads the local repository, unlike .NET,
            // which opens the named computer's service manager.
            MachineName = machineName;
            // Reading the service here makes an unknown name throw ManagementException at once,
            // while the .NET class throws InvalidOperationException only when a member first needs
            // the service.
            Refresh();
        }

        public string ServiceName { get; private set; }

        public string MachineName { get; private set; }

        /// <summary>The status read when the controller was made or last refreshed.</summary>
        public ServiceControllerStatus Status
        {
            get { return m_Status; }
        }

        /// <summary>The services whose ServiceDependencies name this service.</summary>
        public ServiceController[] DependentServices
        {
            get
            {
                List<ServiceController> dependents = new List<ServiceController>();
                foreach (ManagementObject service in new ManagementClass(new ManagementPath(@"\\.\root\cimv2:Win32_Service")).GetInstances())
                {
                    string[] dependencies = service.GetPropertyValueOrDefault("ServiceDependencies") as string[];
                    if (dependencies != null && dependencies.Contains(ServiceName, StringComparer.OrdinalIgnoreCase))
                    {
                        dependents.Add(new ServiceController((string)service["Name"], MachineName));
                    }
                }
                return dependents.ToArray();
            }
        }

        public void Refresh()
        {
            string state = Convert.ToString(GetService()["State"]);
            m_Status = (ServiceControllerStatus)Enum.Parse(typeof(ServiceControllerStatus), state.Replace(" ", string.Empty), true);
        }

        public void Start()
        {
            Invoke("StartService");
        }

        /// <summary>Stops the running services that depend on this one first.</summary>
        public void Stop()
        {
            foreach (ServiceController dependent in DependentServices)
            {
                if (dependent.Status != ServiceControllerStatus.Stopped)
                {
                    dependent.Stop();
                }
            }
            Invoke("StopService");
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            DateTime end = DateTime.Now + timeout;
            Refresh();
            while (m_Status != desiredStatus)
            {
                if (DateTime.Now >= end)
                {
                    throw new TimeoutException("Time out has expired and the operation has not been completed.");
                }
                Thread.Sleep(250);
                Refresh();
            }
        }

        public void Dispose()
        {
        }

        private ManagementObject GetService()
        {
            return new ManagementObject(string.Format("Win32_Service.Name='{0}'", ServiceName.Replace("'", "\\'")));
        }

        private void Invoke(string methodName)
        {
            ManagementBaseObject result = GetService().InvokeMethod(methodName, null, null);
            uint returnValue = (uint)result["returnValue"];
            if (returnValue != 0)
            {
                throw new InvalidOperationException(string.Format("Cannot {0} service {1} on computer '{2}' (code {3}).", methodName, ServiceName, MachineName, returnValue));
            }
        }
    }
}
