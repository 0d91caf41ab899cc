using System.Diagnostics;

namespace Alvaza.Diagnostics {
	/// <summary>
	/// Provides a set of properties and methods for debugging ALVAZA code.
	/// </summary>

	public sealed class Debug{
		
		/// <summary>
		/// A private constructor, because only the static members are meant to be used.
		/// </summary>
		Debug(){}

		/// <summary>
		/// Gets or sets a value indicating whether
		/// <see cref='System.Diagnostics.Debug.Flush'/> should be called on the
		/// <see cref='Debug.Listeners'/> after every write.
		/// </summary>
		public static bool AutoFlush{
			// These members forward to shared System.Diagnostics.Debug state, so changes affect
			// every Debug user in the process.
			get{return System.Diagnostics.Debug.AutoFlush;}
			set{System.Diagnostics.Debug.AutoFlush = value;}
		}

		/// <summary>
		/// Gets or sets the indent level.
		/// </summary>
		public static int IndentLevel{
			get{return System.Diagnostics.Debug.IndentLevel;}
			set{System.Diagnostics.Debug.IndentLevel = value; }
		}


		/// <summary>
		/// Gets or sets the number of spaces in an indent.
		/// </summary>
		public static int IndentSize{
			get{return System.Diagnostics.Debug.IndentSize;}
			set{System.Diagnostics.Debug.IndentSize = value;}
		}


		/// <summary>
		/// Gets the collection of listeners that is monitoring the debug output.
		/// </summary>
		public static TraceListenerCollection Listeners{
			get{return System.Diagnostics.Debug.Listeners;}
		}


		/// <summary>
		/// Checks for a condition; if the condition is <b>false</b>, outputs the call stack
		/// and displays a failure message box that shows the call stack.
		/// </summary>
		[Conditional("DEBUG")]
		public static void Assert(bool condition){
			// With [Conditional("DEBUG")], calls to these methods are removed from callers
			// compiled without DEBUG, and their arguments are not evaluated.
			System.Diagnostics.Debug.Assert(condition);
		}

		/// <summary>
		/// Checks for a condition; if the condition is <b>false</b>, outputs the call stack
		/// and a failure message.
		/// </summary>
		[Conditional("DEBUG")]
		public static void Assert(bool condition, string message){
			System.Diagnostics.Debug.Assert(condition, message);
		}		

		/// <summary>
		/// Checks for a condition; if the condition is <b>false</b>, outputs the call stack
		/// and failure messages.
		/// </summary>
		[Conditional("DEBUG")]
		public static void Assert(bool condition, string message, string detailMessage){
			System.Diagnostics.Debug.Assert(condition, message, detailMessage);
		}
		
		/// <summary>
		/// Closes the <see cref='Debug.Listeners'/> to flushed the
		/// output buffer and then closes each listener.
		/// </summary>
		[Conditional("DEBUG")]
		public static void Close(){
			System.Diagnostics.Debug.Close();
		}
						
		/// <summary>
		/// Displays an error message.
		/// </summary>
		[Conditional("DEBUG")]
		public static void Fail(string message){
			try{ 
				// Exceptions from listeners, such as a failing listener during Fail, are swallowed
				// so that diagnostics never interrupt the caller.
				System.Diagnostics.Debug.Fail(message);
			}
			catch {}
		}

		/// <summary>
		/// Displays a message, with an error message and a detailed error message.
		/// </summary>
		[Conditional("DEBUG")]
		public static void Fail(string message, string detailMessage){
			try{ 
				System.Diagnostics.Debug.Fail(message, detailMessage);		
			}		
			catch {}
		}
		
		/// <summary>
		/// Increases the current <see cref='Debug.IndentLevel'/> by one.
		/// </summary>	
		[Conditional("DEBUG")]
		public static void Indent(){
			System.Diagnostics.Debug.Indent();
		}

		/// <summary>
		///  Decreases the current <see cref='Debug.IndentLevel'/> by one.
		/// </summary>	
		[Conditional("DEBUG")]
		public static void Unindent(){
			System.Diagnostics.Debug.Unindent();
		}

		/// <summary>
		/// Writes a value
		/// to the trace listeners in the <see cref='Debug.Listeners'/> collection.
		/// </summary>	
		[Conditional("DEBUG")]
		public static void Write(object value){
			try{ 
				// The try/catch is present so that a faulty trace listener cannot propagate an
				// exception into application code.
				System.Diagnostics.Debug.Write(value);
			}
			catch {}
		}
		
		/// <summary>
		/// Writes a message
		/// to the trace listeners in the <see cref='Debug.Listeners'/> collection.
		/// </summary> 
		[Conditional("DEBUG")]
		public static void Write(string message){
			try{ 
				System.Diagnostics.Debug.Write(message);
			}
			catch {}
		}


		/// <summary>
		/// Writes a category name and a value to the trace
		/// listeners in <see cref='Debug.Listeners'/>
		/// collection.
		/// </summary>	
		[Conditional("DEBUG")]
		public static void Write(object value, string category){
			try{ 
				System.Diagnostics.Debug.Write(value, category);
			}
			catch {}

		}
		
		/// <summary>
		/// Writes a category name and message to the trace listeners in the
		/// <see cref='Debug.Listeners'/>
		/// collection.
		/// </summary> 
		[Conditional("DEBUG")]
		public static void Write(string message, string category){
			try{ 
				System.Diagnostics.Debug.Write(message, category);
			}
			catch {}
		}
	

		/// <summary>
		/// Writes a value 
		/// to the trace listeners in the <see cref='Debug.Listeners'/> collection 
		/// if a condition is <b>true</b>.
		/// </summary>
		[Conditional("DEBUG")]
		public static void WriteIf(bool condition, object value){
			try{ 
				System.Diagnostics.Debug.WriteIf(condition, value);
			}
			catch {}
		}
		
		/// <summary>
		/// Writes a message
		/// to the trace listeners in the <see cref='Debug.Listeners'/> collection
		/// if a condition is <b>true</b>.
		/// </summary>	
		[Conditional("DEBUG")]
		public static void WriteIf(bool condition, string message){
			try{ 
				System.Diagnostics.Debug.WriteIf(condition, message);
			}
			catch {}
		}


		/// <summary>
		/// Writes a category name and a value
		/// to the trace listeners in the <see cref='Debug.Listeners'/> collection if a condition is
		/// <b>true</b>.
		/// </summary>	
		[Conditional("DEBUG")]
		public static void WriteIf(bool condition, object value, string category){
			try{ 
				System.Diagnostics.Debug.WriteIf(condition, value, category);
			}
			catch {}
		}


		/// <summary>
		/// Writes a category name and a message
		/// to the trace listeners in the <see cref='Debug.Listeners'/> collection if a condition is
		/// <b>true</b>.
		/// </summary>	
		[Conditional("DEBUG")]
		public static void WriteIf(bool condition, string message, string category){
			try{ 
				System.Diagnostics.Debug.WriteIf(condition, message, category);
			}
			catch {}
		}
		
		/// <summary>
		/// Writes a value followed by 
		/// a line terminator to the trace listeners in the <see cref='Debug.Listeners'/> collection.
		/// </summary>		
		[Conditional("DEBUG")]
		public static void WriteLine(string component, object value){
			try{ 	
				// The component name is prefixed as "component: value". A null value gives
				// "component: ".
				System.Diagnostics.Debug.WriteLine(component + ": " + value);
			}
			catch {}
		}

		/// <summary>
		/// Writes a message followed by 
		/// a line terminator to the trace listeners in the <see cref='Debug.Listeners'/> collection.
		/// </summary>		
		[Conditional("DEBUG")]
		public static void WriteLine(string component, string message){
			try{ 
				System.Diagnostics.Debug.WriteLine(component + ": " + message); 
			}
			catch {}
		}

		/// <summary>
		/// Writes a category name and value
		/// followed by a line terminator to the trace listeners in
		/// the <see cref='Debug.Listeners'/> collection.
		/// </summary>	
		[Conditional("DEBUG")]
		public static void WriteLine(string component, object value, string category){
			try{ 
				System.Diagnostics.Debug.WriteLine(component + ": " + value, category);
			}
			catch {}
		}


		/// <summary>
		/// Writes a category name and message followed by a line terminator to the trace listeners in
		/// the <see cref='Debug.Listeners'/> collection.
		/// </summary>
		[Conditional("DEBUG")]
		public static void WriteLine(string component, string message, string category){
			try{ 
				System.Diagnostics.Debug.WriteLine(component + ": " + message, category);
			}
			catch {}
		}

		/// <summary>
		/// Writes a value
		/// followed by a line
		/// terminator to the trace listeners in the <see cref='Debug.Listeners'/>
		/// collection if a condition is <b>true</b>.
		/// </summary>	
		[Conditional("DEBUG")]
		public static void WriteLineIf(string component, bool condition, object value){
			try{ 
				// The prefix string is built even when the condition is false. Only the write is
				// skipped.
				System.Diagnostics.Debug.WriteLineIf(condition, component + ": " + value);
			}
			catch {}
		}


		/// <summary>
		/// Writes a message followed by a line terminator to the trace listeners in the
		/// <see cref='Debug.Listeners'/> 
		/// collection if a condition is <b>true</b>.
		/// </summary>	
		[Conditional("DEBUG")]
		public static void WriteLineIf(string component, bool condition, string message){
			try{ 
				System.Diagnostics.Debug.WriteLineIf(condition, component + ": " + message);
			}
			catch {}
		}

		/// <summary>
		/// Writes a category name and value
		/// followed by a line terminator to the trace listeners in the
		/// <see cref='Debug.Listeners'/> collection if a condition is <b>true</b>.
		/// </summary>	
		[Conditional("DEBUG")]
		public static void WriteLineIf(string component, bool condition, object value, string category){
			try{ 
				System.Diagnostics.Debug.WriteLineIf(condition, component + ": " + value, category);
			}
			catch {}
		}


		/// <summary>
		/// Writes a category name and message followed by a line terminator to the trace listeners in the
		/// <see cref='Debug.Listeners'/> collection if a condition
		/// is <b>true</b>.
		/// </summary>	
		[Conditional("DEBUG")]
		public static void WriteLineIf(string component, bool condition, string message, string category){
			try{ 
				System.Diagnostics.Debug.WriteLineIf(condition, component + ": " + message, category);
			}
			catch {}
		}
	}
}
