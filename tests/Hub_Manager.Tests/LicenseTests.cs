/*
 * Checks that a license lookup for an app id comes back invalid with an error message, and that
 * server-signature verification refuses bad signatures.
 */
using System.Threading.Tasks;
using Hub_Manager.Core;
using Hub_Manager.Services;
using Xunit;

namespace Hub_Manager.Tests
{
    public class LicenseTests
    {
        [Fact]
        public async Task CheckWithoutLicenceServerIsRefused()
        {
            var result = await LicenseService.CheckAppLicenseAsync("poe2_tune");

            Assert.False(result.IsValid);
            Assert.NotEmpty(result.ErrorMessage);
        }

        [Fact]
        public void TamperedSignatureIsRejected()
        {
            // HMAC-SHA256 of a pipe-joined message under an arbitrary key; the verifier must not
            // accept it.
            string forged = HWIDGen.ComputeHMACSHA256("HWID|1|LIFETIME|n1", "guessed-secret");

            Assert.False(LicenseService.VerifyServerSignature("HWID", true, null, "n1", forged));
            Assert.False(LicenseService.VerifyServerSignature("HWID", true, null, "n1", ""));
        }
    }
}
