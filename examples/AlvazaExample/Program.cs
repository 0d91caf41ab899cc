using System;
using System.IO;
using Alvaza.IxvoTro;
using IxvoTro;

/// <summary>
/// Copies SOURCE to DEST through the DirectIO streams, then prints this machine's disk info:
/// AlvazaExample.exe SOURCE DEST. A failure is reported through BaseException and the trace.
/// </summary>
class Program
{
	static int Main(string[] args)
	{
		if (args.Length != 2)
		{
			Console.Error.WriteLine("usage: AlvazaExample.exe SOURCE DEST");
			return 2;
		}
		try
		{
			Console.WriteLine("Copied " + Copy(args[0], args[1]) + " bytes");
		}
		catch (BaseException e)
		{
			return e.Code;
		}
		WMIDiskInfo disk = new WMIDiskInfo();
		Console.WriteLine("DiskSize: " + disk.DiskSize);
		Console.WriteLine("VolumeSerialNumber: " + disk.VolumeSerialNumber);
		Console.WriteLine("DiskSerialNumber: " + disk.DiskSerialNumber);
		return 0;
	}

	static long Copy(string source, string dest)
	{
		try
		{
			byte[] buffer = new byte[DirectIOReadStream.DefaultBlockSize];
			using (DirectIOReadStream reader = DirectIOReadStream.CreateReadStream(source, FileShare.Read))
			using (DirectIOWriteStream writer = DirectIOWriteStream.CreateWriteStream(dest, true))
			{
				for (int n; (n = reader.Read(buffer, 0, buffer.Length)) > 0; )
					writer.Write(buffer, 0, n);
				return writer.Length;
			}
		}
		catch (Exception e)
		{
			// With AlvaZaTraceLevel at Error or higher, the constructor dumps the report to the trace.
			throw new BaseException("AlvazaExample", 1, "Copy of " + source + " to " + dest + " failed", e, true);
		}
	}
}
