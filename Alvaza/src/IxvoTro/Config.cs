using System.Diagnostics;

namespace IxvoTro
{
    /// <summary>
    /// Summary description for Config.
    /// </summary>
    public class Config
    {
        //------------------------------------------------------------------
        // properties and fields

        private static string TraceSwitchName = "AlvaZaTraceLevel";
        /// <summary>
        /// Read through the static Trace* properties on every check. Replacing it changes tracing
        /// for all callers.
        /// </summary>
        private TraceSwitch m_oCurrentTraceSwitch;
        private static Config m_oConfig;

        //------------------------------------------------------------------
        // implementation

		public TraceSwitch CurrentTraceSwitch
		{
			get {return m_oCurrentTraceSwitch;}
			set {m_oCurrentTraceSwitch = value;}
		}

        /// <summary>
        /// Protected, so instances are normally obtained through GetConfig.
        /// </summary>
        protected Config()
        {
            // To change the values change in the .exe.config file.  
            // <switches>			
            // <!-- Change the value in the add key to change the level at which tracing is logged. --> 
            //	<add name="AlvaZaTraceLevel" value="0"/>
            //</switches>
            CurrentTraceSwitch = new TraceSwitch(TraceSwitchName, "Logging for AlvaZa framework apps.");
        }
			
        /// <summary>
        /// The lock on the type makes the lazy creation happen once even with concurrent first
        /// callers. Every call takes the lock.
        /// </summary>
        public static Config GetConfig()
        {
            lock(typeof(Config)) {
                if( m_oConfig == null )
                    m_oConfig = new Config();
            }
            return m_oConfig;
        }

		//---------------------------------------------------------------------
		// Public properties

		public static bool TraceVerbose {
			get {
				return Config.GetConfig().CurrentTraceSwitch.TraceVerbose;
			}
		}
        
		//---------------------------------------------------------------------
		// Public properties

		public static bool TraceError {
			// True when the switch level in the .exe.config is Error or higher. BaseException uses
			// this to decide whether to dump its report.
			get {
				return Config.GetConfig().CurrentTraceSwitch.TraceError;
			}
		}

		//---------------------------------------------------------------------
		// Public properties

		public static bool TraceWarning {
			get {
				return Config.GetConfig().CurrentTraceSwitch.TraceWarning;
			}
		}

		//---------------------------------------------------------------------
		// Public properties

		public static bool TraceInfo {
			get {
				return Config.GetConfig().CurrentTraceSwitch.TraceInfo;
			}
		}
    }
}
