/*
 * Helpers that list files and directories under a folder for a set of wildcard patterns, some
 * searching every subfolder and some keeping only entries whose last write time falls before a
 * cut-off. Each lister calls the Directory API once per pattern and appends the results in pattern
 * order. An entry that matches two patterns is therefore returned twice, and an empty pattern
 * array gives an empty result. The age filters take the current time from DateTimeUtil in UTC and
 * compare it with File.GetLastWriteTimeUtc, so the local time zone does not move the cut-off.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace Fennedor.Common.Util
{
    public class PathUtil
    {
        public static string GetSystemPath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.System);
        }

        public static string GetUserPath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        }

        public static string GetCleanPath(string path)
        {
            // A relative path is resolved against the process's current directory, and segments
            // such as ".." are collapsed.
            return Path.GetFullPath(path);
        }

        public static string[] GetFiles(string path, string[] patterns)
        {
            List<string> result = new List<string>();
            foreach(string pattern in patterns)
            {
                string[] files = Directory.GetFiles(path, pattern);
                result.AddRange(files);
            }
            return result.ToArray();
        }

        public static string[] GetFilesOlderThanDays(string path, string[] patterns, uint days)
        {
            List<string> result = new List<string>();
            DateTime currentDateTime = DateTimeUtil.GetCurrentDateTimeUTC();
            // Here int times uint widens to long, so no large days value can overflow. For
            // example, days = 7 puts the cut-off exactly 168 hours before now. If the result would
            // fall before DateTime.MinValue, AddDays throws ArgumentOutOfRangeException.
            DateTime fromDateTime = currentDateTime.AddDays(-1 * days);
            foreach (string pattern in patterns)
            {
                string[] files = Directory.GetFiles(path, pattern);
                foreach (string file in files)
                {
                    // The comparison is strict, so an entry written exactly at the cut-off is kept
                    // out. With days = 0, anything written before this call qualifies.
                    if (File.GetLastWriteTimeUtc(file) < fromDateTime)
                        result.Add(file);
                }
            }
            return result.ToArray();
        }

        public static string[] GetFilesRecursive(string path, string[] patterns)
        {
            List<string> result = new List<string>();
            foreach (string pattern in patterns)
            {
                // AllDirectories walks the whole tree for each pattern, so a deep tree is scanned
                // once per pattern. A subfolder that cannot be read makes the whole call throw.
                string[] files = Directory.GetFiles(path, pattern, SearchOption.AllDirectories);
                result.AddRange(files);
            }
            return result.ToArray();
        }

        public static string[] GetFilesRecursiveOlderThanDays(string path, string[] patterns, uint days)
        {
            List<string> result = new List<string>();
            DateTime currentDateTime = DateTimeUtil.GetCurrentDateTimeUTC();
            // The cut-off is fixed once before the loop, so every pattern is checked against the
            // same moment.
            DateTime fromDateTime = currentDateTime.AddDays(-1 * days);
            foreach (string pattern in patterns)
            {
                string[] files = Directory.GetFiles(path, pattern, SearchOption.AllDirectories);
                foreach (string file in files)
                {
                    if (File.GetLastWriteTimeUtc(file) < fromDateTime)
                        result.Add(file);
                }
            }
            return result.ToArray();
        }

        public static string[] GetFilesAndDirectoriesRecursive(string path, string[] patterns)
        {
            List<string> result = new List<string>();
            foreach (string pattern in patterns)
            {
                string[] files = Directory.GetFileSystemEntries(path, pattern, SearchOption.AllDirectories);
                result.AddRange(files);
            }
            return result.ToArray();
        }

        public static string[] GetFilesAndDirectoriesRecursiveOlderThanDays(string path, string[] patterns, uint days)
        {
            List<string> result = new List<string>();
            DateTime currentDateTime = DateTimeUtil.GetCurrentDateTimeUTC();
            DateTime fromDateTime = currentDateTime.AddDays(-1 * days);
            foreach (string pattern in patterns)
            {
                // Directories are returned alongside files, and each entry's last write time
                // decides whether it is kept.
                string[] files = Directory.GetFileSystemEntries(path, pattern, SearchOption.AllDirectories);
                foreach (string file in files)
                {
                    if( File.GetLastWriteTimeUtc(file) < fromDateTime)
                        result.Add(file);
                }
            }
            return result.ToArray();
        }

        public static string[] GetDirectories(string path, string[] patterns)
        {
            List<string> result = new List<string>();
            foreach (string pattern in patterns)
            {
                // Only direct subdirectories whose names match the pattern are returned; files are
                // never included.
                string[] directories = Directory.GetDirectories(path, pattern);
                result.AddRange(directories);
            }
            return result.ToArray();
        }

        public static string[] GetDirectoriesRecursive(string path, string[] patterns)
        {
            List<string> result = new List<string>();
            foreach (string pattern in patterns)
            {
                string[] directories = Directory.GetDirectories(path, pattern, SearchOption.AllDirectories);
                result.AddRange(directories);
            }
            return result.ToArray();
        }

        public static bool IsDirectoryEmpty(string path)
        {
            // Files and subdirectories both count as content. A missing path throws instead of
            // returning true.
            return Directory.GetFileSystemEntries(path).Length == 0;
        }
}
}
