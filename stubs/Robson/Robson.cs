// Stand-in for the Robson application's plug-in SDK: only what the remoting plug-in, its tests and the example host use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using RobsonDefines;
using ParamObj;

namespace RobsonDefines
{
	public class RobsonPluginAttribute : Attribute
	{
	}

	public enum RunModes
	{
		RobsonRun
	}

	public interface IPlugInInitializeInterface
	{
		void InitializeBeforeSystemRunning(object ContextObject);
		void InitializeAfterSystemRunning(object ContextObject);
		void ShutDownWhileSystemRunning(object ContextObject);
		void ShutDownAfterSystemStopped(object ContextObject);
	}
}

namespace RobsonUtilities
{
	public class Logging
	{
		public static void LogException()
		{
			Console.Error.WriteLine(new StackTrace(1, true));
		}
	}
}

namespace ParamObj
{
	public class ParamObject
	{
		protected Dictionary<string, string> m_Fields = new Dictionary<string, string>();

		public ParamObject(params string[] FieldNames)
		{
			foreach (string name in FieldNames)
				m_Fields[name] = "";
		}

		public string GetStringByName(string name)
		{
			string value;
			m_Fields.TryGetValue(name, out value);
			return value;
		}

		public bool SetStringByName(string name, string value)
		{
			if (!m_Fields.ContainsKey(name))
				return false;
			m_Fields[name] = value;
			return true;
		}
	}
}

namespace InstrumentInterface
{
	public interface IInstrument
	{
		object GetParameterObject(string name);
	}

	public interface IDevice
	{
		int SendToDevice(int mode);
	}

	public class Instrument : Dictionary<string, object>, IInstrument
	{
		public object GetParameterObject(string name)
		{
			object o;
			TryGetValue(name, out o);
			return o;
		}
	}

	public class Device : ParamObject, IDevice
	{
		public Device(params string[] FieldNames) : base(FieldNames)
		{
		}

		public int SendToDevice(int mode)
		{
			foreach (KeyValuePair<string, string> field in m_Fields)
				Console.WriteLine("Sent " + field.Key + " = " + field.Value);
			return 1;
		}
	}
}

namespace CommandInterfaces
{
	public interface ICommandInterface
	{
		bool Run(RunModes mode, IAppContext context);
	}

	public interface IMacroContext
	{
		ICommandInterface CreateInitializedCommand(string line);
	}

	public interface IAppContext
	{
		string ApplicationName { get; }
		IMacroContext MacroContext { get; }
		ArrayList AppInstrumentList { get; }
		ResultContext ResultContext { get; }
		Dictionary<string, object> AppParameterList { get; }
	}

	public class ResultContext : Dictionary<string, object>
	{
		public void Add(string type, string name, object o)
		{
			this[type + "." + name] = o;
		}

		public object GetResultObject(string type, string name)
		{
			object o;
			TryGetValue(type + "." + name, out o);
			return o;
		}
	}

	public class AppContext : IAppContext
	{
		public AppContext(string name)
		{
			ApplicationName = name;
			AppInstrumentList = new ArrayList();
			ResultContext = new ResultContext();
			AppParameterList = new Dictionary<string, object>();
		}

		public string ApplicationName { get; set; }
		public IMacroContext MacroContext { get; set; }
		public ArrayList AppInstrumentList { get; set; }
		public ResultContext ResultContext { get; set; }
		public Dictionary<string, object> AppParameterList { get; set; }
	}

	public class MacroContext : Dictionary<string, Func<string, bool>>, IMacroContext
	{
		private class Command : ICommandInterface
		{
			public Func<string, bool> m_Run;
			public string m_Argument;

			public bool Run(RunModes mode, IAppContext context)
			{
				return m_Run(m_Argument);
			}
		}

		public ICommandInterface CreateInitializedCommand(string line)
		{
			string[] words = line.Split(new char[] { ' ' }, 2);
			Command cmd = new Command();
			if (!TryGetValue(words[0], out cmd.m_Run))
				return null;
			cmd.m_Argument = words.Length > 1 ? words[1] : "";
			return cmd;
		}
	}
}
