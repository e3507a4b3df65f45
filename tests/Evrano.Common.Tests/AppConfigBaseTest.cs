/*
 * Checks that AppConfigBase.Instance returns exactly the expected Default connection string from
 * the test project's config file.
 */
using Evrano.Common.Configuration;
using Xunit;

namespace Evrano.Common.Tests
{
  public class AppConfigBaseTest
  {
    [Fact]
    public void ConnectionStringComesFromTheConfigFile()
    {
      Assert.Equal("Data Source=127.0.0.1,14331;Initial Catalog=evrano;User ID=evrano;Password=evrano",
        AppConfigBase.Instance.ConnectionString);
    }
  }
}
