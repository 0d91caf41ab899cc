/*
 * Defines a tag enumeration whose only member, Pcm, has the value 1.
 */
namespace Alvaza.IxvoTro
{
	public enum FormatTag
	{
		Pcm = 0x0001,
	}
}
