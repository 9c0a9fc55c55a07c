// Stand-in for the sample buffers (INSSBuffer) that the Windows Media Format SDK writer hands
// out. Like the SDK's, they are real COM objects, so Marshal.ReleaseComObject works on them.
using System;
using System.Runtime.InteropServices;

namespace WindowsMediaLib
{
    /// <summary>
    /// Each buffer is one block of unmanaged memory: a pointer to the shared vtable (IUnknown,
    /// then INSSBuffer's methods in declaration order), the reference count, the length, then the
    /// data. The block is freed when the count drops to zero.
    /// </summary>
    internal static class SampleBuffer
    {
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int QueryInterfaceFn(IntPtr self, ref Guid iid, out IntPtr ppv);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int RefCountFn(IntPtr self);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int GetPointerFn(IntPtr self, out IntPtr value);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int GetIntFn(IntPtr self, out int value);

        private const int S_OK = 0;
        private const int E_NOINTERFACE = unchecked((int)0x80004002);

        private static readonly Guid IID_IUnknown = new Guid("00000000-0000-0000-C000-000000000046");
        private static readonly Guid IID_INSSBuffer = typeof(INSSBuffer).GUID;

        private static readonly int RefCountOffset = IntPtr.Size;
        private static readonly int LengthOffset = IntPtr.Size * 2;
        private static readonly int DataOffset = IntPtr.Size * 4;

        private static readonly object refCountLock = new object();

        // Every buffer's vtable points at these, so they live as long as the process.
        private static readonly QueryInterfaceFn queryInterface = QueryInterface;
        private static readonly RefCountFn addRef = AddRef;
        private static readonly RefCountFn release = Release;
        private static readonly GetPointerFn getBuffer = GetBuffer;
        private static readonly GetIntFn getLength = GetLength;
        private static readonly IntPtr vtable = MakeVtable(queryInterface, addRef, release, getBuffer, getLength);

        public static INSSBuffer Create(int length)
        {
            var self = Marshal.AllocHGlobal(DataOffset + length);
            Marshal.WriteIntPtr(self, vtable);
            Marshal.WriteInt32(self, RefCountOffset, 1);
            Marshal.WriteInt32(self, LengthOffset, length);
            try
            {
                return (INSSBuffer)Marshal.GetObjectForIUnknown(self);
            }
            finally
            {
                // The runtime wrapper holds its own reference from here on.
                Marshal.Release(self);
            }
        }

        private static IntPtr MakeVtable(params Delegate[] methods)
        {
            var table = Marshal.AllocHGlobal(IntPtr.Size * methods.Length);
            for (int i = 0; i < methods.Length; ++i)
                Marshal.WriteIntPtr(table, i * IntPtr.Size, Marshal.GetFunctionPointerForDelegate(methods[i]));
            return table;
        }

        private static int QueryInterface(IntPtr self, ref Guid iid, out IntPtr ppv)
        {
            if (iid == IID_IUnknown || iid == IID_INSSBuffer)
            {
                AddRef(self);
                ppv = self;
                return S_OK;
            }
            ppv = IntPtr.Zero;
            return E_NOINTERFACE;
        }

        private static int AddRef(IntPtr self)
        {
            lock (refCountLock)
            {
                var count = Marshal.ReadInt32(self, RefCountOffset) + 1;
                Marshal.WriteInt32(self, RefCountOffset, count);
                return count;
            }
        }

        private static int Release(IntPtr self)
        {
            int count;
            lock (refCountLock)
            {
                count = Marshal.ReadInt32(self, RefCountOffset) - 1;
                Marshal.WriteInt32(self, RefCountOffset, count);
            }
            if (count == 0)
                Marshal.FreeHGlobal(self);
            return count;
        }

        private static int GetBuffer(IntPtr self, out IntPtr value)
        {
            value = self + DataOffset;
            return S_OK;
        }

        private static int GetLength(IntPtr self, out int value)
        {
            value = Marshal.ReadInt32(self, LengthOffset);
            return S_OK;
        }
    }
}
