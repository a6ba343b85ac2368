using LaminaSharp.Classes;
using Xunit;

namespace LaminaSharp.Tests
{
    public class LicenseManagerTests
    {
        /// <summary>
        /// A first start has empty settings and a failed check in the licence dialog stores null;
        /// neither may throw or pass.
        /// </summary>
        [Theory]
        [InlineData(null, "Max Mustermann")]
        [InlineData("", "Max Mustermann")]
        [InlineData("0123456789abcdef", null)]
        [InlineData("0123456789abcdef", "")]
        [InlineData(null, null)]
        public void VerifyLicenseKey_MissingKeyOrName_IsRefused(string licenseKey, string licenseName)
        {
            Assert.False(new LicenseManager().VerifyLicenseKey(licenseKey, licenseName));
        }

        /// <summary>
        /// A key that is not the one derived from the name is refused, whatever its form.
        /// </summary>
        [Theory]
        [InlineData("0000000000000000000000000000000000000000000000000000000000000000")]
        [InlineData("Max Mustermann")]
        [InlineData("falsch")]
        public void VerifyLicenseKey_WrongKeyForName_IsRefused(string licenseKey)
        {
            Assert.False(new LicenseManager().VerifyLicenseKey(licenseKey, "Max Mustermann"));
        }
    }
}
