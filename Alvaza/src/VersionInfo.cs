/// <summary>
/// Holds a four-part dotted version string as a compile-time constant, fixed at build.
/// </summary>
class VersionInfo {
	public const string VersionString="3.1.11.0";
}
