/*
 * Tests the interop helpers: Base64 recognition of device ids, how the async callback wrapper
 * reports its delegate's result, and whether a ResultCallback's function pointer reaches the
 * managed delegate with its arguments intact.
 */
using System;
using System.Runtime.InteropServices;
using Interop.Core;
using jalderia.concurrency;
using Xunit;

namespace DirectoryLib.Tests
{
    public class InteropTests
    {
        [Fact]
        public void Base64HelperRecognizesEncodedIds()
        {
            string id = "multimedia://device/usb-camera-0";
            string encoded = Base64Helper.Encode(id);

            Assert.True(Base64Helper.IsEncoded(encoded));
            Assert.Equal(id, Base64Helper.Decode(encoded));
            // The plain id contains ':' and '-', which are not Base64 characters, so the parse
            // throws and the result is false.
            Assert.False(Base64Helper.IsEncoded(id));
            Assert.False(Base64Helper.IsEncoded(""));
            Assert.False(Base64Helper.IsEncoded(null));
            // A leading backslash is rejected before any parse, even though the rest is valid
            // Base64.
            Assert.False(Base64Helper.IsEncoded("\\QUJD"));
            // "QUJ" has three characters, which is not a multiple of four.
            Assert.False(Base64Helper.IsEncoded("QUJ"));
            Assert.True(Base64Helper.IsEncoded("QU JD"));
        }

        [Fact]
        public void AsyncCallbackTurnsAnExceptionIntoUnexpected()
        {
            JalderiaAsyncCallback callback = new JalderiaAsyncCallback(result => { throw new InvalidOperationException(); });
            // An exception from the delegate is caught and reported as E_UNEXPECTED.
            Assert.Equal(Base.E_UNEXPECTED, callback.OnComplete(null));

            // Otherwise the delegate's own return value, here 7, comes back unchanged.
            Assert.Equal(7, new JalderiaAsyncCallback(result => 7).OnComplete(null));
        }

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        delegate int NativeResultCallback(IntPtr pResult, IntPtr pThis, IntPtr pState);

        [Fact]
        public void ResultCallbackFunctionPointerReachesTheManagedCallback()
        {
            IntPtr seen = IntPtr.Zero;
            ResultCallback callback = new ResultCallback((pResult, pThis, pState) => { seen = pState; return 42; });

            // Mono hands back the delegate behind a managed thunk, so it is called without a cast.
            Delegate native = Marshal.GetDelegateForFunctionPointer(callback.FunctionPointer, typeof(NativeResultCallback));

            // The state pointer 5 passed in through the native pointer arrives unchanged in the
            // lambda, and the lambda's 42 is returned.
            Assert.Equal(42, native.DynamicInvoke(IntPtr.Zero, IntPtr.Zero, new IntPtr(5)));
            Assert.Equal(new IntPtr(5), seen);
        }
    }
}
