/*
 * Creates a named Win32 mutex through CreateMutexW, using security attributes built from the
 * descriptor that SecurityDescriptor.GetNullDaclSecurityDescriptor fills. The descriptor is copied
 * to unmanaged memory only for the call, and the handle is both stored and returned.
 */
using System;
using System.Runtime.InteropServices;

namespace MutexSecurity
{
    public class MutexCreator
    {
        private IntPtr Handle;

        [DllImport("Kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr CreateMutexW(ref SECURITY_ATT sa, bool bInitialOwner, string strName);

        [DllImport("Kernel32.dll", SetLastError = true)]
        private static extern bool ReleaseMutex(IntPtr hMutex);

        public MutexCreator()
        {
        }

        public IntPtr CreateMutexNoSecurity(bool bInitialOwner, string mutexName)
        {
            SecurityDescriptor.SECURITY_DESC pNewSD;
            SECURITY_ATT sa = new SECURITY_ATT();

            SecurityDescriptor.GetNullDaclSecurityDescriptor(out pNewSD);

            // The attributes hold a pointer, so the struct is copied into an unmanaged buffer of
            // its marshaled size.
            sa.lpSecurityDescriptor = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(SecurityDescriptor.SECURITY_DESC)));
            Marshal.StructureToPtr(pNewSD, sa.lpSecurityDescriptor, false);

            sa.bInheritHandle = false;
            // Win32 reads nLength as the marshaled size of the attributes struct.
            sa.nLength = Marshal.SizeOf(typeof(SECURITY_ATT));

            Handle = CreateMutexW(ref sa, bInitialOwner, mutexName);
            Marshal.FreeHGlobal(sa.lpSecurityDescriptor);

            return Handle;
        }

        /// <summary>
        /// Field order follows the Win32 SECURITY_ATTRIBUTES layout.
        /// </summary>
        internal struct SECURITY_ATT
        {
            public Int32 nLength;
            public IntPtr lpSecurityDescriptor;
            public Boolean bInheritHandle;
        }
    }
}
