/*
 * Creates a directory only when it does not exist yet, so a repeated call does nothing.
 */
using System.IO;

namespace Evrano.Common.Extensions
{
  public static class DirectoryExtensions
  {
    public static void CreateDirectoryIfNotExists(string directory)
    {
      if (!Directory.Exists(directory))
      {
        Directory.CreateDirectory(directory);
      }
    }
  }
}
