using System;
using System.Text;
using Alvaza.Diagnostics;
using IxvoTro;


namespace IxvoTro
{
	/// <summary>
	/// Summary description for BaseException.
	/// </summary>
    [Serializable()]
    public class BaseException : ApplicationException
	{
		#region Data Members

        private int m_nCode;
        protected string name = "Exception";

		#endregion

		#region Constructors

		public BaseException()
		{
		}

		/// <summary>
		/// The chained constructor already dumps to the trace when bLog is true. Log then writes a
		/// second entry through Alvaza.Diagnostics.Trace.
		/// </summary>
		public BaseException(string sMessage, bool bLog)
			: this(sMessage, null, bLog)
		{
            if (bLog)
                Log();
		}

		public BaseException(string sMessage)
			: this(sMessage, null, true)
		{}

		public BaseException(string sMessage, Exception oInnerException)
			: this(null, 0, sMessage, oInnerException, true)
		{}

		public BaseException(string sMessage, Exception oInnerException, bool bLog)
			: this(null, 0, sMessage, oInnerException, bLog)
		{}

		public BaseException(object oSource, int nCode, string sMessage, bool bLog)
			: this(oSource, nCode, sMessage, null, bLog)
		{}

		/// <summary>
		/// The code is assigned before formatting, and the report is written to the trace only when
		/// bLog is true and Config.TraceError is on.
		/// </summary>
		public BaseException(object oSource, int nCode, string sMessage, 
			Exception oInnerException, bool bLog)
			: base(sMessage, oInnerException)
		{
			if (oSource != null)
				Source = oSource.ToString();

			Code = nCode;
            if (bLog)
                Dump(Format(oSource, nCode, sMessage, oInnerException));
		}

		/// <summary>
		/// Constructor called when serialized
		/// </summary>
		protected BaseException(System.Runtime.Serialization.SerializationInfo oInfo, 
			System.Runtime.Serialization.StreamingContext oContext)
			: base(oInfo, oContext)
		{
			// The key must match the one written in GetObjectData, or deserialization throws.
			m_nCode = oInfo.GetInt32("m_nCode");
		}
	
		#endregion


		#region ISerializable Members

		//-----------------------------------------------------------------
		// GetObjectData - Set up for serialization

		public override void GetObjectData(System.Runtime.Serialization.SerializationInfo oInfo, 
			System.Runtime.Serialization.StreamingContext oContext)
		{
			// The code is added before the base data. Both sides use the name "m_nCode".
			oInfo.AddValue("m_nCode", m_nCode, typeof(int));
			base.GetObjectData(oInfo, oContext);
		}

		#endregion

		#region Private methods

        private static void Dump(string sMessage)
        {
            System.Diagnostics.Trace.WriteLineIf(Config.TraceError, sMessage);
        }
        	

		#endregion

		#region Public methods

        /// <summary>
        /// Walks the whole InnerException chain outermost first, one block per exception.
        /// </summary>
        static public string Format( Exception ex ) {
            StringBuilder sb = new StringBuilder();
				
            sb.Append( DateTime.Now.ToShortDateString() + "\r\n" );

            Exception excep = ex;
            do {
                sb.Append("Exception: " + excep.GetType().ToString() + "\r\n");
                sb.Append("Source: " + excep.Source + "\r\n");
                if(excep.TargetSite != null)
                    sb.Append("TargetSite: "+excep.TargetSite.Name+"\r\n");
                sb.Append("Message: " + excep.Message + "\r\n");
                sb.Append("Stack: " + excep.StackTrace + "\r\n\r\n");

                excep=excep.InnerException;
            } while( excep != null );
            return sb.ToString();
        }
        
        /// <summary>
		/// Format message to be used for debugging or logging - this is done everywhere
		/// else, so this method consolidates this behavior for those times when we
		/// just need the message and don't want to instantiate a new exception.
		/// </summary>
		static public string Format(object oSource, int nCode, string sMessage, Exception oInnerException)
		{
			StringBuilder sb = new StringBuilder();
			string sErrorStack	 = null;
			string sMessageHeader;

			sErrorStack = BuildErrorStack(oInnerException);
            // This sets global Trace state for the whole process on every call, not just for this
            // report.
            System.Diagnostics.Trace.AutoFlush = true;

			sMessageHeader = "Exception Summary \n";
			// The header names the inner exception's type only when it is a BaseException. The
			// exception being formatted does not affect the header.
			if (oInnerException is IxvoTro.BaseException)
				sMessageHeader = ((IxvoTro.BaseException)oInnerException).Name + " Summary:\n";
			sb.Append(sMessageHeader)
            .Append("--------------------------------------------\n")
			.Append(DateTime.Now.ToShortDateString())
			.Append(":")
			.Append(DateTime.Now.ToShortTimeString())
			.Append(" - ")
            .Append(sMessage)
			.Append("\n\n")
			.Append(sErrorStack);

			return sb.ToString();
		}

		#endregion

		#region Public properties

		/// <summary>
		/// Application error code
		/// </summary>
		public int Code 
		{
			get {return m_nCode;}
			set {m_nCode = value;}
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Build a list of methods and their assemblies leading
		/// to the exception
		/// </summary>
		static private string BuildErrorStack(Exception a_oChainedException)
		{
			// The numbering starts at 1 for the outermost chained exception. The call stack
			// section lists only that outermost exception's trace.
			string sReturnValue = null;
			StringBuilder sb = new StringBuilder();
			int n = 1;
			Exception oCurrent = null;
			string sMethod = null;
			string sAssembly = null;

			//---------------------
			// Walk the stack

            if( a_oChainedException != null ) {
				sb.Append("Exception Details --- Error Stack\n").Append("-------------------------------------------\n");

				for (oCurrent = a_oChainedException;
					oCurrent != null;
					oCurrent = oCurrent.InnerException, n++)
				{
					//---------------------
					// Will the real target method please stand up?

					sMethod   = (oCurrent.TargetSite != null ?
						oCurrent.TargetSite.Name : "<not set>");

					sAssembly = (oCurrent.Source != null ?
						oCurrent.Source : "<not set>");

					//---------------------
					// Build and return stack

					sb.Append(n)
					.Append(") ")
					.Append("Method: ")						.Append(sMethod)
					.Append("\n    Assembly: ")				.Append(sAssembly)
					.Append("\n    Message: \n    ")	.Append(oCurrent.Message)
					.Append("\n\n");
				}

				sb.Append("\nCall Stack\n");
				sb.Append("-------------------------------------------\n");
				sb.Append(a_oChainedException.StackTrace);

				sReturnValue = sb.ToString();
            }
			else
				sReturnValue = "exception was not chained";
            
			return sReturnValue;
		}

		public void Log()
		{
            Alvaza.Diagnostics.Trace.WriteLine("Exception", this);
		}
	
		public string Name {
			get { return name; }
		}

		#endregion
	}
}
