/*
 * Converts text to and from Base64 over UTF-8, tests whether a string parses as Base64, and
 * supplies a custom marshaler that turns a native pointer into a managed UTF-16 string in one
 * direction only. The Base64 helpers are independent static calls. The interop layer obtains the
 * marshaler through GetInstance, and the marshaler neither allocates nor frees native memory.
 */
using System;
using System.Runtime.InteropServices;
using jalderia.collections.directory;

public static class Base64Helper
{
    /// <summary>
    /// base64编码
    /// </summary>
    /// <param name="data">白文</param>
    /// <returns>密文</returns>
    public static string Encode(string data)
    {
        // The UTF-8 bytes are what gets encoded, so "AB" becomes the bytes 0x41 0x42 and the
        // result "QUI="; a null argument throws from GetBytes.
        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(data);
        return Convert.ToBase64String(bytes);
    }

    /// <summary>
    /// base64解码
    /// </summary>
    /// <param name="base64String">密文</param>
    /// <returns>白文</returns>
    public static string Decode(string base64String)
    {
        // Invalid Base64 throws FormatException here, while bytes that are not valid UTF-8 are
        // replaced by GetString rather than rejected.
        byte[] outputb = Convert.FromBase64String(base64String);
        return System.Text.Encoding.UTF8.GetString(outputb, 0, outputb.Length);
    }

    public static bool IsEncoded(string str)
    {
        try
        {
            if (string.IsNullOrEmpty(str))
            {
                return false;
            }
            if (str.StartsWith("\\"))
            {
                return false;
            }
            // The parse result is discarded and any exception falls to the catch; because
            // FromBase64String skips whitespace, the length check below counts characters without
            // spaces, so "QU JD" passes with a length of 4.
            Convert.FromBase64String(str);
            return str.Replace(" ", "").Length % 4 == 0;
        }
        catch
        {
            return false;
        }
    }

}

namespace jalderia.collections.directory
{
    public class StringRef : ICustomMarshaler
    {

        public void CleanUpManagedData(object ManagedObj)
        {
            //原托管资源已由ptu释放
        }

        /// <summary>
        /// 释放从Native切换到ManagedCode时Native的数据
        /// </summary>
        /// <param name="pNativeData"></param>
        public void CleanUpNativeData(IntPtr pNativeData)
        {
            //C++用到的就是这个空间
        }/// <summary>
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

            return Marshal.PtrToStringUni(pNativeData);  //不能是anis
        }
        /// <summary>
        /// 返回此实例的静态实现
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static ICustomMarshaler GetInstance(string s)
        {
            return new StringRef();
        }
    }
}
