using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Microsoft.Win32.Security;
using System.IO;
using Alvaza.Diagnostics;

namespace Alvaza.IxvoTro
{
	/// <summary>
	/// Collection of functions for creating shares and setting ACLs and ACEs
	/// </summary>
	public class Win32Security
	{

		
		/// <summary>
		/// Creates a share for a folder on the local machine
		/// </summary>
		/// <param name="folderName"></param>
		/// <param name="shareName"></param>
		/// <param name="access">Type of access</param>
		/// <returns>true if the share was created</returns>
		public static bool CreateShare(string folderName, string shareName, int access)
		{
			// The share is created on the local machine with a fixed description and no $ suffix.
			// A failure is traced and reported as false, not thrown.
			bool success = true;
			NetApi32.NetError res = CreateShare(null, folderName, shareName, "Description", false, access);
			String details = "directory:" + folderName + " share:" + shareName;			
			if (res != NetApi32.NetError.NERR_Success)
			{
				Trace.WriteLine(
					"Win32Security", 
					details + " create share failed with code - " + res.ToString());
				success = false;
			}
			return success;
		}

		/// <summary>
		/// Removes a share from the local machine
		/// </summary>
		/// <param name="shareName"></param>
		public static void RemoveShare(string shareName)
		{
			// Failures are only traced, so the caller cannot tell whether the share was removed.
			NetApi32.NetError res = RemoveShare(null, shareName);
			String details =  " share:" + shareName;			
			if (res != NetApi32.NetError.NERR_Success)
			{
				Trace.WriteLine(
					"Win32Security", 
					details + " remove share failed with code - " + res.ToString());
			}
		}

		/// <summary>
		/// Adds an access allowed ACE for a user to the DACL of a named folder
		/// </summary>
		/// <param name="folderName">Folder name as string</param>
		/// <param name="userID">UserName or Domain\UserName</param>
		/// <param name="type">Type of Access to the folder</param>
		public static void SetSecurityPermissions(string folderName, string userID, AccessType type)
		{
			SecurityDescriptor sd;
			Dacl dacl;
			
			// Existing entries are kept, and one more allow entry for the user is appended.
			sd = SecurityDescriptor.GetFileSecurity(folderName, SECURITY_INFORMATION.DACL_SECURITY_INFORMATION);
		
			//get dacl
			dacl = sd.Dacl;

			//create ace
			dacl.AddAce(new AceAccessAllowed(new Sid(userID), type));

			//add dacl to sd
			sd.SetDacl(dacl);
			//write sd
			sd.SetFileSecurity(folderName, SECURITY_INFORMATION.DACL_SECURITY_INFORMATION);

		}

		/// <summary>
		/// Gives the user a single allow entry on the share. When the share has no security
		/// descriptor, a new one is built that grants access to this user only.
		/// </summary>
		public static void SetShareSecurityPermissions(string strServer, string strShareName, string userId, AccessType type)
		{			
			SecurityDescriptor sd;
			Dacl dacl;

			NetApi32.SHARE_INFO_502 info502 = GetShareInfo(strServer, strShareName);
			// The pointer is also zero when the lookup failed, because GetShareInfo then returns
			// an empty structure.
			if (info502.shi502_security_descriptor != IntPtr.Zero)
			{
				sd = new SecurityDescriptor(info502.shi502_security_descriptor);
				dacl = sd.Dacl;			
				// Removing the user's old entries first keeps repeated calls from piling up
				// entries for the same user.
				dacl.RemoveAces(new Sid(userId)); 
				dacl.AddAce(new AceAccessAllowed(new Sid(userId), type));
				sd.SetDacl(dacl);
				info502.shi502_security_descriptor = sd.SecDesc;
			}
			else
			{
				// This DACL holds only this user's entry, so no one else gets access through the
				// share.
				sd = new SecurityDescriptor();
				sd.AllocateAndInitializeSecurityDescriptor();
				sd.Owner = new Sid("Administrator");
				dacl = new Dacl();
				dacl.AddAce(new AceAccessAllowed(new Sid(userId), type));			
				sd.SetDacl(dacl);
				info502.shi502_security_descriptor = sd.SecDesc;
			}
		
			SetShareInfo(strServer, strShareName, info502);			
		}

		/// <summary>
		/// Subfolders are handled depth first, before the parent. Each folder gets its own
		/// replacement DACL.
		/// </summary>
		public static void SetSecurityPermissions_ReadOnly(string folderName, string strUserName)
		{
            string[] dirs = Directory.GetDirectories(folderName);
            foreach (String Dir in dirs)
            {
                SetSecurityPermissions_ReadOnly(Dir,strUserName);
            }
            SetSecurity(folderName, strUserName, AccessType.GenericRead);            
		}

        public static void SetSecurityPermissions_ReadWrite(string folderName, string strUserName)
		{
            string[] dirs  = Directory.GetDirectories(folderName);
            foreach (String Dir in dirs)
            {
                SetSecurityPermissions_ReadWrite(Dir,strUserName);             
            } 
            SetSecurity(folderName, strUserName, AccessType.GenericRead | AccessType.GenericWrite);
		}

		/// <summary>
		/// The folder's DACL is replaced by a new one holding only this user's allow entry, marked
		/// to be inherited by subfolders and files. All other explicit entries are dropped.
		/// </summary>
		protected static void SetSecurity(string folderName, string strUserName, AccessType typeAce)
		{
			try
			{
				SecurityDescriptor sd = SecurityDescriptor.GetFileSecurity(folderName , SECURITY_INFORMATION.DACL_SECURITY_INFORMATION);
				Dacl dacl = new Dacl();

				Sid sid = new Sid(strUserName);

				dacl.AddAce(new AceAccessAllowed(sid, typeAce , AceFlags.ContainerInherit | AceFlags.ObjectInherit ));

				sd.SetDacl(dacl); 
				sd.SetFileSecurity(folderName , SECURITY_INFORMATION.DACL_SECURITY_INFORMATION);
			}
			catch
			{
				
				throw;
			}
		}

		/// <summary>
		/// When the lookup fails, this returns a default structure with a zero descriptor pointer.
		/// </summary>
		private static NetApi32.SHARE_INFO_502 GetShareInfo(string strServer, string strShareName)
		{
			NetApi32.SHARE_INFO_502 info502 = new NetApi32.SHARE_INFO_502();
			IntPtr buf = Win32.AllocGlobal(Marshal.SizeOf(info502));
			int ret = NetApi32.NetShareGetInfo(strServer, strShareName, 502, buf);
			if(ret == 0)
				info502 = (NetApi32.SHARE_INFO_502)Marshal.PtrToStructure(Marshal.ReadIntPtr(buf), typeof(NetApi32.SHARE_INFO_502));
			Marshal.FreeHGlobal(buf);
			return info502;
		}

		private static void SetShareInfo(string strServer, string strShareName, NetApi32.SHARE_INFO_502 sh502)
		{			
			IntPtr buf = Win32.AllocGlobal(Marshal.SizeOf(sh502));
			Marshal.StructureToPtr(sh502, buf, false);

			int ret = NetApi32.NetShareSetInfo(
				strServer,
				strShareName, 
				502, 
				buf, 
				IntPtr.Zero);
			Marshal.DestroyStructure(buf, typeof(NetApi32.SHARE_INFO_502));
			Marshal.FreeHGlobal(buf);
			if(ret != 0)
				throw new Win32Exception(ret);
		}

		
		private static NetApi32.NetError CreateShare(string strServer, string strPath, string strShareName, string strShareDesc, bool bAdmin, int access)
		{	
			NetApi32.SHARE_INFO_502 share = new NetApi32.SHARE_INFO_502();
			share.shi502_netname = strShareName;
			// A shared disk folder.
			share.shi502_type = (uint)NetApi32.SHARE_TYPE.STYPE_DISKTREE;

			if (bAdmin)
			{
				// A trailing $ hides the share from browse lists.
				share.shi502_type = (uint)NetApi32.SHARE_TYPE.STYPE_SPECIAL;
	
				// Tack a $ on the end of the share name to make it Admin
				share.shi502_netname = share.shi502_netname + "$";
			}

			share.shi502_permissions = access; 
			
			share.shi502_path = strPath;

			share.shi502_passwd = IntPtr.Zero;
			share.shi502_remark = strShareDesc;
			// No limit to number of concurrent connections
			share.shi502_max_uses = -1;
			share.shi502_security_descriptor = IntPtr.Zero;


			// A null or empty server means the local machine. A bare name gets the \\ prefix, so
			// "host" becomes "\\host".
			string availSvr = strServer;
			if(strServer != null && strServer.Length > 0)
			{
				availSvr = strServer;
				if(strServer[0] != '\\')
                    availSvr = @"\\" + strServer;
			}

			// Call the NetShareAdd function in Netapi32.dll
			// to create the new share.
			int size = Marshal.SizeOf(share);
			IntPtr buf = Marshal.AllocCoTaskMem(size);
			Marshal.StructureToPtr(share, buf, false);
			
			int ret = NetApi32.NetShareAdd(availSvr, 502, buf, IntPtr.Zero);
			// The buffer and its strings are only needed for the duration of the call.
			Marshal.DestroyStructure(buf, typeof(NetApi32.SHARE_INFO_502));
			Marshal.FreeCoTaskMem(buf);
			
			// Plain Win32 codes such as 5 are also cast here, and ToString then shows the number.
			return (NetApi32.NetError) ret;
		}

		private static NetApi32.NetError RemoveShare(string strServer, string shareName)
		{
			string availSvr = strServer;
			if(strServer != null && strServer.Length > 0)
			{
				availSvr = strServer;
				if(strServer[0] != '\\')
                    availSvr = @"\\" + strServer;
			}

			int ret = NetApi32.NetShareDel(availSvr, shareName, 0);
			return (NetApi32.NetError) ret;

		}
	}
}
