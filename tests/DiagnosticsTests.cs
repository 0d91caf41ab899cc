/*
 * Tests the Alvaza Trace and Debug wrappers, the Config trace switch, BaseException's report text,
 * serialization and dumping, and the assembly's version attributes. xUnit builds a new instance
 * for each test. Its constructor hooks a TextWriterTraceListener over a StringWriter into the
 * process-wide Trace.Listeners, and its Dispose unhooks it, so a test reads back what its own
 * trace calls wrote.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using IxvoTro;
using Xunit;

public class DiagnosticsTests : IDisposable
{
	readonly StringWriter output = new StringWriter();
	readonly TextWriterTraceListener listener;

	public DiagnosticsTests()
	{
		listener = new TextWriterTraceListener(output);
		System.Diagnostics.Trace.Listeners.Add(listener);
	}

	public void Dispose() { System.Diagnostics.Trace.Listeners.Remove(listener); }

	/// <summary>
	/// Throws from both write methods. It is attached only inside the try below, to show that a
	/// failing listener does not escape the wrappers.
	/// </summary>
	class FailingListener : TraceListener
	{
		public override void Write(string message) { throw new InvalidOperationException(); }
		public override void WriteLine(string message) { throw new InvalidOperationException(); }
	}

	class DiskException : BaseException
	{
		/// <summary>
		/// Sets the inherited name field, which the expected report uses as its heading, "Disk
		/// Summary".
		/// </summary>
		public DiskException(string message, Exception inner) : base(message, inner, false) { name = "Disk"; }
	}

	[Fact]
	public void DebugAndTraceWriteComponentAndMessage()
	{
		Alvaza.Diagnostics.Debug.WriteLine("Disk", "spinning up");
		Alvaza.Diagnostics.Trace.WriteLine("Share", (object)42);
		Alvaza.Diagnostics.Trace.WriteLine("Share", "made");
		// The Trace lines appear only when the test build defines TRACE, since the wrapper is
		// Conditional. Removing \r keeps the check independent of the platform's line terminator,
		// and the object cast picks the object overload.
		Assert.Equal("Disk: spinning up\nShare: 42\nShare: made\n", output.ToString().Replace("\r", ""));

		FailingListener failing = new FailingListener();
		System.Diagnostics.Trace.Listeners.Add(failing);
		// The test passes as long as neither call throws. The finally removes the listener so that
		// later writes in the process keep working.
		try
		{
			Alvaza.Diagnostics.Debug.WriteLine("Disk", "still fine");
			Alvaza.Diagnostics.Trace.WriteLine("Share", "still fine");
		}
		finally
		{
			System.Diagnostics.Trace.Listeners.Remove(failing);
		}
	}

	[Fact]
	public void ConfigFollowsTheSwitchInTheConfigFile()
	{
		// Expects the config file to set the switch to Error, so only TraceError is on.
		Assert.Equal(TraceLevel.Error, Config.GetConfig().CurrentTraceSwitch.Level);
		Assert.True(Config.TraceError);
		Assert.False(Config.TraceWarning);
		Assert.False(Config.TraceInfo);
		Assert.False(Config.TraceVerbose);
	}

	[Fact]
	public void FormatsAnExceptionChain()
	{
		string report = BaseException.Format(new Exception("outer", new IOException("inner")));
		string[] lines = report.Replace("\r", "").Split('\n');
		Assert.Equal(DateTime.Now.ToShortDateString(), lines[0]);
		Assert.Equal("Exception: System.Exception", lines[1]);
		Assert.Contains("Message: outer\n", report.Replace("\r", ""));
		Assert.Contains("Exception: System.IO.IOException\n", report.Replace("\r", ""));
		Assert.Contains("Message: inner\n", report.Replace("\r", ""));
	}

	[Fact]
	public void FormatsAReportHeadedByABaseExceptionInner()
	{
		// A BaseException inner heads the report with its name and numbers the chain from 1. These
		// exceptions were never thrown, and the expected entries show <not set> for method and
		// assembly.
		string report = BaseException.Format("disk", 7, "copy failed", new DiskException("disk full", new IOException("no space")));
		Assert.StartsWith("Disk Summary:\n----", report);
		Assert.Contains(" - copy failed\n\nException Details --- Error Stack\n", report);
		Assert.Contains("1) Method: <not set>\n    Assembly: <not set>\n    Message: \n    disk full\n", report);
		Assert.Contains("2) Method: <not set>\n    Assembly: <not set>\n    Message: \n    no space\n", report);
		// Any other inner gives the generic summary heading, and a null inner ends the report with
		// the unchained note.
		Assert.StartsWith("Exception Summary \n", BaseException.Format("disk", 7, "copy failed", new IOException("no space")));
		Assert.EndsWith("exception was not chained", BaseException.Format("disk", 7, "copy failed", null));
	}

	[Fact]
	public void KeepsCodeAndSourceThroughSerialization()
	{
		// False keeps the constructor from dumping the report to the trace.
		BaseException thrown = new BaseException("disk", 42, "copy failed", false);
		BinaryFormatter formatter = new BinaryFormatter();
		MemoryStream stream = new MemoryStream();
		formatter.Serialize(stream, thrown);
		stream.Position = 0;
		BaseException copy = (BaseException)formatter.Deserialize(stream);
		Assert.Equal(42, copy.Code);
		Assert.Equal("disk", copy.Source);
		Assert.Equal("copy failed", copy.Message);
	}

	[Fact]
	public void DumpsTheReportOnlyWhenAskedAndLogsThroughTrace()
	{
		// With false nothing reaches the listener, and with true the whole report does.
		new BaseException("disk", 1, "quiet", false);
		Assert.Equal("", output.ToString());
		BaseException logged = new BaseException("disk", 1, "loud", true);
		Assert.StartsWith("Exception Summary \n", output.ToString());
		Assert.Contains(" - loud\n\nexception was not chained", output.ToString());

		// Clearing the buffer leaves only Log's output, headed by the exception's type and
		// message.
		output.GetStringBuilder().Clear();
		logged.Log();
		Assert.StartsWith("Exception: IxvoTro.BaseException: loud", output.ToString());
	}

	[Fact]
	public void AlvazaCarriesItsVersions()
	{
		Assembly alvaza = typeof(BaseException).Assembly;
		// AssemblyVersion and AssemblyFileVersion come from VersionInfo.VersionString and the
		// informational version from MajorMinorBuildInfo.VersionString, with four and three parts
		// here.
		Assert.Equal(new Version(3, 1, 11, 0), alvaza.GetName().Version);
		Assert.Equal("3.1.11.0", alvaza.GetCustomAttribute<AssemblyFileVersionAttribute>().Version);
		Assert.Equal("3.1.11", alvaza.GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion);
	}
}
