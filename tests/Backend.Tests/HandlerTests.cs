/*
 * Checks that a Login call with a wrong admin password, made through a signed-out test site, is
 * answered with status 403.
 */
using Xunit;

namespace Backend.Tests
{
    public class HandlerTests
    {
        [Fact]
        public void WrongPasswordIsRefused()
        {
            using (TestSite site = new TestSite(false))
            {
                Assert.Equal(403, site.Call("Operation=Login", TestSite.Form("Name", "admin", "Password", "wrong")).Status);
            }
        }
    }
}
