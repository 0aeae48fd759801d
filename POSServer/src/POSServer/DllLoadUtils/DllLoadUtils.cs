using System;
using System.IO;
using System.Runtime.InteropServices;

namespace POSServer.DllLoadUtils
{
    /// <summary>
    /// Loads a native library at run time and finds its exports.
    /// </summary>
    public interface IDllLoadUtils
    {
        IntPtr LoadLibrary(string fileName);

        IntPtr GetProcAddress(IntPtr handle, string name);
    }

    /// <summary>
    /// dlopen/dlsym. A bare file name is looked up by the loader's own search first, then beside
    /// the program.
    /// </summary>
    public class DllLoadUtilsLinux : IDllLoadUtils
    {
        private const int RTLD_NOW = 2;

        [DllImport("libdl.so.2")]
        private static extern IntPtr dlopen(string fileName, int flags);

        [DllImport("libdl.so.2")]
        private static extern IntPtr dlsym(IntPtr handle, string symbol);

        public IntPtr LoadLibrary(string fileName)
        {
            var handle = dlopen(fileName, RTLD_NOW);
            if (handle == IntPtr.Zero && !Path.IsPathRooted(fileName))
                handle = dlopen(Path.Combine(AppContext.BaseDirectory, fileName), RTLD_NOW);
            return handle;
        }

        public IntPtr GetProcAddress(IntPtr handle, string name)
        {
            return handle == IntPtr.Zero ? IntPtr.Zero : dlsym(handle, name);
        }
    }
}
