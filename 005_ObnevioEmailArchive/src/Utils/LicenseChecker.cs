/*
 * Loads and checks the product license, then re-checks it once a day. GetInstance finds lf.licx
 * beside the running assembly, or else in the Import Agent install folder read from the
 * local-machine registry. It picks the application entry for this product, validates it, checks
 * its version and records the demo flag, then caches the result as a single shared instance.
 * StartTimer re-runs validation daily and raises OnGracePeriodExpire with either a counting-down
 * grace period or an immediate stop. Dispose releases the license and the timer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Obnevio.LfLicense;
using Obnevio.EmailArchive.Resources;
using System.Timers;
using Microsoft.Win32;

namespace Obnevio.EmailArchive.Utils
{
    /// <summary>
    /// Payload of OnGracePeriodExpire: TerminateImmediately is false only for the soft failure
    /// codes, which carry a remaining-day count; other codes and exceptions send 0 days and true.
    /// </summary>
    public class GracePeriodEventArgs : EventArgs
    {
        public bool TerminateImmediately { get; set; }
        public int RemainingDays { get; set; }
        public string FailedReason { get; set; }
    }

    internal class LicenseChecker : IDisposable
    {
        /// <summary>
        /// Only the Application entry whose ProductID equals this value is used; the first match
        /// wins.
        /// </summary>
        private const int EMAILARCHIVE_PRODUCT_ID = 25;

        /// <summary>
        /// Shared instance, assigned only after every check in GetInstance passes, so a call that
        /// throws leaves it null and the next call reads the license file again.
        /// </summary>
        static LicenseChecker _license;
        Application _licenseApp;
        bool _isDemo = false;

        System.Timers.Timer _timer = null;
        /// <summary>
        /// Grace days left; it is set to 7 on a valid check or on the first soft failure, and
        /// lowered by one on each soft failure after that.
        /// </summary>
        int _remainingDays = 0;
        /// <summary>
        /// Null after a valid check or before any check; the first soft failure stores its code
        /// here, and a non-empty value means the countdown has started.
        /// </summary>
        string _failedReason = null;

        /// <summary>
        /// Subkey under HKEY_LOCAL_MACHINE; its CurrentVersion value names a child subkey that
        /// holds InstallPath.
        /// </summary>
        private static readonly string ImportAgentRegKey = @"Software\Obnevio\Import Agent";
        private static readonly string CurrentVersionName = @"CurrentVersion";
        private static readonly string InstallPathName = "InstallPath";

        ApplicationLicense _xmlLicense;

        /// <summary>
        /// Raised from TimerElapsed on the timer's thread after each failed daily check and after
        /// any exception, but never after a valid one.
        /// </summary>
        public event GracePeriodHandler OnGracePeriodExpire;

        private LicenseChecker()
        {
        }

        public static LicenseChecker GetInstance()
        {
            if (_license == null)
            {
                // parse the license file
                LicenseChecker license = new LicenseChecker();

                var exeFolder = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                // Probe the service folder for the lf.licx file first.
                var licenseFile = Path.Combine(exeFolder, "lf.licx");
                // The assembly's own folder is probed first, and the Import Agent folder is used
                // only when the file is missing there.
                if (!File.Exists(licenseFile))
                {
                    // If file is not found in the installation folder, probe the Import Agent directory.
                    // This is available to support the scenario that both Import Agent and EA are installed on the same machine.
                    var iaInstallPath = CheckImportAgentInstallFolder();
                    // Both registry values must be present; an empty result means no Import Agent
                    // install was found, so loading stops.
                    if (string.IsNullOrEmpty(iaInstallPath))
                    {
                        throw new Exception(LocalResources.ERR_IANotFound);
                    }
                    licenseFile = Path.Combine(iaInstallPath, "lf.licx");
                }


                var xmlLicense = LfLicenseReader.ReadApplicationLicense(licenseFile);
                Application eaLicense = null;
                foreach (Application app in xmlLicense.Applications)
                {
                    if (app.ProductID == EMAILARCHIVE_PRODUCT_ID)
                    {
                        eaLicense = app;
                        break;
                    }
                }

                if (eaLicense == null)
                {
                    throw new Exception(LocalResources.ERR_LicenseNoProduct);
                }

                ValidationErrorCode ret = xmlLicense.Validate(eaLicense);
                if (ret != ValidationErrorCode.Valid)
                {
                    // The message is the enum name, for example "ExpiredInternet", which is the
                    // form ShouldRetry compares against.
                    throw new Exception(ret.ToString());
                }

                // The license passes if either version check matches, so it fails only when both
                // checks reject it.
                if (!eaLicense.IsMatchingVersion(11, 0, VersionCheckType.GreaterEqual) && !eaLicense.IsMatchingVersion(11, 0, VersionCheckType.Wildcard))
                {
                    throw new Exception(LocalResources.ERR_BadLicenseFileVersion);
                }

                if (eaLicense.Features.Contains("Demo"))
                {
                    license._isDemo = true;
                }

                license._licenseApp = eaLicense;
                license._xmlLicense = xmlLicense;

                _license = license;
            }

            return _license;
        }

        /// <summary>
        /// Compares against the enum names produced by GetInstance's thrown messages: "Incomplete"
        /// gives true, while "BadComputerID" or any resource error text gives false.
        /// </summary>
        public static bool ShouldRetry(string code)
        {
            return code == ValidationErrorCode.ExpiredInternet.ToString() || code == ValidationErrorCode.Dependent.ToString() ||
                code == ValidationErrorCode.BadServerSerialNumber.ToString() || code == ValidationErrorCode.ExpiredMaintenance.ToString() ||
                code == ValidationErrorCode.Incomplete.ToString();
        }

        /// <summary>
        /// Example trace: if CurrentVersion holds "X", InstallPath is read from
        /// Software\Obnevio\Import Agent\X; if either value is missing, the result is an empty
        /// string.
        /// </summary>
        private static string CheckImportAgentInstallFolder()
        {

            string installPath = "";
            string currentVersion = GetRegistryKeyValue(ImportAgentRegKey, CurrentVersionName);
            if (!string.IsNullOrEmpty(currentVersion))
            {
                installPath = GetRegistryKeyValue(string.Format(@"{0}\{1}", ImportAgentRegKey, currentVersion), InstallPathName);
            }

            return installPath;
        }

        private static string GetRegistryKeyValue(string keyName, string itemName)
        {
            // Reads from HKEY_LOCAL_MACHINE; a missing key or value gives string.Empty instead of
            // null, and any other value is returned through ToString.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(keyName))
            {
                var result = string.Empty;
                if (key != null && key.GetValue(itemName) != null)
                {
                    result = key.GetValue(itemName).ToString();
                }
                return result;
            }
        }

        public bool IsDemo
        {
            get { return _isDemo; }
        }

        public Application LicenseApp
        {
            get { return _licenseApp; }
        }

        /// <summary>
        /// Checks that the license key supports the connected repository.
        /// Throws an exception if the license key does not support the connected repository.
        /// </summary>
        public void CheckConnectionFeature(string strServerSerial)
        {

            // if the client hasn't specified the repository to which he wants to connect, don't mind license checking. 
            List<string> connections = LicenseApp.Connections;
            // An empty connection list puts no limit on the repository, so any serial passes.
            if (connections.Count == 0)
            {
                return;
            }

            foreach (var conn in connections)
            {

                // Case-insensitive comparison, so serials that differ only in letter case still
                // match.
                if (string.Compare(conn, strServerSerial, true) == 0)
                {
                    return;
                }

            }


            // Cannot find a match, so the license doesn't support this repository
            throw new Exception(LocalResources.ERR_BadConnectionFeature);

        }

        /// <summary>
        /// The interval is 86,400,000 ms and AutoReset repeats it, so the first re-check runs one
        /// day after this call, not at once.
        /// </summary>
        public void StartTimer()
        {
            // Create a timer with a one day interval.
            _timer = new System.Timers.Timer(TimeSpan.FromDays(1).TotalMilliseconds);

            // Hook up the Elapsed event for the timer. 
            _timer.AutoReset = true;
            _timer.Elapsed += new ElapsedEventHandler(TimerElapsed);
            _timer.Start();
        }

        private void TimerElapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // Uses the license object and application cached by GetInstance, so validation
                // repeats without reading the file again.
                ValidationErrorCode ret = _xmlLicense.Validate(_licenseApp);
                // Valid
                if (ret == ValidationErrorCode.Valid)
                {
                    _failedReason = null;
                    // A valid result clears any running countdown, so a later failure starts again
                    // from 7.
                    _remainingDays = 7;
                    return;
                }

                // These codes start or continue the grace countdown instead of ending at once.
                if (ret == ValidationErrorCode.BadComputerID || ret == ValidationErrorCode.Dependent || ret == ValidationErrorCode.ExpiredInternet ||
                    ret == ValidationErrorCode.BadServerSerialNumber || ret == ValidationErrorCode.Incomplete)
                {
                    // Example trace: first failure gives 7, the next daily failure gives 6, and so
                    // on; a different soft code during the countdown only lowers the count,
                    // because the first reason is kept.
                    if (string.IsNullOrEmpty(_failedReason))
                    {
                        _failedReason = ret.ToString();
                        _remainingDays = 7;
                    }
                    else
                    {
                        _remainingDays--;
                    }

                    if (OnGracePeriodExpire != null)
                    {
                        GracePeriodEventArgs args = new GracePeriodEventArgs();
                        args.FailedReason = ret.ToString();
                        args.RemainingDays = _remainingDays;
                        args.TerminateImmediately = false;
                        OnGracePeriodExpire(sender, args);
                    }
                }
                else
                {
                    // Any other non-valid code ends at once, with no grace days.
                    if (OnGracePeriodExpire != null)
                    {
                        GracePeriodEventArgs args = new GracePeriodEventArgs();
                        args.FailedReason = ret.ToString();
                        args.RemainingDays = 0;
                        args.TerminateImmediately = true;
                        OnGracePeriodExpire(sender, args);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from validation or from a handler in the try block is reported as
                // an immediate stop, using the exception message as the reason.
                if (OnGracePeriodExpire != null)
                {
                    GracePeriodEventArgs args = new GracePeriodEventArgs();
                    args.FailedReason = ex.Message;
                    args.RemainingDays = 0;
                    args.TerminateImmediately = true;
                    OnGracePeriodExpire(sender, args);
                }
            }
        }

        public void Dispose()
        {
            if (_xmlLicense != null)
            {
                // The timer is stopped and disposed below and then set to null, so a second
                // Dispose call skips that part.
                _xmlLicense.Dispose();
            }

            if (_timer != null)
            {
                _timer.Stop();
                _timer.Dispose();
                _timer = null;
            }
        }
    }
}
