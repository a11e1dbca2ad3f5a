using System.IO;

namespace Ixdalin.Trs.WebApp.Host.Helpers;

internal static class DirectoryHelper
{
    /// <summary>
    /// Files that already exist in the destination are overwritten. Files that exist only in the
    /// destination are left in place.
    /// </summary>
    public static void CopyDirectory(string sourceDir, string destinationDir)
    {
        // Create the destination directory
        Directory.CreateDirectory(destinationDir);

        // Copy all files from the source to the destination
        foreach (var file in Directory.GetFiles(sourceDir))
        {
            var fileName = Path.GetFileName(file);
            var destFile = Path.Combine(destinationDir, fileName);
            File.Copy(file, destFile, overwrite: true);
        }

        // Recursively copy all subdirectories
        foreach (var subDir in Directory.GetDirectories(sourceDir))
        {
            // The recursion has no depth limit and follows the source tree as it is.
            var subDirName = Path.GetFileName(subDir);
            var destSubDir = Path.Combine(destinationDir, subDirName);
            CopyDirectory(subDir, destSubDir);
        }
    }
}
