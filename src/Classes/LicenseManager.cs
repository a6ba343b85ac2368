using System;
using System.Security.Cryptography;
using System.Text;

namespace LaminaSharp.Classes
{
    /// <summary>
    /// Offline licence check: a key is valid for a name when it is the hex SHA-256 of the product
    /// constant followed by the name.
    /// </summary>
    public class LicenseManager
    {
        private const string ProductSecret = "LaminaSharp-Lizenz";

        /// <summary>
        /// Key first, name second, as MainWindow and License pass them. A null or empty key or name
        /// is never valid, so a first start with empty settings or a cleared licence just fails.
        /// </summary>
        public bool VerifyLicenseKey(string licenseKey, string licenseName)
        {
            if (String.IsNullOrEmpty(licenseKey) || String.IsNullOrEmpty(licenseName))
                return false;

            using (var sha256 = SHA256.Create())
            {
                var hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(ProductSecret + licenseName));
                string expectedKey = BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
                return licenseKey == expectedKey;
            }
        }
    }
}
