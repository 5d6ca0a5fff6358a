using Jacobi.Vst.Core;
using Jacobi.Vst.Framework;
using Jacobi.Vst.Framework.Plugin;

namespace Aleator
{
	/// <summary>
	/// The plug-in root: a MIDI generator with a MIDI processor and a WPF editor.
	/// </summary>
	public class Plugin : VstPluginWithInterfaceManagerBase
	{
		public Plugin()
			: base("Aleator", new VstProductInfo("Aleator", "Aleator", 1000),
				VstPluginCategory.Synth, VstPluginCapabilities.None, 0, 0x416C6561)
		{
		}

		protected override IVstMidiProcessor CreateMidiProcessor(IVstMidiProcessor instance)
		{
			if (instance == null)
				return new MidiProcessor(this);
			return instance;
		}

		// The editor touches WPF only when the host opens it.
		protected override IVstPluginEditor CreateEditor(IVstPluginEditor instance)
		{
			if (instance == null)
				return new PluginEditor(this);
			return instance;
		}
	}
}
