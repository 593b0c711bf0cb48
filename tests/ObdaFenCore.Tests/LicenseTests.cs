using System.IO;
using ObdaFen.Core.Licensing;
using Xunit;

namespace ObdaFen.Core.Tests
{
    public class LicenseTests
    {
        [Fact]
        public void MissingOrInvalidLicenseFileIsRefused()
        {
            string error;
            LicenseInfo info;
            Assert.False(License.ValidateLicenseFile(Path.Combine(Path.GetTempPath(), "no-such-licence.lic"), out error, out info));
            Assert.False(string.IsNullOrEmpty(error));

            string path = Path.GetTempFileName();
            File.WriteAllText(path, "not a licence");
            Assert.False(License.ValidateLicenseFile(path, out error, out info));
            File.Delete(path);
        }
    }
}
