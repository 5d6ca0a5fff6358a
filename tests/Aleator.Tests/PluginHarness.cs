using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Aleator.Core;
using Aleator.Stubs;
using Jacobi.Vst.Core;
using Jacobi.Vst.Framework;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Aleator.Tests
{
    /// <summary>
    /// The plug-in as a host loads it, with the stand-in host, and a Session made as the editor
    /// makes it, with the plug-in's MidiProcessor.
    /// </summary>
    public sealed class PluginHarness : IDisposable
    {
        public readonly StandInHost Host = new StandInHost();
        public readonly Session Session;

        public PluginHarness(double tempo = 600)
        {
            Host.Tempo = tempo;
            var stub = new PluginCommandStub();
            stub.GetPluginInfo(Host);
            stub.Open();
            Session = new Session((MidiProcessor)stub.Plugin.GetInstance<IVstMidiProcessor>(), true);
            // The preload is done when the note lists are set and the display note cleared.
            WaitFor(() => Session.Notes != null && Session.Notes.Count > 0 && Session.CurrentDisplayNote == null);
            // Reading Tempo, as the editor's binding does, hands the host's tempo to the clock.
            Assert.Equal(tempo, Session.Tempo);
        }

        public List<byte[]> Midi
        {
            get { return Host.Events.Cast<VstMidiEvent>().Select(e => e.Data).ToList(); }
        }

        /// <summary>
        /// The all-notes-off events of the bass channel, one for every phrase end or Stop.
        /// </summary>
        public int BassOffCount
        {
            get { return Midi.Count(d => d[0] == 0xB3 && d[1] == 0x7B); }
        }

        /// <summary>
        /// Presses Next until the composition with this ID plays.
        /// </summary>
        public void ChangeCompositionTo(byte compositionID)
        {
            while (Session.CurrentComposition.CompositionID != compositionID)
                Session.ChangeComposition(1);
        }

        public static void WaitFor(Func<bool> condition, int seconds = 20)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed.TotalSeconds < seconds, "timed out");
                Thread.Sleep(5);
            }
        }

        public void Dispose()
        {
            Session.Clock.Stop();
        }
    }
}
