/*
 * Keeps a process-wide cache of loaded objects keyed by absolute, lowercased file path, so a
 * relative path or a differently cased path to the same file finds the same entry. Initialize must
 * run before any other call, and calling it again discards every cached entry.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace DelverLoader
{
    public static class Global
    {
        static Dictionary<string, object> _fileCache;

        public static void Initialize()
        {
            _fileCache = new Dictionary<string, object>();
        }

        static string FullPathToLower(string filepath)
        {
            return Path.GetFullPath(filepath).ToLowerInvariant();
        }

        public static void Add(string filepath, object obj)
        {
            var fp = FullPathToLower(filepath);
            // Adding a path that is already cached throws ArgumentException; GetItem on a path
            // that is absent throws KeyNotFoundException, so check ContainsKey first.
            _fileCache.Add(fp, obj);
        }

        public static bool ContainsKey(string filepath)
        {
            var fp = FullPathToLower(filepath);
            return _fileCache.ContainsKey(fp);
        }

        public static object GetItem(string filepath)
        {
            var fp = FullPathToLower(filepath);
            return _fileCache[fp];
        }
    }
}
