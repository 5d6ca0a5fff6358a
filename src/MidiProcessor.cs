using Jacobi.Vst.Core;
using Jacobi.Vst.Framework;

namespace Aleator
{
	/// <summary>
	/// The plug-in's MIDI port: the events it is given, the host's or the Session's, go on to the
	/// host, and the host's time info gives the tempo.
	/// </summary>
	public class MidiProcessor : IVstMidiProcessor
	{
		private Plugin m_plugin;

		public MidiProcessor(Plugin plugin)
		{
			m_plugin = plugin;
		}

		public int ChannelCount
		{
			get { return 16; }
		}

		/// <summary>
		/// The host's time info: its tempo and transport flags.
		/// </summary>
		public VstTimeInfo TimeInfo
		{
			get { return m_plugin.Host.GetInstance<IVstHostSequencer>().GetTime(VstTimeInfoFlags.TempoValid); }
		}

		/// <summary>
		/// The host's tempo in beats per minute.
		/// </summary>
		public double Tempo
		{
			get { return TimeInfo.Tempo; }
		}

		public void Process(VstEventCollection events)
		{
			m_plugin.Host.GetInstance<IVstMidiProcessor>().Process(events);
		}
	}
}
