/*
 * Tests share creation and removal, share and folder permissions through Win32Security, and
 * connections through UseFolderWithCredentials. Each test instance works in its own temporary
 * directory. Folder descriptors are read back with SecurityDescriptor.GetFileSecurity, which
 * returns the descriptor last stored for the full path in a table kept for the process.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using Alvaza.IxvoTro;
using Microsoft.Win32.Security;
using Xunit;

public class Win32SecurityTests : IDisposable
{
	readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

	public void Dispose() { Directory.Delete(dir, true); }

	static SecurityDescriptor Folder(string path)
	{
		return SecurityDescriptor.GetFileSecurity(path, SECURITY_INFORMATION.DACL_SECURITY_INFORMATION);
	}

	[Fact]
	public void CreatesAndRemovesAShare()
	{
		Assert.True(Win32Security.CreateShare(dir, "TestShare", 0));
		// Share names compare without case, so "testshare" clashes with "TestShare", and a folder
		// that does not exist is refused.
		Assert.False(Win32Security.CreateShare(dir, "testshare", 0));
		Assert.False(Win32Security.CreateShare(Path.Combine(dir, "none"), "Other", 0));
		Win32Security.RemoveShare("TestShare");
		// Once removed, the name can be used again.
		Assert.True(Win32Security.CreateShare(dir, "TestShare", 0));
		Win32Security.RemoveShare("TestShare");
	}

	[Fact]
	public void ShareSecurityKeepsOneEntryForTheUser()
	{
		Win32Security.CreateShare(dir, "PermShare", 0);
		Win32Security.SetShareSecurityPermissions(null, "PermShare", "bob", AccessType.GenericRead);
		Win32Security.SetShareSecurityPermissions(null, "PermShare", "bob", AccessType.GenericWrite);

		// GetShareInfo is private and reached by reflection. Its shi502_security_descriptor
		// pointer is read back through the IntPtr constructor, which expects the length-prefixed
		// layout that SecDesc writes.
		object info = typeof(Win32Security).GetMethod("GetShareInfo", BindingFlags.NonPublic | BindingFlags.Static)
			.Invoke(null, new object[] { null, "PermShare" });
		SecurityDescriptor sd = new SecurityDescriptor((IntPtr)info.GetType().GetField("shi502_security_descriptor").GetValue(info));
		// The descriptor is already copied into sd, so the share can go before the assertions.
		Win32Security.RemoveShare("PermShare");
		Assert.Equal("Administrator", sd.Owner.Name);
		// The second call replaces bob's entry rather than adding one, and the owner is set to
		// Administrator.
		AceAccessAllowed ace = Assert.Single(sd.Dacl);
		Assert.Equal("bob", ace.Sid.Name);
		Assert.Equal(AccessType.GenericWrite, ace.AccessType);
		// A share that does not exist gives a Win32Exception carrying this native code.
		Assert.Equal(2310, Assert.Throws<Win32Exception>(() => Win32Security.SetShareSecurityPermissions(null, "NoShare", "bob", AccessType.GenericRead)).NativeErrorCode);
	}

	[Fact]
	public void FolderPermissionsAddOrReplaceEntries()
	{
		string sub = Directory.CreateDirectory(Path.Combine(dir, "a", "b")).FullName;
		Win32Security.SetSecurityPermissions(sub, "alice", AccessType.GenericWrite);
		Win32Security.SetSecurityPermissions(sub, "bob", AccessType.GenericRead);
		// Entries for different users are kept, in the order they were added.
		Assert.Equal(new[] { "alice", "bob" }, Folder(sub).Dacl.ConvertAll(ace => ace.Sid.Name));

		// ReadOnly on the top folder reaches every folder below it. Each of them ends with a
		// single carol entry, GenericRead with both inherit flags.
		Win32Security.SetSecurityPermissions_ReadOnly(dir, "carol");
		foreach (string folder in new[] { dir, Path.Combine(dir, "a"), sub })
		{
			AceAccessAllowed ace = Assert.Single(Folder(folder).Dacl);
			Assert.Equal("carol", ace.Sid.Name);
			Assert.Equal(AccessType.GenericRead, ace.AccessType);
			Assert.Equal(AceFlags.ContainerInherit | AceFlags.ObjectInherit, ace.Flags);
		}
		Win32Security.SetSecurityPermissions_ReadWrite(sub, "dave");
		// ReadWrite also leaves a single entry, with read and write combined.
		Assert.Equal(AccessType.GenericRead | AccessType.GenericWrite, Assert.Single(Folder(sub).Dacl).AccessType);

		// A missing folder fails with a Win32Exception here and with DirectoryNotFoundException
		// from ReadOnly.
		Assert.Throws<Win32Exception>(() => Win32Security.SetSecurityPermissions(Path.Combine(dir, "none"), "bob", AccessType.GenericRead));
		Assert.Throws<DirectoryNotFoundException>(() => Win32Security.SetSecurityPermissions_ReadOnly(Path.Combine(dir, "none"), "bob"));
	}

	[Fact]
	public void ConnectsToAShareOfThisMachineForTheObjectsLife()
	{
		Win32Security.CreateShare(dir, "UseShare", 0);
		string remote = @"\\localhost\UseShare";
		try
		{
			// The connection lasts for the using block and is closed by Dispose.
			using (new UseFolderWithCredentials(remote, "DOMAIN", "erin", "secret"))
			{
				// Another user while connected is accepted, and leaves the connection alone.
				new UseFolderWithCredentials(remote, null, "frank", "other").Dispose();
				// Use reports FailAlreadyConnected while erin's connection is open.
				Assert.Equal(UseFolderWithCredentials.FailAlreadyConnected, UseFolderWithCredentials.Use(remote, null, "frank", "other"));
			}
			// After Dispose, Close finds nothing to close and returns this code.
			Assert.Equal(2250, UseFolderWithCredentials.Close(remote));

			// A local path is accepted without error.
			new UseFolderWithCredentials(Path.Combine(dir, "local"), null, "erin", "secret").Dispose();
			// A missing share and an unknown host are told apart by their native error codes.
			Assert.Equal(67, Assert.Throws<Win32Exception>(() => new UseFolderWithCredentials(@"\\localhost\NoShare", null, "erin", "x")).NativeErrorCode);
			Assert.Equal(53, Assert.Throws<Win32Exception>(() => new UseFolderWithCredentials(@"\\elsewhere\UseShare", null, "erin", "x")).NativeErrorCode);
		}
		finally
		{
			Win32Security.RemoveShare("UseShare");
		}
	}
}
