/*
 * Declares the Netapi32.dll share functions for adding, deleting, reading and changing shares,
 * together with the status codes, share type values and the SHARE_INFO_502 layout they exchange.
 * Callers pass information level 502 and move a SHARE_INFO_502 through the IntPtr buffers.
 */
using System;
using System.Runtime.InteropServices;

namespace Alvaza.IxvoTro
{

	class NetApi32
	{
		// Define the NetShareAdd function in the NetApi32 DLL.
		[DllImport("Netapi32.dll")]
		public static extern int NetShareAdd(
			[MarshalAs(UnmanagedType.LPWStr)] string strServer,
			int dwLevel, 
			IntPtr buf,
			IntPtr parm_err);

        [DllImport("Netapi32.dll")]
        public static extern int NetShareDel(
            [MarshalAs(UnmanagedType.LPWStr)] string strServer, 
            [MarshalAs(UnmanagedType.LPWStr)] string shareName,
            int reserved);


        /// <summary>
        /// buf must point to a pointer-sized slot. On success the function writes the address of a
        /// buffer it allocates into that slot, so callers read it with Marshal.ReadIntPtr before
        /// converting it.
        /// </summary>
        [DllImport("Netapi32.dll")]
        public static extern int NetShareGetInfo(
            [MarshalAs(UnmanagedType.LPWStr)] string strServer, 
            [MarshalAs(UnmanagedType.LPWStr)] string shareName,
            int dwLevel,
            IntPtr buf);

         [DllImport("Netapi32.dll")]
        public static extern int NetShareSetInfo(
            [MarshalAs(UnmanagedType.LPWStr)] string strServer, 
            [MarshalAs(UnmanagedType.LPWStr)] string shareName,
            int dwLevel,
            IntPtr buf,
            IntPtr parm_err);


		// Define the NERR_Success constant.
		public enum NetError : int
		{
            NERR_Success = 0,
			/// <summary>
			/// The codes below are offsets from this base; for example NERR_DuplicateShare is 2100
			/// + 18 = 2118.
			/// </summary>
			NERR_BASE = 2100,
			NERR_UnknownDevDir = (NERR_BASE + 16),
			NERR_DuplicateShare = (NERR_BASE + 18),
			NERR_BufTooSmall = (NERR_BASE + 23)
		}

        public enum SHARE_TYPE :ulong
        {
            STYPE_DISKTREE =  0x00000000,
            STYPE_PRINTQ = 0x00000001,
            STYPE_DEVICE = 0x00000002,
            STYPE_IPC = 0x00000003,
            /// <summary>
            /// This is a high-bit flag combined with a base type, and it still fits when cast to
            /// the uint shi502_type.
            /// </summary>
            STYPE_SPECIAL = 0x80000000,
        }


        // Define the SHARE_INFO_502 structure.
        
        public struct SHARE_INFO_502
        {
            /// <summary>
            /// Field order and types must match the native layout, since the struct is copied field
            /// by field to and from unmanaged memory.
            /// </summary>
            [MarshalAs(UnmanagedType.LPWStr)]
            public string shi502_netname;
            public uint shi502_type;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string shi502_remark;
            public int shi502_permissions;
            /// <summary>
            /// A value of -1 means no limit on concurrent connections.
            /// </summary>
            public int shi502_max_uses;
            public int shi502_current_uses;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string shi502_path;      
            public IntPtr shi502_passwd;  
            public int shi502_reserved;
            /// <summary>
            /// IntPtr.Zero means the share carries no security descriptor.
            /// </summary>
            public IntPtr shi502_security_descriptor;
        }
	}
}
