/*
 * Tests DirectIOReadStream and DirectIOWriteStream against real files in a temporary directory,
 * made for each test instance and deleted with its contents in Dispose. Data files hold seeded
 * random bytes, so their content is reproducible. Sparse files put a few bytes past 4 GB without
 * writing the space before them. The tests check block-wise copying, seeking, and positions and
 * lengths beyond 32 bits. They check failures from a bad block size, a missing file, an unmapped
 * share mode and a full disk, and how truncation, appending and flushing shape the file.
 */
using System;
using System.Diagnostics;
using System.IO;
using Alvaza.IxvoTro;
using Xunit;

public class DirectIOTests : IDisposable
{
	/// <summary>
	/// A new Guid names the directory, so no two tests share files.
	/// </summary>
	readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

	public void Dispose() { Directory.Delete(dir, true); }

	string NewFile(string name, int length)
	{
		byte[] data = new byte[length];
		// Seeding with the length gives every file of that length the same bytes.
		new Random(length).NextBytes(data);
		File.WriteAllBytes(Path.Combine(dir, name), data);
		return Path.Combine(dir, name);
	}

	/// <summary>A sparse file whose only data is the given bytes at the given position.</summary>
	string SparseFile(long at, byte[] data)
	{
		string file = Path.Combine(dir, "big");
		using (FileStream stream = new FileStream(file, FileMode.Create))
		{
			// Seeking past the end and writing leaves a hole, so the file's length becomes at +
			// data.Length without writing the bytes before it.
			stream.Seek(at, SeekOrigin.Begin);
			stream.Write(data, 0, data.Length);
		}
		return file;
	}

	static byte[] Head(string file, int count)
	{
		byte[] head = new byte[count];
		// ReadWrite sharing lets this open a file that a writer still holds, as the flush test
		// needs.
		using (FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			stream.Read(head, 0, count);
		return head;
	}

	[Fact]
	public void CopiesWholeBlocksAndAPartialOneThroughBothStreams()
	{
		// The file is 197608 bytes: three whole 65536-byte blocks and 1000 more. Reads of 5000
		// bytes do not divide a block, so some of them straddle a block boundary.
		string source = NewFile("source", 3 * 65536 + 1000), copy = Path.Combine(dir, "copy");
		byte[] buffer = new byte[5000];
		using (DirectIOReadStream reader = DirectIOReadStream.CreateReadStream(source, FileShare.Read, 4096))
		using (DirectIOWriteStream writer = DirectIOWriteStream.CreateWriteStream(copy, true))
		{
			Assert.Equal(3 * 65536 + 1000, reader.Length);
			for (int n; (n = reader.Read(buffer, 0, buffer.Length)) > 0; )
				writer.Write(buffer, 0, n);
			Assert.Equal(reader.Length, reader.Position);
			Assert.Equal(reader.Length, writer.Length);
		}
		Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(copy));
	}

	[Fact]
	public void SeeksFromBeginAndFromCurrent()
	{
		string file = NewFile("seek", 20000);
		byte[] data = File.ReadAllBytes(file), read = new byte[100];
		using (DirectIOReadStream reader = DirectIOReadStream.CreateReadStream(file, FileShare.None, 4096))
		{
			// With 4096-byte blocks, 8150 lies in the second block, and the 100-byte read ends at
			// 8249 in the third. From 8250, a seek of -4250 lands on 4000.
			Assert.Equal(8150, reader.Seek(8150, SeekOrigin.Begin));
			reader.Read(read, 0, 100);
			Assert.Equal(new ArraySegment<byte>(data, 8150, 100), read);
			Assert.Equal(4000, reader.Seek(-4250, SeekOrigin.Current));
			reader.Read(read, 0, 100);
			Assert.Equal(new ArraySegment<byte>(data, 4000, 100), read);
			// Seeking from SeekOrigin.End is refused.
			Assert.Throws<ArgumentException>(() => reader.Seek(0, SeekOrigin.End));
		}
	}

	[Fact]
	public void ReadsAndSeeksBeyondFourGigabytes()
	{
		// The offset is 4 GB + 65526, so the 20-byte marker runs 10 bytes either side of a 65536
		// boundary above 2^32. The marker ends the file, so Position then equals Length.
		long at = (4L << 30) + 65536 - 10;
		byte[] marker = new byte[20], read = new byte[20];
		new Random(1).NextBytes(marker);
		string file = SparseFile(at, marker);
		using (DirectIOReadStream reader = DirectIOReadStream.CreateReadStream(file, FileShare.Read))
		{
			Assert.Equal(at, reader.Seek(at, SeekOrigin.Begin));
			Assert.Equal(20, reader.Read(read, 0, 20));
			Assert.Equal(marker, read);
			Assert.Equal(reader.Length, reader.Position);
		}
	}

	[Fact]
	public void ReportsAFailedRead()
	{
		// Unbuffered reads need whole sectors, so a block of 1000 bytes cannot be read.
		using (DirectIOReadStream reader = DirectIOReadStream.CreateReadStream(NewFile("odd", 5000), FileShare.Read, 1000))
			Assert.Throws<Exception>(() => reader.Read(new byte[10], 0, 10));
	}

	[Fact]
	public void RefusesAMissingFileAndAnUnmappedShare()
	{
		// A missing file, FileShare.Write and an append to a missing file each fail at creation,
		// the share mode with its own exception type.
		Assert.Throws<Exception>(() => DirectIOReadStream.CreateReadStream(Path.Combine(dir, "none"), FileShare.Read));
		Assert.Throws<NotSupportedException>(() => DirectIOReadStream.CreateReadStream(NewFile("f", 10), FileShare.Write));
		Assert.Throws<Exception>(() => DirectIOWriteStream.CreateWriteStreamAppend(Path.Combine(dir, "none"), 0));
	}

	[Fact]
	public void WithoutTruncationKeepsWholeBlocks()
	{
		string file = Path.Combine(dir, "blocks");
		byte[] data = File.ReadAllBytes(NewFile("data", 70000));
		using (DirectIOWriteStream writer = DirectIOWriteStream.CreateWriteStream(file, false))
			writer.Write(data, 0, data.Length);
		// Without truncation, the 70000 bytes leave the file at whole blocks, 131072 bytes, with
		// the data at its head.
		Assert.Equal(2 * 65536, new FileInfo(file).Length);
		Assert.Equal(data, Head(file, data.Length));
	}

	[Fact]
	public void AppendsAtTheGivenEndOfFile()
	{
		string file = NewFile("append", 70000);
		byte[] old = File.ReadAllBytes(file), added = { 1, 2, 3, 4, 5 };
		// Appending at 70000 keeps the old bytes and puts the five new ones right after them, for
		// 70005 in all.
		using (DirectIOWriteStream writer = DirectIOWriteStream.CreateWriteStreamAppend(file, old.Length))
		{
			writer.Write(added, 0, added.Length);
			Assert.Equal(70005, writer.Length);
		}
		byte[] head = Head(file, 70005);
		Assert.Equal(old, new ArraySegment<byte>(head, 0, 70000));
		Assert.Equal(added, new ArraySegment<byte>(head, 70000, 5));
	}

	[Fact]
	public void AppendsAndFlushesBeyondFourGigabytes()
	{
		// The three sevens end exactly at 4 GB + 70000. The two writes split by Flush must land
		// back to back after them, 13 bytes in all.
		long at = (4L << 30) + 70000;
		byte[] old = { 7, 7, 7 }, added = { 1, 2, 3, 4, 5 }, read = new byte[13];
		string file = SparseFile(at - 3, old);
		using (DirectIOWriteStream writer = DirectIOWriteStream.CreateWriteStreamAppend(file, at))
		{
			writer.Write(added, 0, 5);
			writer.Flush();
			writer.Write(added, 0, 5);
			Assert.Equal(at + 10, writer.Length);
		}
		using (FileStream stream = new FileStream(file, FileMode.Open))
		{
			stream.Seek(at - 3, SeekOrigin.Begin);
			stream.Read(read, 0, 13);
		}
		Assert.Equal(new byte[] { 7, 7, 7, 1, 2, 3, 4, 5, 1, 2, 3, 4, 5 }, read);
	}

	[Fact]
	public void ReportsAFullDisk()
	{
		string disk = Directory.CreateDirectory(Path.Combine(dir, "disk")).FullName;
		// A 64 KiB tmpfs cannot hold three 65536-byte blocks, and mounting it needs the rights to
		// mount. The lazy umount in the finally detaches it even while it is busy.
		Run("mount", "-t tmpfs -o size=64k tmpfs " + disk);
		try
		{
			DirectIOWriteStream writer = DirectIOWriteStream.CreateWriteStream(Path.Combine(disk, "full"), true);
			// The failure must surface from Write and again from Close.
			Assert.Throws<Exception>(() => writer.Write(new byte[3 * 65536], 0, 3 * 65536));
			Assert.Throws<Exception>(() => writer.Close());
		}
		finally
		{
			Run("umount", "-l " + disk);
		}
	}

	static void Run(string command, string arguments)
	{
		ProcessStartInfo start = new ProcessStartInfo(command, arguments) { UseShellExecute = false };
		using (Process process = Process.Start(start))
			process.WaitForExit();
	}

	[Fact]
	public void FlushWritesTheDataSoFarOnlyWhenObeyed()
	{
		string file = Path.Combine(dir, "flush");
		byte[] data = { 9, 8, 7 };
		using (DirectIOWriteStream writer = DirectIOWriteStream.CreateWriteStream(file, true))
		{
			// While ObeyFlush is false, Flush leaves the file empty. Once it is true, Flush writes
			// the three bytes.
			writer.ObeyFlush = false;
			writer.Write(data, 0, 3);
			writer.Flush();
			Assert.Equal(0, new FileInfo(file).Length);
			writer.ObeyFlush = true;
			writer.Flush();
			Assert.Equal(data, Head(file, 3));
		}
		// With truncation, the closed file is exactly the three bytes, not a whole block.
		Assert.Equal(data, File.ReadAllBytes(file));
	}
}
