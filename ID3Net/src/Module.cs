using System;
using System.Runtime.InteropServices;

namespace ID3Net
{
	/// <summary>
	/// id3lib's tag. Only pointers to it are handed around, so it has no members here.
	/// </summary>
	struct ID3_Tag
	{
	}

	/// <summary>
	/// P/Invoke declarations into id3lib (libid3). The ID3Tag_* functions are C exports; the
	/// ID3_Add* helpers are C++ functions, reached by their mangled names. C++ bool is one byte.
	/// </summary>
	unsafe class Module
	{
		private const string Id3Lib = "id3";

		[DllImport(Id3Lib)]
		public static extern ID3_Tag* ID3Tag_New();

		/// <summary>
		/// Parses the file's tags of the given types and links the tag to the file, which
		/// ID3Tag_Update then writes.
		/// </summary>
		[DllImport(Id3Lib, EntryPoint="ID3Tag_LinkWithFlags")]
		public static extern UIntPtr ID3_Link(ID3_Tag* tag, sbyte* fileName, ushort flags);

		[DllImport(Id3Lib)]
		public static extern int ID3Tag_Update(ID3_Tag* tag);

		[DllImport(Id3Lib)]
		public static extern void ID3Tag_Delete(ID3_Tag* tag);

		[DllImport(Id3Lib, EntryPoint="_Z12ID3_AddAlbumP7ID3_TagPKcb")]
		public static extern IntPtr ID3_AddAlbum(ID3_Tag* tag, sbyte* text, [MarshalAs(UnmanagedType.I1)] bool replace);

		[DllImport(Id3Lib, EntryPoint="_Z11ID3_AddYearP7ID3_TagPKcb")]
		public static extern IntPtr ID3_AddYear(ID3_Tag* tag, sbyte* text, [MarshalAs(UnmanagedType.I1)] bool replace);

		[DllImport(Id3Lib, EntryPoint="_Z13ID3_AddArtistP7ID3_TagPKcb")]
		public static extern IntPtr ID3_AddArtist(ID3_Tag* tag, sbyte* text, [MarshalAs(UnmanagedType.I1)] bool replace);

		[DllImport(Id3Lib, EntryPoint="_Z12ID3_AddTitleP7ID3_TagPKcb")]
		public static extern IntPtr ID3_AddTitle(ID3_Tag* tag, sbyte* text, [MarshalAs(UnmanagedType.I1)] bool replace);

		/// <summary>
		/// The genre number is a size_t, 64-bit here.
		/// </summary>
		[DllImport(Id3Lib, EntryPoint="_Z12ID3_AddGenreP7ID3_Tagmb")]
		public static extern IntPtr ID3_AddGenre(ID3_Tag* tag, ulong genre, [MarshalAs(UnmanagedType.I1)] bool replace);

		[DllImport(Id3Lib, EntryPoint="_Z12ID3_AddGenreP7ID3_TagPKcb")]
		public static extern IntPtr ID3_AddGenre(ID3_Tag* tag, sbyte* genre, [MarshalAs(UnmanagedType.I1)] bool replace);

		[DllImport(Id3Lib, EntryPoint="_Z12ID3_AddTrackP7ID3_Taghhb")]
		public static extern IntPtr ID3_AddTrack(ID3_Tag* tag, byte track, byte total, [MarshalAs(UnmanagedType.I1)] bool replace);
	}
}
