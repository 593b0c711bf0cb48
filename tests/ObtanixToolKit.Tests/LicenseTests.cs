using System.IO;
using Obtanix.Licensing;
using Xunit;

namespace Obtanix.ToolKit.Tests
{
    public class LicenseTests
    {
        [Fact]
        public void WithoutALicenceKeyNothingIsAuthorized()
        {
            var file = Path.Combine(Path.GetTempPath(), "ToolKitTests.lic");
            File.WriteAllText(file, "not a key");
            using (var license = LicenseBuilder.CreateLicense(file, new byte[] { 0, 0, 0, 1 }, new byte[16]))
            {
                Assert.False(license.IsAuthorized());
                Assert.False(license.IsOptionAvailable(0));
                Assert.False(license.Authorize(null));
            }
        }
    }
}
