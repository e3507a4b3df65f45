using System.Configuration;

namespace Evrano.Common.Configuration
{
  /// <summary>
  /// Settings of the application's .config file; the one instance is made on first use.
  /// </summary>
  public class AppConfigBase
  {
    private static AppConfigBase instance;

    public static AppConfigBase Instance
    {
      get { return instance ?? (instance = new AppConfigBase()); }
    }

    /// <summary>
    /// The connectionStrings entry named "Default".
    /// </summary>
    public string ConnectionString
    {
      get { return ConfigurationManager.ConnectionStrings["Default"].ConnectionString; }
    }
  }
}
