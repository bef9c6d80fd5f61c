/*
 * Extracts a zip archive into a folder and builds a zip archive from a list of files, using the
 * Ionic.Zip library. Unzip checks every entry's resolved path before extracting anything, so one
 * entry outside the target folder stops the whole extraction.
 */
using System;
using System.IO;

/// <summary>
///  Zip 檔壓縮/解壓縮類別
/// </summary>
public class ZipUtil {

    #region Public Function
    /// <summary>
    /// 解壓縮檔
    /// </summary>
    /// <param name="zipFilePath">想解壓縮的檔案</param>
    /// <param name="location">解壓縮後路徑</param>
    public static void Unzip(string zipFilePath, string location) {
        Directory.CreateDirectory(location);
        using (Ionic.Zip.ZipFile zipFile = Ionic.Zip.ZipFile.Read(zipFilePath)) {
            string basePath = Path.GetFullPath(location);
            // The trailing separator keeps the prefix check exact: base "C:\out" would also match
            // "C:\out2\a.txt", but "C:\out\" does not.
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal)
                && !basePath.EndsWith(Path.AltDirectorySeparatorChar.ToString(), StringComparison.Ordinal)) {
                basePath += Path.DirectorySeparatorChar;
            }
            foreach (Ionic.Zip.ZipEntry entry in zipFile) {
                string targetPath = Path.GetFullPath(Path.Combine(basePath, entry.FileName));
                // An entry such as "..\x.txt" resolves above the base folder and fails here.
                if (!targetPath.StartsWith(basePath, StringComparison.Ordinal)) {
                    throw new IOException("Zip entry is outside of the target directory: " + entry.FileName);
                }
            }
            // Existing files in the target folder are overwritten without any prompt.
            zipFile.ExtractAll(location, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);
        }
    }

    /// <summary>
    /// 壓縮
    /// </summary>
    /// <param name="zipFileName">壓縮的後檔名</param>
    /// <param name="files">想壓縮的檔案</param>
    public static void Zip(string zipFileName, params string[] files) {
        string directoryName = Path.GetDirectoryName(zipFileName);
        // A bare name such as "a.zip" has an empty directory part, so no folder is created.
        if (!string.IsNullOrEmpty(directoryName)) {
            Directory.CreateDirectory(directoryName);
        }

        using (Ionic.Zip.ZipFile zipFile = new Ionic.Zip.ZipFile()) {
            foreach (string file in files) {
                // The empty archive path puts each file at the archive root, without its source
                // folders.
                zipFile.AddFile(file, "");
            }

            zipFile.Save(zipFileName);
        }
    }
    #endregion
}
