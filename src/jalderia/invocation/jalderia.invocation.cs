/*
 * Extracts attachment payloads from native envelopes by walking their sections, and supplies a
 * marshaler that reads a native GUID into a managed Guid.
 */
using System;
using System.Runtime.InteropServices;
using Interop.Core;

namespace jalderia.invocation
{
    public class EnvelopeTypes
    {
        public static Guid ATTACHMENT = new Guid("b388dbd8-d381-4d80-a011-53cedfd2227a");
    }

    /// <summary>
    /// Only the native-to-managed direction does any work, copying 16 bytes from the pointer, and
    /// nothing is freed because the native side owns that memory.
    /// </summary>
    public class GuidRef : ICustomMarshaler
    {

        #region ICustomMarshaler 成员

        public void CleanUpManagedData(object ManagedObj)
        {
            //原托管资源已由ICustomMarshaler的调用者（方法执行过程中生成的，例如参数的ref值的临时内存）释放
        }
        public void CleanUpNativeData(IntPtr pNativeData)
        {
            //C++用到的就是这个空间，不能随便释放
        }
        /// <summary>
        /// 返回要封送的类型数组的大小。此实现返回0。 
        /// </summary>
        /// <returns></returns>
        public int GetNativeDataSize()
        {
            return 0;
        }
        public IntPtr MarshalManagedToNative(object ManagedObj)
        {
            return IntPtr.Zero;
        }
        public object MarshalNativeToManaged(IntPtr pNativeData)
        {
            return Marshal.PtrToStructure(pNativeData, typeof(Guid));
        }
        /// <summary>
        /// 返回此实例的静态实现
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static ICustomMarshaler GetInstance(string s)
        {
            return new GuidRef();
        }
        #endregion
    }

    public class EnvelopeUtility
    {
        /// <summary>
        /// Returns a copy of the first section whose id is ATTACHMENT, or null when the envelope
        /// has none; any negative HRESULT from the envelope throws.
        /// </summary>
        public static unsafe byte[] GetAttachment(
            IEnvelope envelope,
            uint signature)
        {
            tCursor cursor;

            int hr = envelope.MoveFirst(out cursor);
            Interop.Core.Base.ThrowFailed(hr);

            // S_OK is 0, so the walk ends as soon as MoveFirst or MoveNext returns a positive,
            // non-error code.
            while (Interop.Core.Base.S_OK == hr) {
                tSectionHeader header;
                hr = envelope.GetHeader(ref cursor, out header);
                Interop.Core.Base.ThrowFailed(hr);

                if (EnvelopeTypes.ATTACHMENT == header.idSection) {
                    // The buffer is sized from the header and pinned with fixed so that native
                    // code writes the payload straight into it; the array keeps this size even if
                    // GetPayload changes cbSection.
                    byte[] payload = new byte[header.cbSection];
                    fixed (byte* p = payload) {
                        hr = envelope.GetPayload(ref cursor, ref header.cbSection, p);
                        Interop.Core.Base.ThrowFailed(hr);
                    }
                    return payload;
                }

                hr = envelope.MoveNext(ref cursor);
                Interop.Core.Base.ThrowFailed(hr);
            }

            return null;
        }
    }
}
