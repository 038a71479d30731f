/*
 * Reads typed native attributes into managed objects and manages the lifetime of native
 * reference-counted objects exported by an unmanaged library. LibraryImport loads a DLL and binds
 * delegate fields to its exports by reflection. Library binds the Addref, QueryInterface and
 * Release exports. Base holds one native pointer and uses that Library to take and drop its
 * reference. ResultCallback works the other way, exposing a managed delegate as a function pointer
 * that native code can call.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace jalderia.core
{
    public class Attributes
    {
        public static Guid TYPE_STRING = new Guid("05a1aa0e-e59f-4e92-8b0f-57435e18e00b");
        public static Guid TYPE_GUID = new Guid("889dbc32-0571-4552-b920-8ca7c040fd71");

        public static Guid KEY_CLASS = new Guid("d6799418-e397-4144-8b4e-f1498a65f11b");
        public static Guid KEY_IDENTITY = new Guid("4ca56123-4825-4f21-880e-ecaf1045a181");
        public static Guid KEY_NAME = new Guid("6c26656c-ece2-4d29-a2b4-694ecf0a5687");

        /// <summary>
        /// Dispatches on the type GUID: a string is read from pValue as UTF-16 up to its first null
        /// within cbValue bytes and a GUID is copied out as a 16-byte struct, while any other type
        /// throws ArgumentException, so callers get an exception rather than an HRESULT for
        /// unsupported types.
        /// </summary>
        public static object Convert(
            Guid type,
            uint cbValue,
            IntPtr pValue)
        {
            if (TYPE_STRING == type) {
                return Marshal.PtrToStringUni(pValue, (int)(cbValue / 2)).Split('\0')[0];
            } else if (TYPE_GUID == type) {
                return Marshal.PtrToStructure(pValue, typeof(System.Guid));
            }

            throw new System.ArgumentException();
        }

        public static int GetAttribute(
            IAttributes attributes,
            uint cAttribute,
            out object obj)
        {
            obj = null;

            Guid type;
            Guid key;
            uint cbValue = 0;
            IntPtr pValue = IntPtr.Zero;

            int hr = attributes.GetAttribute(
                cAttribute,
                out type,
                out key,
                out cbValue,
                out pValue);

            // Any nonzero result, including a positive success code, is returned as-is and obj
            // stays null.
            if (Interop.Core.Base.S_OK != hr) {
                return hr;
            }

            obj = Attributes.Convert(
                key,
                cbValue,
                pValue);

            return hr;
        }

        public static int LookupAttribute(
            IAttributes attributes,
            Guid key,
            out object obj)
        {
            obj = null;

            Guid type;
            uint cbValue = 0;
            IntPtr pValue = IntPtr.Zero;

            // The key goes by reference to match the native signature, and the type GUID returned
            // alongside the value decides how Convert reads it.
            int hr = attributes.LookupAttribute(
                ref key,
                out type,
                out cbValue,
                out pValue);

            if (Interop.Core.Base.S_OK != hr) {
                return hr;
            }

            obj = Attributes.Convert(
                type,
                cbValue,
                pValue);

            return hr;
        }

    }
}
namespace Interop.Core
{
    /// <summary>
    /// Holds one native interface pointer together with the Library whose Addref and Release manage
    /// its count; _ptr is zero when nothing is held.
    /// </summary>
    public class Base : IDisposable
    {
        public const int S_OK = 0;
        public const int S_FALSE = 1;
        public const int E_UNEXPECTED = unchecked((int)0x8000FFFF);

        protected Library _dll;
        protected IntPtr _ptr;

        public static void ThrowFailed(int hr)
        {
            // Only negative HRESULTs throw: E_UNEXPECTED, 0x8000FFFF, is negative as an int and
            // becomes an exception, while 0 and positive codes such as 1 pass silently.
            if (0 > hr)
            {
                Marshal.ThrowExceptionForHR(hr);
            }
        }

        internal Base(Library dll)
        {
            _dll = dll;
        }

        /// <summary>
        /// 从现有指针创建新实例。不调用Addref，假定现有引用已经增加过引用计数。
        /// </summary>
        /// <param name="dll">关联库</param>
        /// <param name="ptr">已有指针</param>
        internal Base(Library dll, IntPtr ptr)
        {
            _dll = dll;
            _Attach(ptr);
        }

        /// <summary>
        /// 从现有指针创建新实例。
        /// </summary>
        /// <param name="dll">关联库</param>
        /// <param name="ptr">已有指针</param>
        /// <param name="attach">是否执行引用计数。</param>
        internal Base(Library dll, IntPtr ptr, bool attach)
        {
            _dll = dll;
            // With attach true the pointer is adopted without Addref, as in the two-argument
            // constructor; with false it is stored and Addref is called, so the caller keeps its
            // own reference and must still release it.
            if (attach)
            {
                _Attach(ptr);
            }
            else
            {
                _ptr = ptr;
                _dll.Addref(_ptr);
            }
        }

        /// <summary>
        /// 复制构造时，复制指针并执行引用计数增加。
        /// </summary>
        /// <param name="b">被复制的内容</param>
        internal Base(Base b)
        {
            _dll = b._dll;
            if (IntPtr.Zero != b._ptr)
            {
                _ptr = b._ptr;
                _dll.Addref(_ptr);
            }
        }

        ~Base()
        {
            // Runs on the finalizer thread when Dispose was never called, and because Dispose is
            // virtual, any override runs here too.
            Dispose();
        }

        protected void _Dispose()
        {
            // The lock and the zero check make release idempotent: a second Dispose, or the
            // finalizer after an explicit Dispose, finds _ptr zero and does nothing.
            lock (this)
            {
                if (IntPtr.Zero != _ptr)
                {
                    _dll.Release(_ptr);
                    _ptr = IntPtr.Zero;
                }
            }
        }

        protected void _Attach(IntPtr ptr)
        {
            lock (this)
            {
                // Any pointer already held is released first, and the new one is then stored
                // without Addref, so this instance takes over the caller's reference.
                if (IntPtr.Zero != _ptr)
                {
                    _dll.Release(_ptr);
                    _ptr = IntPtr.Zero;
                }
                _ptr = ptr;
            }
        }

        /// <summary>
        /// 释放接口资源。
        /// </summary>
        virtual public void Dispose()
        {
            _Dispose();
            // Suppressing finalization after the release stops the finalizer from running Dispose
            // a second time.
            GC.SuppressFinalize(this);

        }

        public Library Library
        {
            get { return _dll; }
        }

        public static implicit operator IntPtr(Base b)
        {
            // Returns the raw pointer without Addref, so it stays valid only while this instance
            // is undisposed; a null Base throws NullReferenceException.
            return b._ptr;
        }
    }

    /// <summary>
    /// Loads an unmanaged library by path and fills the delegate fields marked with
    /// LibraryImportAttribute with its exports; the nested Exception carries the Win32 error code
    /// read after a failed load or lookup.
    /// </summary>
    public class LibraryImport
    {
        public class Exception : System.Exception
        {
            public Exception(uint err)
            {
                _err = err;
            }

            public uint Error {
                get { return _err; }
            }

            protected uint _err;
        }

        protected void ThrowLastError()
        {
            uint err = (uint)Marshal.GetLastWin32Error();
            throw new LibraryImport.Exception(err);
        }

        [DllImport(@"Kernel32", EntryPoint = "LoadLibrary", SetLastError = true)]
        protected static extern IntPtr LoadLibrary(string lib);

        [DllImport(@"Kernel32", EntryPoint = "FreeLibrary")]
        protected static extern bool FreeLibrary(IntPtr handle);

        [DllImport(@"Kernel32", EntryPoint = "GetProcAddress", CharSet = CharSet.Ansi, SetLastError = true)]
        protected static extern IntPtr GetProcAddress(IntPtr handle, string name);

        [DllImport(@"Kernel32", EntryPoint = "GetLastError")]
        protected static extern uint GetLastError();

    protected void _LoadLibrary(string lib)
        {
            // 当前其实默认已经初始化成功，不需要显式加载
            // 不过，这样做可以做显式检查

            if (IntPtr.Zero != _handle)
            {
                // Each instance loads one library, and a second load throws before the first
                // handle could be overwritten.
                throw new InvalidOperationException();
            }
            _handle = LoadLibrary(lib);
            if (IntPtr.Zero == _handle)
            {
                ThrowLastError();
            }
        }

        #region 加载函数

        protected void _LoadFunctions(object o, System.Reflection.BindingFlags flags)
        {
            // Fields are found with the caller's binding flags, so protected fields in a derived
            // class need NonPublic and Instance.
            System.Reflection.FieldInfo[] fis = o.GetType().GetFields(flags);

            foreach (System.Reflection.FieldInfo fi in fis)
            {
                //load attributes    
                System.Object[] attrs = fi.GetCustomAttributes(typeof(LibraryImportAttribute), true);

                foreach(LibraryImportAttribute importAttribute in attrs)
                {
                    // A missing export throws from inside the loop, which leaves fields already
                    // assigned in place and the remaining ones null.
                    _AssignFunction(o, fi, importAttribute.Name);
                }
            }
        }

        protected void _AssignFunction(object o, System.Reflection.FieldInfo fi, string name)
        {
            IntPtr fn = GetProcAddress(_handle, name);
            if (IntPtr.Zero == fn)
            {
                ThrowLastError();
            }
            // The field's declared type must be a delegate type that matches the export's
            // signature, because the delegate is built from that type.
            Delegate function = Marshal.GetDelegateForFunctionPointer(fn, fi.FieldType);
            fi.SetValue(o, function);
        }

        #endregion

        protected void Initialize(object o, string lib, System.Reflection.BindingFlags flags)
        {
            // The library must be loaded first, because _AssignFunction resolves names against
            // _handle.
            _LoadLibrary(lib);
            _LoadFunctions(o, flags);
        }

        #region 强制的空析构

        ~LibraryImport()
        {
            // 不应该进行任何处理，因为可能不会执行。
        }
        #endregion

        protected IntPtr _handle;
    }

    /// <summary>
    /// Supplies the native reference-counting exports that Base uses; each property returns null
    /// until the fields have been bound.
    /// </summary>
    public class Library : LibraryImport
    {
        [LibraryImportAttribute("Base_Addref")]
        protected tFn_Addref _fnAddref;

        [LibraryImportAttribute("Base_QueryInterface")]
        protected tFn_QueryInterface _fnQueryInterface;

        [LibraryImportAttribute("Base_Release")]
        protected tFn_Release _fnRelease;

        public delegate int tFn_Addref(IntPtr p);
        public delegate int tFn_QueryInterface(IntPtr pUnknown, ref System.Guid iid, out IntPtr pInterface);
        public delegate int tFn_Release(IntPtr p);

        public tFn_QueryInterface QueryInterface
        {
            get { return _fnQueryInterface; }
        }

        public tFn_Addref Addref
        {
            get { return _fnAddref; }
        }

        public tFn_Release Release
        {
            get { return _fnRelease; }
        }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class LibraryImportAttribute : Attribute
    {
        public LibraryImportAttribute(string name)
        {
            _name = name;
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        protected string _name;
    }

    /// <summary>
    /// Turns a managed callback into a stdcall function pointer that native code can call with
    /// result, this and state pointers; that pointer works only while this object stays reachable.
    /// </summary>
    public class ResultCallback
    {
        public ResultCallback(tFnResultCallback callback)
        {
            _resultCallbackDelegate = new _tFnResultCallback(_ResultCallback);
            _pFnResultCallback = Marshal.GetFunctionPointerForDelegate(_resultCallbackDelegate);
            _callback = callback;
        }

        protected int _ResultCallback(
            IntPtr pResult,
            IntPtr pThis,
            IntPtr pState)
        {
            // Forwards the three pointers unchanged and returns the user callback's int result to
            // native code.
            return _callback(pResult, pThis, pState);
        }

        public IntPtr FunctionPointer
        {
            get { return _pFnResultCallback; }
        }

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        protected delegate int _tFnResultCallback(
            IntPtr pResult,
            IntPtr pThis,
            IntPtr pState);

        // base设计上当做C/C++层的class。_pFnResultCallback必须能永久有效，因此保留委托引用以避免被回收。
        protected IntPtr _pFnResultCallback;
        protected _tFnResultCallback _resultCallbackDelegate;
        public delegate int tFnResultCallback(
            IntPtr pResult,
            IntPtr pThis,
            IntPtr pState);

        protected tFnResultCallback _callback;
        
    }

}
