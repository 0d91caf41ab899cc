using System.Diagnostics;

namespace Alvaza.Diagnostics {
	/// <summary>
	/// Provides a set of methods for tracing ALVAZA code.
	/// </summary>

	public sealed class Trace{
		
		/// <summary>
		/// A private constructor, because only the static members are meant to be used.
		/// </summary>
		Trace(){}

		/// <summary>
		/// Writes a value followed by 
		/// a line terminator to the trace listeners in the <see cref='System.Diagnostics.Trace.Listeners'/> collection.
		/// </summary>		
		[Conditional("TRACE")]
		public static void WriteLine(string component, object value){
			try{ 	
				System.Diagnostics.Trace.WriteLine(component + ": " + value);
			}
			catch {}
		}

		/// <summary>
		/// Writes a message followed by 
		/// a line terminator to the trace listeners in the <see cref='System.Diagnostics.Trace.Listeners'/> collection.
		/// </summary>		
		[Conditional("TRACE")]
		public static void WriteLine(string component, string message){
			try{ 
				System.Diagnostics.Trace.WriteLine(component + ": " + message); 
			}
			catch {}
		}
	}
}
