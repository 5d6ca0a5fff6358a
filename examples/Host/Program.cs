using System;
using Aleator.Stubs;
using Jacobi.Vst.Core;
using Jacobi.Vst.Framework;

namespace Aleator.Example
{
	/// <summary>
	/// Plays the host's part with the stand-in host: loads the plug-in through its command stub,
	/// gives it a tempo and a playing transport, sends it MIDI and prints what comes back.
	/// </summary>
	public static class Program
	{
		public static void Main()
		{
			var host = new StandInHost { Tempo = 96, TransportFlags = VstTimeInfoFlags.TransportPlaying };
			var stub = new PluginCommandStub();
			stub.GetPluginInfo(host);
			stub.Open();

			var processor = (MidiProcessor)stub.Plugin.GetInstance<IVstMidiProcessor>();
			Console.WriteLine("The plug-in reads the host's tempo as {0} BPM, transport {1}.", processor.Tempo, processor.TimeInfo.Flags);
			Console.WriteLine("The WPF editor opens only inside a VST host on Windows; it stays closed here.");

			stub.ProcessEvents(new VstEvent[]
			{
				new VstMidiEvent(0, 0, 0, new byte[] { 0x90, 60, 100, 0 }, 0, 0),
				new VstMidiEvent(0, 0, 0, new byte[] { 0x80, 60, 0, 0 }, 0, 0)
			});

			foreach (VstMidiEvent e in host.Events)
				Console.WriteLine("The host received MIDI {0}", BitConverter.ToString(e.Data));
		}
	}
}
