using System;
using System.IO;
using System.Text;
using ID3Net;
using Xunit;

public class ID3NetTests
{
	/// <summary>
	/// The text of an ID3v2.3 frame: ten bytes of header (id, big-endian size, flags), then an
	/// encoding byte and the text.
	/// </summary>
	static string Frame(byte[] file, string id)
	{
		int at = Encoding.GetEncoding(28591).GetString(file).IndexOf(id);
		Assert.True(at >= 0, id + " is missing");
		int size = file[at + 4] << 24 | file[at + 5] << 16 | file[at + 6] << 8 | file[at + 7];
		return Encoding.GetEncoding(28591).GetString(file, at + 11, size - 1).TrimEnd('\0');
	}

	[Fact]
	public void TagsAFileThroughId3lib()
	{
		string file = Path.GetTempFileName();
		byte[] audio = new byte[4096];
		new Random(3).NextBytes(audio);
		File.WriteAllBytes(file, audio);

		ID3Tagger tagger = new ID3Tagger();
		tagger.Link(file);
		tagger.Artist = "The Artist";
		tagger.Title = "A Title";
		tagger.Album = "An Album";
		tagger.Year = "2005";
		tagger.GenreNumber = 17;
		tagger.Track = 2;
		tagger.__dtor();

		byte[] tagged = File.ReadAllBytes(file);
		Assert.Equal("ID3", Encoding.ASCII.GetString(tagged, 0, 3));
		Assert.Equal("The Artist", Frame(tagged, "TPE1"));
		Assert.Equal("A Title", Frame(tagged, "TIT2"));
		Assert.Equal("An Album", Frame(tagged, "TALB"));
		Assert.Equal("2005", Frame(tagged, "TYER"));
		Assert.Equal("(17)", Frame(tagged, "TCON"));
		Assert.Equal("2", Frame(tagged, "TRCK"));

		// Linking again reads the tag back; a genre given by name replaces the number.
		tagger = new ID3Tagger();
		tagger.Link(file);
		tagger.GenreString = "Ambient";
		tagger.__dtor();
		tagged = File.ReadAllBytes(file);
		Assert.Equal("Ambient", Frame(tagged, "TCON"));
		Assert.Equal("The Artist", Frame(tagged, "TPE1"));
		File.Delete(file);
	}

	[Fact]
	public void GenreKeepsItsIdAndName()
	{
		ID3Genre genre = new ID3Genre(17, "Rock");
		Assert.Equal(17, genre.Id);
		Assert.Equal("Rock", genre.Name);
		genre.Name = "Blues";
		Assert.Equal("Blues", genre.Name);
	}
}
