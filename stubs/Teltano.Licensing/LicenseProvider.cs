// Stand-in for Teltano.Licensing.LicenseProvider, the licence check of the import program.
// The check stays in force: Initialize only notes where it was called from and takes no key,
// ValidateFeature refuses every feature, and exception tells that the feature is not licensed.
using System;

namespace Teltano.Licensing
{
    public class LicenseException : Exception
    {
        public LicenseException(string message) : base(message) { }
    }

    public static class LicenseProvider
    {
        private static string _dllDir;

        public static Exception exception = new LicenseException("This feature is not licensed.");

        public static void Initialize(string secret, string dllDir)
        {
            _dllDir = dllDir;
        }

        public static bool ValidateFeature(string feature)
        {
            exception = new LicenseException("The feature '" + feature + "' is not licensed.");
            return false;
        }
    }
}
