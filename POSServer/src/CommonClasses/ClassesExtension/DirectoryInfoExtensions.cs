using System;
using System.IO;

namespace CommonClasses.ClassesExtension
{
    public static class DirectoryInfoExtensions
    {
        /// <summary>
        /// True when the folder exists, or when it was missing and createIfMissing made it.
        /// </summary>
        public static bool DirectoryExists(this DirectoryInfo directory, bool createIfMissing)
        {
            if (directory.Exists)
                return true;
            if (!createIfMissing)
                return false;
            try
            {
                directory.Create();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
