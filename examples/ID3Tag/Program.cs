using System;
using ID3Net;

/// <summary>
/// Tags FILE through ID3Tagger: ID3Tag.exe FILE ARTIST TITLE ALBUM YEAR GENRE-NUMBER TRACK
/// </summary>
class Program
{
	static int Main(string[] args)
	{
		if (args.Length != 7)
		{
			Console.Error.WriteLine("usage: ID3Tag.exe FILE ARTIST TITLE ALBUM YEAR GENRE-NUMBER TRACK");
			return 2;
		}
		ID3Tagger tagger = new ID3Tagger();
		tagger.Link(args[0]);
		tagger.Artist = args[1];
		tagger.Title = args[2];
		tagger.Album = args[3];
		tagger.Year = args[4];
		tagger.GenreNumber = int.Parse(args[5]);
		tagger.Track = int.Parse(args[6]);
		tagger.__dtor();
		Console.WriteLine("Tagged " + args[0]);
		return 0;
	}
}
