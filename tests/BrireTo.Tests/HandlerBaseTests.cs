/*
 * Checks the shared behaviour of the handler base through the BF_ddl.ashx handler: the signed-out
 * answer, the handler's own error for an unknown type, and a JSON error when page loading fails.
 */
using Xunit;

namespace BrireTo.Tests
{
    public class HandlerBaseTests
    {
        [Fact]
        public void SignedOutRequestGetsNologinAndSignedInReachesPageLoad()
        {
            // The second argument false makes a request that the test name calls signed out, and
            // -99 is the SuccFlag expected for it; the default call must reach the handler and
            // return data.
            Assert.Equal(-99, (int)Web.Json("BF_ddl.ashx?type=getfd", false)["SuccFlag"]);
            Assert.NotEmpty(Web.Json("BF_ddl.ashx?type=getfd")["BackObject"]);
        }

        [Fact]
        public void UnknownTypeGetsTheHandlersOwnError()
        {
            var answer = Web.Json("BF_ddl.ashx?type=nosuch");
            Assert.Equal(-1, (int)answer["SuccFlag"]);
            Assert.Equal("无效type", (string)answer["ErrorMsg"]);
        }

        [Fact]
        public void FailureInPageLoadAnswersJsonError()
        {
            var answer = Web.Json("BF_ddl.ashx?type=getsqldata");
            Assert.Equal(-1, (int)answer["SuccFlag"]);
            Assert.False(string.IsNullOrEmpty((string)answer["ErrorMsg"]));
        }
    }
}
