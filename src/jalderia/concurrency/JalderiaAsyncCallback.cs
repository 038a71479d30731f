/*
 * Adapts a managed completion delegate to the native asynchronous callback interface, so that
 * native code can report a finished operation to managed code.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Interop.Core;

namespace jalderia.concurrency
{
    public class JalderiaAsyncCallback : IAsyncCallback
    {
        public delegate int tFnOnComplete(IResult result);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        public virtual int OnComplete(IResult result)
        {
            // 异步回调不应抛出C++异常，将异常转换为错误码 E_UNEXPECTED。
            try
            {
                // Any managed exception, including the NullReferenceException from a null
                // delegate, becomes E_UNEXPECTED, so nothing unwinds into the native caller.
                return _fnComplete(result);
            }
            catch (System.Exception)
            {
                return Interop.Core.Base.E_UNEXPECTED;
            }
        }

        public JalderiaAsyncCallback(tFnOnComplete fnComplete)
        {
            _fnComplete = fnComplete;
        }

        protected tFnOnComplete _fnComplete;
    }
}
