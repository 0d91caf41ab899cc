// Stand-in for Microsoft.Win32.Security, the Windows security library that Win32Security.cs
// imports; no registry serves it. It holds only the types and members that Win32Security calls.
// A Sid holds an account name, since there is no account database here, and a table in the
// process stands in for the file system's ACLs.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;

namespace Microsoft.Win32.Security
{
	public enum SECURITY_INFORMATION : uint
	{
		DACL_SECURITY_INFORMATION	= 0x00000004,
	}

	[Flags]
	public enum AccessType : uint
	{
		GenericWrite	= 0x40000000,
		GenericRead		= 0x80000000,
	}

	[Flags]
	public enum AceFlags : byte
	{
		ObjectInherit		= 0x01,
		ContainerInherit	= 0x02,
	}

	public class Win32
	{
		public static IntPtr AllocGlobal(int size)
		{
			return Marshal.AllocHGlobal(size);
		}
	}

	/// <summary>
	/// An account, by its name. Names compare without case.
	/// </summary>
	public class Sid
	{
		public readonly string Name;

		public Sid(string name)
		{
			Name = name;
		}
	}

	public class AceAccessAllowed
	{
		public readonly Sid Sid;
		public readonly AccessType AccessType;
		public readonly AceFlags Flags;

		public AceAccessAllowed(Sid sid, AccessType accessType)
			: this(sid, accessType, 0)
		{}

		public AceAccessAllowed(Sid sid, AccessType accessType, AceFlags flags)
		{
			Sid = sid;
			AccessType = accessType;
			Flags = flags;
		}
	}

	/// <summary>
	/// A DACL is the list of its entries.
	/// </summary>
	public class Dacl : List<AceAccessAllowed>
	{
		public void AddAce(AceAccessAllowed ace)
		{
			Add(ace);
		}

		public void RemoveAces(Sid sid)
		{
			RemoveAll(ace => string.Equals(ace.Sid.Name, sid.Name, StringComparison.OrdinalIgnoreCase));
		}
	}

	public class SecurityDescriptor
	{
		/// <summary>
		/// The descriptor last stored for each path, in the form that SecDesc writes.
		/// </summary>
		private static readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();

		private Dacl dacl = new Dacl();
		public Sid Owner;

		public SecurityDescriptor()
		{
		}

		/// <summary>
		/// Reads a descriptor that SecDesc wrote into unmanaged memory.
		/// </summary>
		public SecurityDescriptor(IntPtr secDesc)
			: this(Copy(secDesc))
		{}

		private SecurityDescriptor(byte[] bytes)
		{
			BinaryReader reader = new BinaryReader(new MemoryStream(bytes));
			if (reader.ReadBoolean())
				Owner = new Sid(reader.ReadString());
			for (int n = reader.ReadInt32(); n > 0; n--)
				dacl.AddAce(new AceAccessAllowed(new Sid(reader.ReadString()),
					(AccessType)reader.ReadUInt32(), (AceFlags)reader.ReadByte()));
		}

		public Dacl Dacl
		{
			get { return dacl; }
		}

		public void SetDacl(Dacl dacl)
		{
			this.dacl = dacl;
		}

		public void AllocateAndInitializeSecurityDescriptor()
		{
			Owner = null;
			dacl = new Dacl();
		}

		/// <summary>
		/// The whole descriptor in unmanaged memory, which stays valid: its length, then the owner
		/// and the entries.
		/// </summary>
		public IntPtr SecDesc
		{
			get
			{
				byte[] bytes = ToBytes();
				IntPtr secDesc = Marshal.AllocHGlobal(4 + bytes.Length);
				Marshal.WriteInt32(secDesc, bytes.Length);
				Marshal.Copy(bytes, 0, secDesc + 4, bytes.Length);
				return secDesc;
			}
		}

		public static SecurityDescriptor GetFileSecurity(string path, SECURITY_INFORMATION info)
		{
			if (!File.Exists(path) && !Directory.Exists(path))
				throw new Win32Exception(2);
			byte[] stored;
			lock (files)
			{
				if (files.TryGetValue(Path.GetFullPath(path), out stored))
					return new SecurityDescriptor(stored);
			}
			return new SecurityDescriptor();
		}

		public void SetFileSecurity(string path, SECURITY_INFORMATION info)
		{
			lock (files)
			{
				files[Path.GetFullPath(path)] = ToBytes();
			}
		}

		private byte[] ToBytes()
		{
			MemoryStream stream = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(stream);
			writer.Write(Owner != null);
			if (Owner != null)
				writer.Write(Owner.Name);
			writer.Write(dacl.Count);
			foreach (AceAccessAllowed ace in dacl)
			{
				writer.Write(ace.Sid.Name);
				writer.Write((uint)ace.AccessType);
				writer.Write((byte)ace.Flags);
			}
			return stream.ToArray();
		}

		private static byte[] Copy(IntPtr secDesc)
		{
			byte[] bytes = new byte[Marshal.ReadInt32(secDesc)];
			Marshal.Copy(secDesc + 4, bytes, 0, bytes.Length);
			return bytes;
		}
	}
}
