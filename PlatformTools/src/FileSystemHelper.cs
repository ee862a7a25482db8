/*
 * Recursive file helpers: collect files matching a pattern in a directory tree into a caller's
 * list, and copy a whole directory tree into another directory.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Collections.Generic;

namespace PlatformTools {
    public static class FileSystemHelper {
        
        /// <summary>
        /// Depth-first; the pattern filters only file names, and every subdirectory is visited
        /// regardless.
        /// </summary>
        public static void FindInDir(DirectoryInfo dir, string pattern, List<FileInfo> files) {
            foreach (var file in dir.GetFiles(pattern))
                files.Add(file);
            foreach (var subdir in dir.GetDirectories())
                FindInDir(subdir, pattern, files);
        }

        /// <summary>
        /// Subdirectories are copied first, each into a target subfolder of the same name;
        /// FileInfo.CopyTo without overwrite throws if a target file already exists.
        /// </summary>
        public static void CopyFiles(DirectoryInfo source, DirectoryInfo target) {
            foreach (var directory in source.GetDirectories()) 
                CopyFiles(directory, target.CreateSubdirectory(directory.Name));
            foreach (var file in source.GetFiles())
                file.CopyTo(Path.Combine(target.FullName, file.Name));
        }

        public static void CopyFiles(string source, string target) {
            CopyFiles(new DirectoryInfo(source), new DirectoryInfo(target));
        }
    }
}
