/*
 * Exposes the host application to other processes over a .NET Remoting IPC channel, so a client
 * can run macro commands and read or write named parameters. InitializeBeforeSystemRunning stores
 * the application context in a static field and registers this class as a singleton service.
 * Execute, Get and Set all read that static context, so initialization has to run before any
 * client call. GetNamedParamObject turns a dotted parameter name into a ParamObject plus a field
 * name for Get and Set. Each public call switches its thread to the invariant culture, logs
 * exceptions instead of throwing them, and returns an int status.
 */
using System;
using System.Threading;
using RemoteInterface;
using RobsonDefines;
using RobsonUtilities;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using CommandInterfaces;
using System.Globalization;
using ParamObj;
using InstrumentInterface;

namespace RemotingServer
{
    [RobsonPlugin]
	public class RobsonApp : MarshalByRefObject, IRobsonApp, IPlugInInitializeInterface
	{   
		/// <summary>
		/// All state is static, so the plug-in instance that receives the context and the remoting
		/// singleton that serves clients see the same values.
		/// </summary>
		private static int		m_state = 0;
		private static int		m_count = 0;
		private static IAppContext	m_ContextObject = null;
		private static string		m_MostRecentCommand = null;
		private static int		m_MostRecentStatus = 0;
		
		public RobsonApp()
		{
			// Counts constructor calls across all instances, since the counter is static.
			m_count++;
		}
		
		#region IRobsonApp Members		
		/// <summary>
		/// Returns 1 when the command is created and its Run succeeds. It returns 0 when the
		/// command cannot be created, Run returns false, or an exception is logged, and -1 when
		/// there is no macro context.
		/// </summary>
		public int Execute(string command)
		{
            // The invariant culture keeps number parsing and formatting the same whatever the
            // machine's locale is.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                IMacroContext mac = m_ContextObject.MacroContext;
                string cmd = command.Trim();
                MostRecentCommand = cmd;
                MostRecentStatus = 0;
                if(mac != null)
                {
                    ICommandInterface ci = mac.CreateInitializedCommand(cmd);
                    if(ci != null)
                    {
                        if(ci.Run(RunModes.RobsonRun, m_ContextObject))
                            MostRecentStatus = 1;
                    }
                }
                else
                    MostRecentStatus = -1;
            }
            catch { RobsonUtilities.Logging.LogException(); }
			return MostRecentStatus;
		}

        /// <summary>
        /// Accepts three forms. "Instrument.Laser.Power" looks up parameter Laser on the first
        /// instrument, with field Power. "AppObject.Obj.Field" looks up the result object Obj of
        /// type "ApplicationObject". Any other "Param.Field" is looked up in AppParameterList. If
        /// the name has no dot, Substring throws, and the callers log this and return 0.
        /// </summary>
        private ParamObject GetNamedParamObject(string ParameterName, out string FieldName)
	    {
            ParamObject result = null;
            FieldName = null;
            if (ParameterName != null)
            {
                int dot = ParameterName.IndexOf('.');
                string BaseName = ParameterName.Substring(0, dot);
                string field = ParameterName.Substring(dot + 1);
                object o = null;
                if (BaseName.Equals("Instrument", StringComparison.InvariantCultureIgnoreCase))	//looking for instrument param
                {
                    dot = field.IndexOf('.');
                    BaseName = field.Substring(0 , dot);
                    field = field.Substring(dot + 1);
                    if (m_ContextObject.AppInstrumentList.Count > 0)
                    {
                        IInstrument objInst = m_ContextObject.AppInstrumentList[0] as IInstrument;
                        if (objInst != null)
                        {
                            o = objInst.GetParameterObject(BaseName);
                        }
                    }
                }
                else if (BaseName.Equals("AppObject", StringComparison.InvariantCultureIgnoreCase))	//looking for applicationobject param
                {
                    dot = field.IndexOf('.');
                    string objName = field.Substring(0, dot);
                    field = field.Substring(dot + 1);
                    o = m_ContextObject.ResultContext.GetResultObject("ApplicationObject", objName);
                    FieldName = field;
                }
                else
                {
                    m_ContextObject.AppParameterList.TryGetValue(BaseName, out o);
                }
                // Only a ParamObject is returned. Any other object, or a missing one, gives null,
                // which callers treat as status 0.
                if (o is ParamObject)
                {
                    result = o as ParamObject;
                    FieldName = field;
                }
            }
		    return result;
		}

		/// <summary>
		/// Sets Value to the field's string and returns 1, or leaves Value null and returns 0.
		/// </summary>
		public int Get(string ParameterName, out string Value)
		{
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
			int		status = 0;
			Value = null;
            try
            {
                string FieldName = null;
                ParamObject param = GetNamedParamObject(ParameterName.Trim(), out FieldName);
                if (param != null && FieldName != null)
                {
                    Value = param.GetStringByName(FieldName.Trim());
                    if (Value != null)
                    {
                        status = 1;
                    }
                }
            }
            catch { Logging.LogException(); }
            return status;
        }

		public int Set(string ParameterName, string Value)
		{
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
			int		status = 0;
            try
            {
                string FieldName = null;
                ParamObject param = GetNamedParamObject(ParameterName.Trim(), out FieldName);
                if (param != null && FieldName != null)
                {
                    // If the field was set, status becomes 1. For an IDevice, the result of
                    // SendToDevice(0) replaces that status, so the device push decides what the
                    // caller sees.
                    if (param.SetStringByName(FieldName.Trim(), Value))
                    {
                        status = 1;
                        if (param is IDevice)
                        {
                            IDevice dev = param as IDevice;
                            status = dev.SendToDevice(0);
                        }
                    }
                }
            }
			catch { Logging.LogException(); }
            return status;
        }

		/// <summary>
		/// Backed by static storage, so a client reads the command last run through any instance.
		/// </summary>
		public string MostRecentCommand
		{
			get{ return m_MostRecentCommand;}
			set{ m_MostRecentCommand = value;}
		}

		public int MostRecentStatus
		{
			get{ return m_MostRecentStatus;}
			set{ m_MostRecentStatus = value;}
		}
		#endregion		

		
		#region IPlugInInitializeInterface
		/// <summary>
		/// Registers the IPC channel and publishes the class under the URI ApplicationName +
		/// ".rem", for example "Foo.rem". Singleton mode means every client shares one server-side
		/// instance.
		/// </summary>
		public void InitializeBeforeSystemRunning(object ContextObject)
		{
			if(m_state != 0)
				return;
			m_ContextObject = ContextObject as IAppContext;
			try
			{
				string applicationURI = m_ContextObject.ApplicationName + ".rem";
				IpcChannel ipcServerChannel = new IpcChannel("SimpleRobson");
				ChannelServices.RegisterChannel(ipcServerChannel,false);
				
				WellKnownServiceTypeEntry entry = new WellKnownServiceTypeEntry( typeof(RobsonApp), applicationURI, WellKnownObjectMode.Singleton);
				
				RemotingConfiguration.RegisterWellKnownServiceType(entry);
				System.Console.WriteLine("Finished!!");
				
			}
			catch(Exception exp)
			{
				// A nonzero state makes later calls to this method return at once.
				m_state = -1;
				System.Console.WriteLine("Error while configuring server: "+exp.Message);
                RobsonUtilities.Logging.LogException();
			}
		}

		/// <summary>
		/// Left empty, as are the two shutdown hooks below it.
		/// </summary>
		public void InitializeAfterSystemRunning(Object ContextObject)
		{
		}

		public void ShutDownWhileSystemRunning(object ContextObject)
		{
		}

		public void ShutDownAfterSystemStopped(object ContextObject)
		{
		}
		#endregion
	}
}
