/*
 * Binds the host library's Plug and Unplug exports as delegates, so tests can add and remove
 * directory entries while a service runs. The tests expect each export to return 0 when the host
 * accepts the call.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Interop.Core;

namespace DirectoryLib.Tests
{
    /// <summary>
    /// The host stand-in's hot-plug exports, bound from the library that DirectoryService loads.
    /// </summary>
    public class SimHost : LibraryImport
    {
        public delegate int tFn_Entry([MarshalAs(UnmanagedType.LPStr)] string entry);

        [LibraryImport("SimHost_Plug")]
        public tFn_Entry Plug;

        [LibraryImport("SimHost_Unplug")]
        public tFn_Entry Unplug;

        public static SimHost Load()
        {
            SimHost host = new SimHost();
            // Loads bin/simHost32.dll from the test base directory and binds the public instance
            // fields to the exports named in their attributes.
            host.Initialize(host, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bin/simHost32.dll"), BindingFlags.Public | BindingFlags.Instance);
            return host;
        }
    }
}
