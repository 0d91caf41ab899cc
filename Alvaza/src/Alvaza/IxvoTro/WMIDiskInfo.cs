/*
 * Reads disk identity values through fixed WMI queries: the serial number of the first physical
 * drive, and the volume serial number and size of drive C:. Each property hands its query and
 * column name to internalQuery and returns the result as a string.
 */
using System;
using System.Diagnostics;
using System.Management;
using System.Security.Permissions;

namespace Alvaza.IxvoTro
{
    public class WMIDiskInfo
	{
		/// <summary>
		/// The backslashes are escaped twice, once for C# and once for WQL, so the Tag compared is
		/// \\.\PHYSICALDRIVE0.
		/// </summary>
		private const string DISKSERIALNUMBER = "select SerialNumber from Win32_PhysicalMedia where Tag = '\\\\\\\\.\\\\PHYSICALDRIVE0'";
        private const string VOLUMESERIALNUMBER = "select VolumeSerialNumber from Win32_LogicalDisk  where DeviceID = 'C:'";
		private const string DISKSIZE = "select Size from Win32_LogicalDisk where DeviceID = 'C:'";   

		public WMIDiskInfo()
		{
		}

		public string VolumeSerialNumber
		{
			get
			{
				return internalQuery(VOLUMESERIALNUMBER, "VolumeSerialNumber");
			}
		}

        public string DiskSerialNumber
		{
			get
			{
                  Trace.WriteLine("getting DiskSerialNumber");
				return internalQuery(DISKSERIALNUMBER, "SerialNumber");

			}
		}

		public string DiskSize
		{
			get
			{				
				return internalQuery(DISKSIZE, "Size");
			}
		}

		/// <summary>
		/// Returns "" when the query matches no rows and null when any exception occurs, which
		/// includes a missing or null column.
		/// </summary>
		private string internalQuery(string objectQuery, string item)
		{
			Trace.WriteLine(objectQuery + " " + item);
			try
			{
				String itemValue = "";

				ManagementObjectSearcher searcher = new ManagementObjectSearcher(objectQuery);
				ManagementObjectCollection objCollection = searcher.Get();
				// Each row overwrites itemValue, so when several rows match, the last one wins.
				foreach (ManagementObject objInst in objCollection)
				{
					Trace.WriteLine("item = : " + item + " Value = : " + objInst[item].ToString());
					itemValue = objInst[item].ToString(); 
				}
				return itemValue;
			}
			catch (Exception ee)
			{
                Trace.WriteLine(ee.ToString());
				Trace.WriteLine(objectQuery);
				return null;
			}
			
		}
	}
}
