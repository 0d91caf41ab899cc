/*
 * Compares WMIDiskInfo with figures read separately on this machine: the root file system's size
 * from df, its fsid in hex from Python's statvfs, and the serial of the first disk under
 * /sys/block.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Alvaza.IxvoTro;
using Xunit;

public class WMIDiskInfoTests
{
	static string Run(string program, string arguments)
	{
		ProcessStartInfo start = new ProcessStartInfo(program, arguments) { RedirectStandardOutput = true, UseShellExecute = false };
		using (Process process = Process.Start(start))
			return process.StandardOutput.ReadToEnd().Trim();
	}

	[Fact]
	public void AnswersFromThisMachinesDisks()
	{
		WMIDiskInfo info = new WMIDiskInfo();
		Assert.Equal(Run("df", "-B1 --output=size /").Split('\n').Last().Trim(), info.DiskSize);
		Assert.Equal(Run("python3", "-c \"import os; print('%X' % os.statvfs('/').f_fsid)\""), info.VolumeSerialNumber);
		// Uses the same ordinal order and device-link filter as the Win32_PhysicalMedia rows, so
		// this is the first drive listed.
		string disk = Directory.GetFileSystemEntries("/sys/block").OrderBy(d => d, StringComparer.Ordinal)
			.First(d => Directory.Exists(Path.Combine(d, "device")));
		Assert.Equal(File.ReadAllText(Path.Combine(disk, "serial")).Trim(), info.DiskSerialNumber);
	}
}
