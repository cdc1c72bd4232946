// Stand-in for Obnevio.LfLicense (the maker's licence library, not to be had): it reads no licence and always refuses,
// at once, with a reason that neither program's LicenseChecker.ShouldRetry retries. No setting or file makes it pass.
using System;
using System.Collections.Generic;

namespace Obnevio.LfLicense
{
    /// <summary>
    /// Reads a licence file; the stand-in refuses every one.
    /// </summary>
    public static class LfLicenseReader
    {
        public static ApplicationLicense ReadApplicationLicense(string path)
        {
            throw new Exception(ValidationErrorCode.UnableToActivate.ToString());
        }
    }

    /// <summary>
    /// A licence file; none can be had from the stand-in.
    /// </summary>
    public sealed class ApplicationLicense : IDisposable
    {
        private ApplicationLicense()
        {
        }

        public List<Application> Applications { get; } = new List<Application>();

        public ValidationErrorCode Validate(Application application)
        {
            return ValidationErrorCode.UnableToActivate;
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// One licensed product of a licence file.
    /// </summary>
    public sealed class Application
    {
        private Application()
        {
        }

        public int ProductID { get; }
        public List<string> Features { get; } = new List<string>();
        public List<string> Connections { get; } = new List<string>();

        public bool IsMatchingVersion(int major, int minor, VersionCheckType check)
        {
            return false;
        }
    }

    /// <summary>
    /// Results of a licence validation, as the two programs name them.
    /// </summary>
    public enum ValidationErrorCode
    {
        Valid,
        UnableToActivate,
        BadComputerID,
        BadConnectionFeature,
        BadServerSerialNumber,
        ConflictedLicense,
        Dependent,
        ExpiredInternet,
        ExpiredMaintenance,
        Incomplete,
        InvalidBindings,
        LicenseExpired,
        Server
    }

    /// <summary>
    /// How IsMatchingVersion compares versions.
    /// </summary>
    public enum VersionCheckType
    {
        Major,
        Minor,
        GreaterEqual,
        Wildcard
    }
}
