using System;
using System.Runtime.InteropServices;

namespace Alvaza.IxvoTro
{
	/// <summary>
	/// Thin P/Invoke declarations over Kernel32 memory calls. Each enum value is passed unchanged as
	/// the native flag argument, so the numbers must match the Win32 constants.
	/// </summary>
	public class Win32Alloc
	{
		public enum AllocationType : uint
		{
			MEM_COMMIT		= 0x00001000,
			MEM_RELEASE		= 0x00008000,
		}

		public enum PageProtection : uint
		{
			ReadWrite		= 0x00000004,
		}

		/// <summary>
		/// Returns page-aligned memory, set to zero, that the caller must release with VirtualFree.
		/// </summary>
		[DllImport("Kernel32.dll", SetLastError=true)]
		public static extern IntPtr VirtualAlloc(
			IntPtr lpAddress,
			UIntPtr dwSize,
			AllocationType flAllocationType,
			PageProtection flProtect);

		[DllImport("Kernel32.dll", SetLastError=true)]
		public static extern Boolean VirtualFree(
			IntPtr lpAddress,
			UIntPtr dwSize,
			AllocationType dwFreeType);
	}
}
