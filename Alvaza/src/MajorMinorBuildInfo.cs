/// <summary>
/// Holds a three-part dotted version string as a compile-time constant, fixed at build.
/// </summary>
class MajorMinorBuildInfo
{
	public const string VersionString="3.1.11";
}
