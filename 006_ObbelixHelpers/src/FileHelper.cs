/*
 * Decides whether two files hold the same bytes: the FileInfo overload checks length, then path,
 * then reads both streams chunk by chunk in step; the path overload turns I/O and access failures
 * into null.
 */
using System;
using System.IO;

namespace Obbelix.Helpers
{
    /// <summary>
    /// Helper methods for files operations
    /// </summary>
    public static class FileHelper
    {
        /// <summary>
        /// Check 2 specified files for equality
        /// </summary>
        /// <param name="fileA">First file</param>
        /// <param name="fileB">Second file</param>
        /// <returns>True if 1st file is same as 2nd file</returns>
        public static bool IsEquals(FileInfo fileA, FileInfo fileB)
        {
            // Different lengths settle it without opening either file.
            if (fileA.Length != fileB.Length)
                return false;

            // The same path, ignoring case, counts as the same file and is not read.
            if (String.Equals(fileA.FullName, fileB.FullName, StringComparison.OrdinalIgnoreCase))
                return true;


            using (FileStream s = fileA.OpenRead())
            {
                using (FileStream t = fileB.OpenRead())
                {
                    byte[] x = new byte[1024];
                    byte[] y = new byte[x.Length];
                    int bytesReadA;
                    // Loops until a read returns zero bytes, so the final empty reads are compared
                    // too.
                    do
                    {
                        bytesReadA = s.Read(x, 0, x.Length);
                        int bytesReadB = t.Read(y, 0, y.Length);
                        if (bytesReadA != bytesReadB || !x.ComapreLists(y))
                            return false;
                    } while (bytesReadA > 0);
                }
            }

            return true;
        }

        public static bool? IsEquals(string filePathA, string filePathB)
        {
            try
            {
                return IsEquals(new FileInfo(filePathA), new FileInfo(filePathB));
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            // Reached only after a caught IOException or UnauthorizedAccessException; null means
            // the files could not be compared.
            return null;
        }
    }
}
