/*
 * Holds a genre id and name, keeping the name as an unmanaged ANSI copy that the Name getter reads
 * back as a string.
 */
using System.Runtime.InteropServices;

namespace ID3Net
{
	public class ID3Genre
	{
		private int genreId;
		private unsafe sbyte* genreName;

		public unsafe ID3Genre(int id, string name)
		{
			this.genreId = id;
			this.genreName = (sbyte*)Marshal.StringToHGlobalAnsi(name);
		}

		public int Id
		{
			get
			{
				return this.genreId;
			}
			set
			{
				this.genreId = value;
			}
		}

		public unsafe string Name
		{
			get
			{
				return new string(this.genreName);
			}
			set
			{
				// The previous copy is freed before the new one takes its place.
				Marshal.FreeHGlobal((System.IntPtr)this.genreName);
				this.genreName = (sbyte*)Marshal.StringToHGlobalAnsi(value);
			}
		}
	}
}
