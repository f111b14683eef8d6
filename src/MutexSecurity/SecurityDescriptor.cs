using System;
using System.Runtime.InteropServices;

namespace MutexSecurity
{
    public class SecurityDescriptor
    {
        private const byte SECURITY_DESCRIPTOR_REVISION = 1;
        private const ushort SE_DACL_PRESENT = 0x0004;

        /// <summary>
        /// Field order and types must match the Win32 absolute SECURITY_DESCRIPTOR layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SECURITY_DESC
        {
            public byte Revision;
            public byte Sbz1;
            public ushort Control;
            public IntPtr Owner;
            public IntPtr Group;
            public IntPtr Sacl;
            public IntPtr Dacl;
        }

        /// <summary>
        /// Fills a descriptor whose DACL is present and null, which gives every account access to
        /// the object it secures.
        /// </summary>
        public static void GetNullDaclSecurityDescriptor(out SECURITY_DESC sd)
        {
            sd = new SECURITY_DESC();
            sd.Revision = SECURITY_DESCRIPTOR_REVISION;
            sd.Control = SE_DACL_PRESENT;
            sd.Dacl = IntPtr.Zero;
        }
    }
}
