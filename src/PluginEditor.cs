using System;
using System.Drawing;
using Aleator.Core;
using Jacobi.Vst.Core;
using Jacobi.Vst.Framework;

namespace Aleator
{
	/// <summary>
	/// Shows AleatorControl in the host's editor window.
	/// </summary>
	public class PluginEditor : IVstPluginEditor
	{
		private Plugin m_plugin;
		private WpfControlWrapper<AleatorControl> m_uiWrapper = new WpfControlWrapper<AleatorControl>(800, 400);
		// The transport-playing flag as last seen: 2 while the host plays, else 0.
		private int m_transport;

		public PluginEditor(Plugin plugin)
		{
			m_plugin = plugin;
		}

		public Rectangle Bounds
		{
			get
			{
				Rectangle rect;
				m_uiWrapper.GetBounds(out rect);
				return rect;
			}
		}

		public VstKnobMode KnobMode { get; set; }

		public void Open(IntPtr hWnd)
		{
			m_uiWrapper.Open(hWnd);
			m_uiWrapper.Instance.PluginProcessor = m_plugin.GetInstance<IVstMidiProcessor>();
			// The Session preloads, and its Loaded event builds the control's content.
			m_uiWrapper.Instance.AddSessionBindings();
		}

		public void Close()
		{
			m_uiWrapper.Close();
		}

		public void ProcessIdle()
		{
			// The host's transport starting or stopping plays or stops the Session.
			int transport = (int)(((MidiProcessor)m_plugin.GetInstance<IVstMidiProcessor>()).TimeInfo.Flags
				& VstTimeInfoFlags.TransportPlaying);
			if (transport != m_transport)
			{
				m_transport = transport;
				m_uiWrapper.Instance.ToggleButtons(transport);
			}

			m_uiWrapper.Instance.ProcessIdle();
		}

		public bool KeyDown(byte ascii, VstVirtualKey virtualKey, VstModifierKeys modifers)
		{
			return false;
		}

		public bool KeyUp(byte ascii, VstVirtualKey virtualKey, VstModifierKeys modifers)
		{
			return false;
		}
	}
}
