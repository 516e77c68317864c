// Stand-in for the maker's licensing library: the licence exceptions (Syrilix.License.Base.Exceptions).
using System;

namespace Syrilix.License.Base.Exceptions
{
    /// <summary>Base of the licence errors.</summary>
    public class LicenseException : Exception
    {
        public LicenseException() { }
        public LicenseException(string message) : base(message) { }
    }

    /// <summary>No licence file was found.</summary>
    public class LicenseFileNotFoundException : LicenseException
    {
        public LicenseFileNotFoundException(string message) : base(message) { }
    }

    /// <summary>The licence file's signature does not match.</summary>
    public class InvalidSignatureException : LicenseException { }

    /// <summary>The licence was issued for another machine.</summary>
    public class InvalidMachineNameException : LicenseException { }

    /// <summary>The licence was issued for another product.</summary>
    public class InvalidProductIdentityException : LicenseException { }

    /// <summary>The licence has expired.</summary>
    public class LicenseExpiredException : LicenseException { }

    /// <summary>The licence lacks evidence it needs.</summary>
    public class MissingEvidenceException : LicenseException { }

    /// <summary>The product's feature is not installed (not a licence error: callers catch it after LicenseException).</summary>
    public class FeatureNotInstalledException : Exception { }
}
