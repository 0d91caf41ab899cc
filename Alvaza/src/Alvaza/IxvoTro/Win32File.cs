/*
 * Declares kernel32 file functions and the flag enumerations they take. A handle returned by
 * CreateFile is passed to the read, write, seek, size and truncate calls and is released with
 * CloseHandle. Most imports set SetLastError, so a failure code can be read with
 * Marshal.GetLastWin32Error.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Alvaza.IxvoTro
{
	public class Win32File
	{
		/// <summary>
		/// These are bit flags that can be combined; for example, GENERIC_READ | GENERIC_WRITE
		/// gives 0xC0000000.
		/// </summary>
		public enum DesiredAccess : uint
		{
			GENERIC_WRITE               = 0x40000000,
			GENERIC_READ                = 0x80000000,
			GENERIC_EXECUTE             = 0x20000000,
			GENERIC_ALL                 = 0x10000000,        
		}

		/// <summary>
		/// NotShared blocks any other open of the file while this handle stays open.
		/// </summary>
		public enum ShareMode : int
		{
			NotShared       	= 0x00000000,
			FILE_SHARE_READ     = 0x00000001,
			FILE_SHARE_WRITE    = 0x00000002,
			FILE_SHARE_DELETE   = 0x00000004,
		}

		/// <summary>
		/// These values are sequential, not flags, so exactly one is passed.
		/// </summary>
		public enum CreationDisposition : int
		{
			CREATE_NEW        = 1,
			CREATE_ALWAYS     = 2,
			OPEN_EXISTING     = 3,
			OPEN_ALWAYS       = 4,
			TRUNCATE_EXISTING = 5,
		}

		public enum FlagsAndAttributes : uint
		{
			None						= 0x00000000,
			FILE_FLAG_WRITE_THROUGH		= 0x80000000,
			/// <summary>
			/// With this flag, transfer sizes and buffer addresses must be multiples of the sector
			/// size.
			/// </summary>
			FILE_FLAG_NO_BUFFERING		= 0x20000000,
		}

		public enum MoveMethod : uint
		{
			FILE_BEGIN		= 0,
			FILE_CURRENT	= 1,
			FILE_END		= 2,
		}

		/// <summary>
		/// On failure this returns INVALID_HANDLE_VALUE (-1), not IntPtr.Zero.
		/// </summary>
		[DllImport("Kernel32.dll", SetLastError=true)]
		public static extern IntPtr CreateFile(
			string FileName,
			DesiredAccess dwDesiredAccess,
			ShareMode dwShareMode,
			IntPtr lpSecurityAttributes,
			CreationDisposition dwCreationDisposition,
			FlagsAndAttributes dwFlagsAndAttributes,
			IntPtr hTemplateFile);

		[DllImport("Kernel32.dll")]
		public static extern uint GetLastError();
		
		[DllImport("Kernel32.dll", SetLastError=true)]
		public static extern Boolean CloseHandle(IntPtr handle);

		[DllImport("Kernel32.dll", SetLastError=true)]
		public static extern Boolean SetEndOfFile(IntPtr handle);

		/// <summary>
		/// A 64-bit offset is split across two arguments. For 5 GiB (0x140000000), lDistanceToMove
		/// is 0x40000000 and the high slot holds 1. The high slot then receives the new high part.
		/// </summary>
		[DllImport("Kernel32.dll", SetLastError=true)]
		public static extern uint SetFilePointer(
			IntPtr hFile,
			int lDistanceToMove,
			ref IntPtr lpDistanceToMoveHigh,
			MoveMethod moveMethod);

		[DllImport("Kernel32.dll", SetLastError=true)]
		public static extern Boolean WriteFile(
			IntPtr hFile,
			byte[] lpBuffer,
			uint nNumberOfBytesToWrite,
			out uint lpNumberOfBytesWritten,
			[In] ref NativeOverlapped lpOverlapped);

		/// <summary>
		/// This overload takes unmanaged memory; pass IntPtr.Zero as lpOverlapped for a synchronous
		/// write.
		/// </summary>
		[DllImport("Kernel32.dll", SetLastError=true)]
		public static extern Boolean WriteFile(
			IntPtr hFile,
			IntPtr lpBuffer,
			uint nNumberOfBytesToWrite,
			out uint lpNumberOfBytesWritten,
			IntPtr lpOverlapped);

		[DllImport("Kernel32.dll", SetLastError=true)]
		public static extern Boolean ReadFile(
			IntPtr hFile,
			IntPtr lpBuffer,
			uint nNumberOfBytesToRead,
			out uint lpNumberOfBytesRead,
			IntPtr lpOverlapped);

		/// <summary>
		/// Returns the low 32 bits and writes the high 32 bits into lpFileSizeHigh. For example, a
		/// size of 0x100000010 returns 0x10 and sets the high part to 1.
		/// </summary>
		[DllImport("Kernel32.dll", SetLastError=true)]
		public static extern uint GetFileSize(
			IntPtr hFile,
			ref IntPtr lpFileSizeHigh);
	}
}
