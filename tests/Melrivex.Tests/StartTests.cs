/*
 * Checks two start-up paths. With no signed-in user, the licensing service stays logged out and
 * unlicensed, and cloud repositories refuse calls with a handled message. Maintenance.Run restores
 * a deleted current-year earnings line on account 33200 and removes a header account from the
 * chart.
 */
using System.Linq;
using System.Threading.Tasks;
using Melrivex.Common;
using Melrivex.Common.Cloud;
using Melrivex.Common.Cloud.Repositories;
using Xunit;

namespace Melrivex.Tests
{
    public class StartTests
    {
        [Fact]
        public async Task LoginWithoutASignedInUserLeavesTheProgramUnlicensed()
        {
            await Licensing.Service.AttemptLoginAsync();
            await Licensing.Service.LoginAsync();

            Assert.False(Licensing.Service.IsLoggedIn);
            Assert.False(Licensing.Service.IsLicensed);
            // The refusal surfaces as a HandledException carrying the text shown to the user.
            var refused = await Assert.ThrowsAsync<HandledException>(() => new PoliciesCloudRepository().GetPolicies());
            Assert.Equal("Please login first", refused.Message);
        }

        [Fact]
        public void MaintainFileRebuildsTheCurrentYearEarningsLineAndPurgesHeaders()
        {
            using (new ClientFile())
            {
                Database.ExecuteQuery("DELETE FROM Lines WHERE Id = 1");
                // A chart account that is not user-created, which the assertion below expects the
                // maintenance pass to purge.
                Database.ExecuteQuery("INSERT INTO COA (Id, AccountName, ClassificationId, IsUserCreated) VALUES (100001, 'Old header', 'E', 0)");

                Maintenance.Run();

                Assert.Equal(1, Database.ExecuteScalar("SELECT COUNT(*) FROM Lines WHERE Id = 1 AND COAId = 33200"));
                Assert.Equal(0, Database.ExecuteScalar("SELECT COUNT(*) FROM COA WHERE Id = 100001"));
            }
        }
    }
}
