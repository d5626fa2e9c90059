/*
 * Starts the remoting plug-in in-process once, on a context seeded with known values, and checks
 * it through an IPC Remoting proxy. Static fields initialise in text order, so StartPlugin runs
 * before the proxy is created, and all tests share one context and one plug-in. The seeded values
 * are Pump.Rate 5, Detector Gain 2 and Sample Name S1, plus an Echo macro that succeeds only on a
 * non-empty argument.
 */
using System.IO;
using CommandInterfaces;
using InstrumentInterface;
using ParamObj;
using RemoteInterface;
using Xunit;

namespace RemotingServer.Tests
{
	public class RemotingTests
	{
		private static AppContext m_Context = StartPlugin();
		private static IRobsonApp m_App = (IRobsonApp)System.Activator.GetObject(typeof(IRobsonApp), "ipc://SimpleRobson/TestApp.rem");

		private static AppContext StartPlugin()
		{
			AppContext context = new AppContext("TestApp");
			ParamObject pump = new ParamObject("Rate", "Volume");
			pump.SetStringByName("Rate", "5");
			context.AppParameterList["Pump"] = pump;
			context.AppParameterList["Heater"] = new Device("Setpoint");
			Instrument inst = new Instrument();
			ParamObject detector = new ParamObject("Gain");
			detector.SetStringByName("Gain", "2");
			inst["Detector"] = detector;
			context.AppInstrumentList.Add(inst);
			ParamObject sample = new ParamObject("Name");
			sample.SetStringByName("Name", "S1");
			context.ResultContext.Add("ApplicationObject", "Sample", sample);
			MacroContext macros = new MacroContext();
			macros["Echo"] = delegate(string arg) { return arg.Length > 0; };
			context.MacroContext = macros;
			new RobsonApp().InitializeBeforeSystemRunning(context);
			return context;
		}

		[Fact]
		public void ExecuteRunsMacroCommands()
		{
			// Surrounding spaces are trimmed before the command is recorded. A bare "Echo" passes
			// an empty argument, so the macro returns false and the status is 0.
			Assert.Equal(1, m_App.Execute("  Echo hi "));
			Assert.Equal("Echo hi", m_App.MostRecentCommand);
			Assert.Equal(1, m_App.MostRecentStatus);
			Assert.Equal(0, m_App.Execute("Echo"));
			Assert.Equal(0, m_App.Execute("Unknown hi"));
			IMacroContext macros = m_Context.MacroContext;
			// With no macro context, Execute returns -1; the finally block restores the context so
			// later tests still find Echo.
			m_Context.MacroContext = null;
			try
			{
				Assert.Equal(-1, m_App.Execute("Echo hi"));
			}
			finally
			{
				m_Context.MacroContext = macros;
			}
		}

		[Fact]
		public void GetReadsAFieldThroughEachForm()
		{
			string value;
			Assert.Equal(1, m_App.Get("Pump.Rate", out value));
			Assert.Equal("5", value);
			Assert.Equal(1, m_App.Get("Instrument.Detector.Gain", out value));
			Assert.Equal("2", value);
			Assert.Equal(1, m_App.Get("AppObject.Sample.Name", out value));
			Assert.Equal("S1", value);
			Assert.Equal(0, m_App.Get("Pump", out value));
			Assert.Null(value);
		}

		[Fact]
		public void SetWritesAFieldAndSendsDevices()
		{
			string value;
			Assert.Equal(1, m_App.Set("Pump.Volume", "7"));
			m_App.Get("Pump.Volume", out value);
			Assert.Equal("7", value);
			TextWriter console = System.Console.Out;
			StringWriter sent = new StringWriter();
			// Heater is a Device, so a successful Set also sends it, and the device reports that
			// on the console. Output is captured here, and the original writer is restored before
			// asserting.
			System.Console.SetOut(sent);
			try
			{
				Assert.Equal(1, m_App.Set("Heater.Setpoint", "40"));
			}
			finally
			{
				System.Console.SetOut(console);
			}
			Assert.Contains("Setpoint = 40", sent.ToString());
			Assert.Equal(0, m_App.Set("Oven.Setpoint", "40"));
			Assert.Equal(0, m_App.Set("Pump.Speed", "1"));
		}
	}
}
