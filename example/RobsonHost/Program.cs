/*
 * Builds a sample application context, loads the remoting plug-in assembly from beside the host,
 * and drives its plug-ins through their lifecycle. The context holds two parameter objects (one of
 * them a device), one instrument with a detector, a result object and a Print macro. Each
 * lifecycle phase runs on every plug-in before the next phase starts. The two shutdown phases wait
 * until a console line is read.
 */
using System.Collections;
using System.IO;
using System.Reflection;
using CommandInterfaces;
using InstrumentInterface;
using ParamObj;
using RobsonDefines;

namespace RobsonHost
{
	public class Program
	{
		public static void Main()
		{
			AppContext context = new AppContext("Robson");
			context.AppParameterList["Pump"] = new ParamObject("Rate", "Volume");
			context.AppParameterList["Heater"] = new Device("Setpoint");
			Instrument inst = new Instrument();
			inst["Detector"] = new ParamObject("Gain");
			context.AppInstrumentList.Add(inst);
			context.ResultContext.Add("ApplicationObject", "Sample", new ParamObject("Name"));
			MacroContext macros = new MacroContext();
			// A command line such as "Print hi" selects this delegate by its first word and passes
			// "hi", which prints it and returns true; a bare "Print" passes an empty argument and
			// returns false.
			macros["Print"] = delegate(string arg)
			{
				System.Console.WriteLine(arg);
				return arg.Length > 0;
			};
			context.MacroContext = macros;

			string folder = Path.GetDirectoryName(typeof(Program).Assembly.Location);
			ArrayList plugins = new ArrayList();
			foreach (System.Type type in Assembly.LoadFrom(Path.Combine(folder, "RemotingServer.dll")).GetTypes())
			{
				// Passing false means the attribute must be declared on the type itself.
				// Activator.CreateInstance needs a public parameterless constructor and throws
				// otherwise.
				if (type.IsDefined(typeof(RobsonPluginAttribute), false) && typeof(IPlugInInitializeInterface).IsAssignableFrom(type))
					plugins.Add(System.Activator.CreateInstance(type));
			}
			foreach (IPlugInInitializeInterface plugin in plugins)
				plugin.InitializeBeforeSystemRunning(context);
			foreach (IPlugInInitializeInterface plugin in plugins)
				plugin.InitializeAfterSystemRunning(context);
			System.Console.ReadLine();
			foreach (IPlugInInitializeInterface plugin in plugins)
				plugin.ShutDownWhileSystemRunning(context);
			foreach (IPlugInInitializeInterface plugin in plugins)
				plugin.ShutDownAfterSystemStopped(context);
		}
	}
}
