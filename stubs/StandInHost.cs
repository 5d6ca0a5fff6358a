// Stand-in for a VST host (a DAW is not rebuilt): it answers the plug-in's requests for time info
// with the tempo and transport flags that a test or the example sets, and records, in order, every
// MIDI event that the plug-in sends it.
using System.Collections.Generic;
using Jacobi.Vst.Core;
using Jacobi.Vst.Core.Plugin;

namespace Aleator.Stubs
{
    public class StandInHost : IVstHostCommandStub
    {
        private readonly List<VstEvent> m_events = new List<VstEvent>();

        /// <summary>Tempo in beats per minute.</summary>
        public double Tempo { get; set; } = 120;

        public VstTimeInfoFlags TransportFlags { get; set; }

        /// <summary>A copy of the events received so far.</summary>
        public List<VstEvent> Events
        {
            get { lock (m_events) return new List<VstEvent>(m_events); }
        }

        public VstTimeInfo GetTimeInfo(VstTimeInfoFlags filterFlags)
        {
            return new VstTimeInfo { Tempo = Tempo, Flags = TransportFlags | VstTimeInfoFlags.TempoValid };
        }

        public bool ProcessEvents(VstEvent[] events)
        {
            lock (m_events)
                m_events.AddRange(events);
            return true;
        }
    }
}
