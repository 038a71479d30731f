/*
 * Loads the native host library and creates its bootstrapper and command encoder objects through
 * the exported DllGetClassObject. Create loads the DLL and binds that export into
 * _fnGetClassObject. The first host created becomes Default, which the parameterless Create
 * reuses.
 */
using System;
using System.Runtime.InteropServices;
using jalderia.invocation;
using Interop.Core;

namespace Interop.Host
{
    public class Host : LibraryImport
    {
        public delegate int tFn_GetClassObject(
            ref Guid cid, ref Guid iid, out BaseInterface unknown);

        #region create
        public static Host Create(string file)
        {
            if (null == file) {
                // With no file given, IntPtr.Size picks the library: 8 means a 64-bit process and
                // selects simHost64.dll, otherwise simHost32.dll is used.
                if (8 == IntPtr.Size) {
                    file = @"simHost64.dll";
                } else {
                    file = @"simHost32.dll";
                }
            }

            Host host = new Host();
            // The flags must include NonPublic and Instance so that reflection finds the protected
            // _fnGetClassObject field.
            host.Initialize(host, file, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.FlattenHierarchy);

            if (null == _default) {
                _default = host;
            }

            return host;
        }

        public static Host Default
        {
            // Null until a Create call has finished loading a host.
            get { return _default; }
        }

        public static Host Create()
        {
            if (null == _default) {
                _default = Create(null);
            }

            return _default;
        }

        #endregion

        public IBootstrapper CreateBootstrapper()
        {
            BaseInterface bi = null;
            // The class and interface GUIDs go by reference; a negative HRESULT throws, and the
            // cast throws InvalidCastException if the returned object does not implement the
            // interface.
            int hr = GetClassObject(ref cidBootstrapper, ref iidBootstrapper, out bi);
            Base.ThrowFailed(hr);
            return (IBootstrapper)bi;
        }

        public jalderia.invocation.ICommandEncoder CreateCommandEncoder()
        {
            BaseInterface bi = null;
            int hr = GetClassObject(ref cidCommandEncoder, ref iidCommandEncoder, out bi);
            Base.ThrowFailed(hr);
            return (jalderia.invocation.ICommandEncoder)bi;
        }

        public tFn_GetClassObject GetClassObject
        {
            get { return _fnGetClassObject; }
        }

        #region 引用
        [LibraryImportAttribute(@"DllGetClassObject")]
        protected tFn_GetClassObject _fnGetClassObject;
        #endregion

        #region 内部数据

        protected static Host _default = null;

        #endregion

        protected static Guid iidBootstrapper = new Guid("99b0fdf2-865b-480b-8a58-75f8c51e5e18");
        protected static Guid cidBootstrapper = new Guid("6581f165-703d-4fc2-a17e-f18cd665055e");
        protected static Guid iidCommandEncoder = new Guid("99298042-c9b1-4148-a3e5-ed9f3f2c5b97");
        protected static Guid cidCommandEncoder = new Guid("35c0cbd0-6a09-43ec-a3bf-04cf2ff986ec");
    }
}
