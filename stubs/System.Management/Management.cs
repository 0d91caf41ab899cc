// Stand-in for System.Management: WMI is a Windows service that these machines lack, and Mono's
// own System.Management throws NotImplementedException. It holds only the members that
// WMIDiskInfo calls, and evaluates WQL of the form "select P from C where K = 'V'" against rows
// read from this machine: Win32_LogicalDisk has one row, C:, standing for the root file system,
// and Win32_PhysicalMedia a row for each disk under /sys/block that has a device link.
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace System.Management
{
	public class ManagementBaseObject
	{
		private readonly Dictionary<string, object> properties;

		internal ManagementBaseObject(Dictionary<string, object> properties)
		{
			this.properties = properties;
		}

		public object this[string propertyName]
		{
			get { return properties[propertyName]; }
		}
	}

	public class ManagementObject : ManagementBaseObject
	{
		internal ManagementObject(Dictionary<string, object> properties)
			: base(properties)
		{}
	}

	public class ManagementObjectCollection
	{
		private readonly List<ManagementObject> rows;

		internal ManagementObjectCollection(List<ManagementObject> rows)
		{
			this.rows = rows;
		}

		public ManagementObjectEnumerator GetEnumerator()
		{
			return new ManagementObjectEnumerator(rows.GetEnumerator());
		}

		public sealed class ManagementObjectEnumerator : IDisposable
		{
			private readonly IEnumerator<ManagementObject> rows;

			internal ManagementObjectEnumerator(IEnumerator<ManagementObject> rows)
			{
				this.rows = rows;
			}

			public ManagementBaseObject Current
			{
				get { return rows.Current; }
			}

			public bool MoveNext()
			{
				return rows.MoveNext();
			}

			public void Dispose()
			{
				rows.Dispose();
			}
		}
	}

	public class ManagementObjectSearcher
	{
		private static readonly Regex Wql = new Regex(
			@"^\s*select\s+\w+\s+from\s+(\w+)\s+where\s+(\w+)\s*=\s*'((?:[^'\\]|\\.)*)'\s*$",
			RegexOptions.IgnoreCase);

		private readonly string queryString;

		public ManagementObjectSearcher(string queryString)
		{
			this.queryString = queryString;
		}

		public ManagementObjectCollection Get()
		{
			Match query = Wql.Match(queryString);
			if (!query.Success)
				throw new ArgumentException("Invalid query: " + queryString);
			string key = query.Groups[2].Value;
			string value = Regex.Replace(query.Groups[3].Value, @"\\(.)", "$1");
			List<ManagementObject> found = new List<ManagementObject>();
			foreach (Dictionary<string, object> row in Rows(query.Groups[1].Value))
				if (string.Equals(Convert.ToString(row[key]), value, StringComparison.OrdinalIgnoreCase))
					found.Add(new ManagementObject(row));
			return new ManagementObjectCollection(found);
		}

		/// <summary>
		/// struct statvfs of x86-64 Linux: eleven 64-bit fields (f_frsize is the second, f_blocks
		/// the third, f_fsid the ninth), then six ints.
		/// </summary>
		[DllImport("libc", SetLastError = true)]
		private static extern int statvfs(string path, [Out] ulong[] buf);

		private static List<Dictionary<string, object>> Rows(string className)
		{
			List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
			if (string.Equals(className, "Win32_LogicalDisk", StringComparison.OrdinalIgnoreCase))
			{
				ulong[] vfs = new ulong[14];
				if (statvfs("/", vfs) != 0)
					throw new IOException("statvfs of / failed: " + Marshal.GetLastWin32Error());
				rows.Add(Row("DeviceID", "C:", "Size", vfs[2] * vfs[1], "VolumeSerialNumber", vfs[8].ToString("X")));
			}
			else if (string.Equals(className, "Win32_PhysicalMedia", StringComparison.OrdinalIgnoreCase))
			{
				string[] disks = Directory.GetFileSystemEntries("/sys/block");
				Array.Sort(disks, StringComparer.Ordinal);
				foreach (string disk in disks)
				{
					if (!Directory.Exists(Path.Combine(disk, "device")))
						continue;
					string serial = Path.Combine(disk, "serial");
					rows.Add(Row("Tag", @"\\.\PHYSICALDRIVE" + rows.Count,
						"SerialNumber", File.Exists(serial) ? File.ReadAllText(serial).Trim() : null));
				}
			}
			else
				throw new ArgumentException("Invalid class: " + className);
			return rows;
		}

		private static Dictionary<string, object> Row(params object[] namesAndValues)
		{
			Dictionary<string, object> row = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
			for (int i = 0; i < namesAndValues.Length; i += 2)
				row.Add((string)namesAndValues[i], namesAndValues[i + 1]);
			return row;
		}
	}
}
