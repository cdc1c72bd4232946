/*
 * Queries, starts and stops a Windows service by name through ServiceController. The two status
 * checks swallow every exception and return false, so a service that cannot be queried reads as
 * neither running nor paused or stopped. StartService and StopService act only when the service is
 * in a matching state and the user is in the Administrators role. They issue the command, then
 * wait in one-second steps until the target state is reached, a state appears that is not pending,
 * or the retry limit runs out.
 */
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'ServiceController' is unsupported on: 'ios', 'maccatalyst', 'tvos'

using System;
using System.Security.Principal;
using System.ServiceProcess;
using System.Windows;
using Obnevio.EmailArchive.ConfigUtility.LocalResources;

namespace Obnevio.EmailArchive.ConfigUtility.Utils
{
    public class WindowServiceManager
    {
        /// <summary>
        /// Number of timed-out waits allowed before giving up; with the one-second wait below, this
        /// limits a start or stop to about 60 seconds.
        /// </summary>
        private static readonly int _checkCount = 60;
        /// <summary>
        /// TimeSpan ticks are 100 ns, so 10,000,000 ticks is one second for each WaitForStatus
        /// call.
        /// </summary>
        private static readonly int _checkInteval = 10000000;

        /// <summary>
        /// Check the Windows service running status
        /// </summary>
        /// <param name="serviceName">The Windows service name</param>
        public static bool IsServiceRunning(string serviceName)
        {
            try
            {
                var service = new ServiceController(serviceName);
                return service.Status == ServiceControllerStatus.Running;
            }
            catch
            {
                // Any failure, such as an unknown service name, reads as not running.
                return false;
            }
        }

        /// <summary>
        /// Check the Windows service paused or stopped status
        /// </summary>
        /// <param name="serviceName">The Windows service name</param>
        public static bool IsServicePausedOrStopped(string serviceName)
        {
            try
            {
                var service = new ServiceController(serviceName);
                return service.Status == ServiceControllerStatus.Paused || service.Status == ServiceControllerStatus.Stopped;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Start a service and check whether it started successfully
        /// </summary>
        /// <param name="serviceName">The Windows service name</param>
        public static void StartService(string serviceName)
        {
            var sc = new ServiceController(serviceName);
            // A service that is already running or in a pending state is left alone, and the
            // method returns without error.
            if (sc.Status == ServiceControllerStatus.Paused || sc.Status == ServiceControllerStatus.Stopped)
            {
                if (!IsAdministrator())
                {
                    // Unlike StopService, missing rights here are reported by throwing rather than
                    // by a message box.
                    throw new Exception(Resources.Error_MainWindow_ManageService);
                }

                // A paused service is resumed with Continue, and a stopped one is started with
                // Start.
                if (sc.Status == ServiceControllerStatus.Paused)
                    sc.Continue();
                else
                    sc.Start();
                int tryCount = 0;
                while (true)
                {
                    try
                    {
                        sc.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(_checkInteval));
                        break;
                    }
                    catch (System.ServiceProcess.TimeoutException)
                    {
                        // Status holds a cached snapshot, so Refresh is needed to read the state
                        // after the timeout.
                        sc.Refresh();
                        if (sc.Status == ServiceControllerStatus.Running)
                        {
                            break;
                        }

                        // Any state other than StartPending or ContinuePending means the start will
                        // not finish, so waiting longer would not help.
                        if (sc.Status != ServiceControllerStatus.StartPending && sc.Status != ServiceControllerStatus.ContinuePending)
                        {
                            throw new Exception(Resources.Error_MainWindow_StartService);
                        }
                        tryCount++;
                        // Example: after the 60th one-second timeout, tryCount reaches 60 and the
                        // original TimeoutException is rethrown to the caller.
                        if (tryCount >= _checkCount)
                            throw;
                        continue;
                    }
                }
            }
        }

        /// <summary>
        /// Stop a running service and check whether it stopped successfully.
        /// </summary>
        /// <param name="serviceName">The Windows service name</param>
        public static void StopService(string serviceName)
        {
            var sc = new ServiceController(serviceName);
            if (sc.Status == ServiceControllerStatus.Running)
            {
                if (!IsAdministrator())
                {
                    // Here a missing Administrators role only shows an error and the method
                    // returns normally, leaving the service running.
                    MessageBoxUtil.ShowError(Resources.Error_MainWindow_ManageService);
                    return;
                }

                sc.Stop();
                int tryCount = 0;
                while (true)
                {
                    try
                    {
                        sc.WaitForStatus(ServiceControllerStatus.Stopped, new TimeSpan(_checkInteval));
                        break;
                    }
                    catch (System.ServiceProcess.TimeoutException)
                    {
                        sc.Refresh();
                        if (sc.Status == ServiceControllerStatus.Stopped)
                        {
                            break;
                        }

                        // Only StopPending is worth waiting on; any other state ends the stop
                        // attempt with an error.
                        if (sc.Status != ServiceControllerStatus.StopPending)
                        {
                            throw new Exception(Resources.Error_MainWindow_StopService);
                        }
                        tryCount++;
                        if (tryCount >= _checkCount)
                            throw;
                        continue;
                    }
                }
            }
        }

        /// <summary>
        /// True when the Windows identity of the current process is in the built-in Administrators
        /// role.
        /// </summary>
        private static bool IsAdministrator()
        {
            var identity = WindowsIdentity.GetCurrent();
            var principal = new WindowsPrincipal(identity);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }
    }
}
