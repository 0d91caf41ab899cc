/*
 * Wraps a native ID3 tag handle. The constructor creates it, Link attaches it to a file by name,
 * and the write-only setters add album, year, artist, title, genre and track fields. __dtor then
 * updates the tag and deletes it, so calls should follow that order. Each string passes to native
 * code as a temporary ANSI copy, which is freed after the call.
 */
using System;
using System.Runtime.InteropServices;

namespace ID3Net
{
	public class ID3Tagger
	{
		/// <summary>
		/// Native tag handle owned by this object, created in the constructor and released only in
		/// __dtor.
		/// </summary>
		private unsafe ID3_Tag* m_ID3Tag;

		public unsafe ID3Tagger()
		{
			this.m_ID3Tag = Module.ID3Tag_New();
		}

		public unsafe void Link(string filename)
		{
			// StringToHGlobalAnsi allocates unmanaged memory that the caller must free with
			// FreeHGlobal.
			sbyte* ansiFileName = (sbyte*)Marshal.StringToHGlobalAnsi(filename);

			try
			{
				// parse the mp3 file and locate the id3 header
				Module.ID3_Link(this.m_ID3Tag, ansiFileName, 65535);

				Marshal.FreeHGlobal(new IntPtr(ansiFileName));
			}
			catch (Exception err)
			{
				// On failure the copy is freed here before rethrowing, so the buffer is released
				// on both paths.
				if (ansiFileName != null)
				{
					Marshal.FreeHGlobal(new IntPtr(ansiFileName));
				}
				throw err;
			}
		}

		public unsafe string Album {
			set {
				sbyte* ansiValue = (sbyte*)Marshal.StringToHGlobalAnsi(value);

				try
				{
					Module.ID3_AddAlbum(this.m_ID3Tag, ansiValue, true);

					Marshal.FreeHGlobal(new IntPtr(ansiValue));
				}
				catch (Exception err)
				{
					if (ansiValue != null)
					{
						Marshal.FreeHGlobal(new IntPtr(ansiValue));
					}
					throw err;
				}
			}
		}

		public unsafe string Year {
			set {
				sbyte* ansiValue = (sbyte*)Marshal.StringToHGlobalAnsi(value);

				try
				{
					Module.ID3_AddYear(this.m_ID3Tag, ansiValue, true);

					Marshal.FreeHGlobal(new IntPtr(ansiValue));
				}
				catch (Exception err)
				{
					if (ansiValue != null)
					{
						Marshal.FreeHGlobal(new IntPtr(ansiValue));
					}
					throw err;
				}
			}
		}

		public unsafe string Artist {
			set {
				sbyte* ansiValue = (sbyte*)Marshal.StringToHGlobalAnsi(value);

				try
				{
					Module.ID3_AddArtist(this.m_ID3Tag, ansiValue, true);

					Marshal.FreeHGlobal(new IntPtr(ansiValue));
				}
				catch (Exception err)
				{
					if (ansiValue != null)
					{
						Marshal.FreeHGlobal(new IntPtr(ansiValue));
					}
					throw err;
				}
			}
		}

		public unsafe string Title {
			set {
				sbyte* ansiValue = (sbyte*)Marshal.StringToHGlobalAnsi(value);

				try
				{
					Module.ID3_AddTitle(this.m_ID3Tag, ansiValue, true);

					Marshal.FreeHGlobal(new IntPtr(ansiValue));
				}
				catch (Exception err)
				{
					if (ansiValue != null)
					{
						Marshal.FreeHGlobal(new IntPtr(ansiValue));
					}
					throw err;
				}
			}
		}

		public unsafe int GenreNumber {
			set {
				// The uint cast turns a negative id into a large unsigned value; for example, -1
				// becomes 4294967295.
				Module.ID3_AddGenre(this.m_ID3Tag, (uint)value, false);
			}
		}

		public unsafe string GenreString {
			set {
				sbyte* ansiValue = (sbyte*)Marshal.StringToHGlobalAnsi(value);

				try
				{
					Module.ID3_AddGenre(this.m_ID3Tag, ansiValue, true);
				}
				finally
				{
					// The finally block frees the copy whether or not the native call throws.
					Marshal.FreeHGlobal(new IntPtr(ansiValue));
				}
			}
		}

		public unsafe int Track {
			set {
				// The byte cast keeps only the low 8 bits, so 300 is passed as 44.
				Module.ID3_AddTrack(this.m_ID3Tag, (byte)value, 0, false);
			}
		}

		/// <summary>
		/// Writes the tag into the linked file and frees it.
		/// </summary>
		public unsafe void __dtor()
		{
			// Update runs before Delete because it writes through the handle that Delete releases.
			Module.ID3Tag_Update(this.m_ID3Tag);
			Module.ID3Tag_Delete(this.m_ID3Tag);
			GC.SuppressFinalize(this);
		}
	}
}
