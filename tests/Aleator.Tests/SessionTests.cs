using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Aleator.Core;
using Xunit;

namespace Aleator.Tests
{
    /// <summary>
    /// The jobs of the plug-in, one test each, through a Session on the plug-in's MidiProcessor.
    /// </summary>
    public class SessionTests
    {
        [Fact]
        public void OpeningThePluginPreloadsAComposition()
        {
            using (var h = new PluginHarness())
            {
                Session s = h.Session;
                // The preload loads a composition and makes its first progression current, and the
                // display properties reflect it.
                Assert.Equal("First Suite", s.Suite);
                Assert.Equal(s.CurrentComposition.Name, s.MovementName);
                Assert.Same(s.CurrentComposition.Progressions[0], s.CurrentComposition.CurrentProgression);
                Assert.Equal(s.CurrentComposition.Progressions[0].Key.ToString(), s.CurrentKey);
                Assert.True(s.CurrentComposition.Progressions.Count > 1);
                foreach (ConcreteProgression p in s.CurrentComposition.Progressions)
                {
                    // Every progression has a chord at beat 0. Its chord map has one entry for
                    // each space-separated degree in ScaleDegrees.
                    Assert.True(p.Chords.ContainsKey(0));
                    Assert.Equal(p.Chords.Count, p.ScaleDegrees.Split(' ').Length);
                    Assert.All(p.Notes, n =>
                    {
                        Assert.InRange(n.Location, 0, p.Numerator * n.Resolution - 1);
                        Assert.InRange(n.Measure, 0, p.TotalMeasures - 1);
                    });
                    foreach (var part in new[] { Note.NoteType.Drum, Note.NoteType.Bass, Note.NoteType.Rhythm, Note.NoteType.Lead })
                        Assert.Contains(p.Notes, n => n.Type == part);
                }
            }
        }

        [Fact]
        public void ASessionMadeForANoteRangeLoadsACompositionOfTheSuite()
        {
            // The harness is opened so that the plug-in is loaded, and its disposal stops the
            // shared clock at the end.
            using (new PluginHarness())
            {
                // A second Session is built with the constructor that takes two note values, and
                // it loads one of the suite's three compositions.
                var ranged = new Session(127, 0);
                Assert.InRange(ranged.CurrentComposition.CompositionID, 1, 3);
                Assert.NotEmpty(ranged.CurrentComposition.Progressions[0].Notes);
            }
        }

        [Fact]
        public void PlaySendsEveryPartAtTheHostTempoThenTheNextProgression()
        {
            using (var h = new PluginHarness(600))
            {
                Session s = h.Session;
                ConcreteProgression first = s.CurrentComposition.Progressions[0];
                // 600 BPM is 100000 microseconds a quarter note, so a major tick (a sixteenth) is
                // 25 ms, and the phrase ends on the last major tick of the progression.
                Assert.Equal(100000, Session.Clock.Tempo);
                // With the four sixteenths per beat from the comment above, an 8-beat progression
                // gives (8 × 4 − 1) × 25 ms = 0.775 s.
                double phraseSeconds = (first.TotalBeats * Session.SessionResolution - 1) * 0.025;

                var watch = Stopwatch.StartNew();
                s.Start();
                // The first bass all-notes-off marks the end of the first phrase, and by then the
                // second progression is current.
                PluginHarness.WaitFor(() => h.BassOffCount > 0);
                watch.Stop();
                Assert.Same(s.CurrentComposition.Progressions[1], s.CurrentComposition.CurrentProgression);
                s.Stop();

                // The lower bound allows 10% early; the upper bound allows 3 s of slack for thread
                // scheduling.
                Assert.InRange(watch.Elapsed.TotalSeconds, phraseSeconds * 0.9, phraseSeconds + 3);
                List<byte[]> midi = h.Midi;
                // Note-ons of the drums, bass, lead and rhythm channels.
                foreach (byte status in new byte[] { 0x99, 0x93, 0x94, 0x95 })
                    Assert.Contains(midi, d => d[0] == status);
                // Each bass, lead and rhythm note-on is followed by its note-off or its channel's
                // all-notes-off.
                for (int i = 0; i < midi.Count; i++)
                {
                    byte[] on = midi[i];
                    // Only bass, lead and rhythm note-ons are checked. Drum hits and all other
                    // messages are skipped.
                    if (on[0] < 0x93 || on[0] > 0x95)
                        continue;
                    int channel = on[0] & 0x0F;
                    // A note-on counts as released by a later note-off (0x8n) for the same channel
                    // and note number, or by any later control change on its channel.
                    Assert.Contains(midi.Skip(i + 1), d => (d[0] == (0x80 | channel) && d[1] == on[1]) || d[0] == (0xB0 | channel));
                }
            }
        }

        [Fact]
        public void StopSendsAllNotesOffAndClearsTheSession()
        {
            using (var h = new PluginHarness())
            {
                h.Session.Start();
                PluginHarness.WaitFor(() => h.Midi.Count > 0);
                h.Session.Stop();

                Assert.False(Session.Clock.IsRunning);
                Assert.Null(h.Session.CurrentComposition);
                Assert.Empty(h.Session.Notes);
                // BitConverter.ToString formats the first two bytes, status and controller, as
                // "B4-7B": all-notes-off on the lead (4), bass (3) and rhythm (5) channels, in
                // that order.
                var allNotesOff = new[] { "B4-7B", "B3-7B", "B5-7B" };
                Assert.Equal(allNotesOff, h.Midi.Skip(h.Midi.Count - 3).Select(d => BitConverter.ToString(d, 0, 2)));

                int count = h.Midi.Count;
                // Kill sends the same three messages again, even though the session has already
                // stopped.
                Session.Kill();
                Assert.Equal(allNotesOff, h.Midi.Skip(count).Select(d => BitConverter.ToString(d, 0, 2)));
            }
        }

        [Fact]
        public void PauseRepeatsTheProgression()
        {
            using (var h = new PluginHarness())
            {
                ConcreteProgression first = h.Session.CurrentComposition.CurrentProgression;
                // HoldPhrase is set before Start, so two phrase ends pass without the progression
                // advancing, and the measure counter returns to 0.
                h.Session.HoldPhrase = true;
                h.Session.Start();
                PluginHarness.WaitFor(() => h.BassOffCount >= 2);

                Assert.Same(first, h.Session.CurrentComposition.CurrentProgression);
                Assert.Equal(0, h.Session.CurrentMeasure);
                h.Session.Stop();
            }
        }

        [Fact]
        public void NextPlaysAnotherCompositionAndPreviousTheOnePlayedBeforeIt()
        {
            using (var h = new PluginHarness())
            {
                Composition opened = h.Session.CurrentComposition;
                // Next (1) moves to a different composition from its first progression. Previous
                // (−1) then returns to the one played before it.
                h.Session.ChangeComposition(1);
                Composition next = h.Session.CurrentComposition;
                Assert.NotEqual(opened.CompositionID, next.CompositionID);
                Assert.Same(next.Progressions[0], next.CurrentProgression);

                h.Session.ChangeComposition(-1);
                Assert.Equal(opened.CompositionID, h.Session.CurrentComposition.CompositionID);
                Assert.Equal(opened.Name, h.Session.MovementName);
            }
        }

        [Fact]
        public void PreviousWithNoEarlierCompositionThrowsWhatItsHandlerCatchesAndKeepsPlaying()
        {
            using (var h = new PluginHarness())
            {
                Composition opened = h.Session.CurrentComposition;
                // With no earlier composition in the history, Previous throws
                // ArgumentOutOfRangeException and the current composition stays.
                Assert.Throws<ArgumentOutOfRangeException>(() => h.Session.ChangeComposition(-1));
                Assert.Same(opened, h.Session.CurrentComposition);

                // Once all three have been played, the history is reset.
                h.Session.ChangeComposition(1);
                // After this, all three compositions have been played, so the history is reset and
                // Previous throws again.
                h.Session.ChangeComposition(1);
                Composition last = h.Session.CurrentComposition;
                Assert.Throws<ArgumentOutOfRangeException>(() => h.Session.ChangeComposition(-1));
                Assert.Same(last, h.Session.CurrentComposition);
            }
        }

        [Fact]
        public void FastForwardAndRewindMoveOneProgressionAndStopAtTheEnds()
        {
            using (var h = new PluginHarness())
            {
                h.ChangeCompositionTo(1);
                List<ConcreteProgression> progressions = h.Session.CurrentComposition.Progressions;

                // Rewind on the first progression and fast-forward on the third, which is
                // Daybreak's last, both throw without moving.
                Assert.Throws<ArgumentOutOfRangeException>(() => h.Session.ChangeProgression(-1));
                h.Session.ChangeProgression(1);
                h.Session.ChangeProgression(1);
                Assert.Same(progressions[2], h.Session.CurrentComposition.CurrentProgression);
                Assert.Throws<ArgumentOutOfRangeException>(() => h.Session.ChangeProgression(1));
                h.Session.ChangeProgression(-1);
                Assert.Same(progressions[1], h.Session.CurrentComposition.CurrentProgression);
            }
        }

        [Fact]
        public void NextWhileTheLastProgressionPlaysStartsTheNewCompositionFromItsFirst()
        {
            using (var h = new PluginHarness())
            {
                h.ChangeCompositionTo(1);
                h.Session.ChangeProgression(1);
                h.Session.ChangeProgression(1);
                // Next is pressed while Daybreak's last progression is current.
                h.Session.ChangeComposition(1);
                Composition next = h.Session.CurrentComposition;

                h.Session.Start();
                PluginHarness.WaitFor(() => h.BassOffCount > 0);
                Assert.Same(next, h.Session.CurrentComposition);
                // After the first phrase end, the second progression is current. So the new
                // composition started from its first progression, not from the position the old
                // one was at.
                Assert.Same(next.Progressions[1], next.CurrentProgression);
                h.Session.Stop();
            }
        }

        [Fact]
        public void TheChosenNoteIsPlayingFromItsNoteOnToItsNoteOff()
        {
            using (var h = new PluginHarness())
            {
                Session s = h.Session;
                int slots = s.CurrentComposition.CurrentProgression.BassPhrase.PlayableNotesInMeasure;
                // A note whose release falls inside the progression, not at its wrap.
                s.CurrentDisplayNote = s.BassNotes.First(n => n.OffMeasure * slots + n.OffLocation > n.Measure * slots + n.Location);
                var playing = new List<bool>();
                // The handler runs on the clock's thread, so the list is locked both here and when
                // the test thread reads it.
                s.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == Session.CurrentNoteIsPlayingPropertyName && s.CurrentDisplayNote != null)
                        lock (playing) playing.Add(s.CurrentNoteIsPlaying);
                };

                s.Start();
                // The wait ends once a true has been recorded with a false somewhere after it: the
                // note turned on and was later released.
                PluginHarness.WaitFor(() => { lock (playing) return playing.Contains(true) && playing.Skip(playing.IndexOf(true)).Contains(false); });
                s.Stop();
            }
        }

        [Fact]
        public void ReTriggerRestartsWithANewCompositionAndFreshPhrasesFromThePhraseStart()
        {
            using (var h = new PluginHarness())
            {
                Session s = h.Session;
                s.Start();
                // Waiting past beat 1 makes a restart to beat 1 observable.
                PluginHarness.WaitFor(() => s.CurrentBeat > 1);
                Composition before = s.CurrentComposition;
                // At 15 BPM a major tick lasts a second, so the restarted phrase is still on its
                // first tick when ReTrigger returns.
                h.Host.Tempo = 15;
                // Reading Tempo pulls the host's new tempo into the clock before ReTrigger runs.
                Assert.Equal(15, s.Tempo);

                // ReTrigger(true) sets manual mode, keeps the clock running, and loads a new
                // composition from the start of a phrase. Each part's phrase points back to the
                // current progression, and all its notes are in that progression's list.
                s.ReTrigger(true);
                Assert.True(s.IsManual);
                Assert.True(Session.Clock.IsRunning);
                Assert.Equal(1, s.CurrentBeat);
                Assert.Equal(1, s.CurrentMeasureDisplayNum);
                Assert.NotSame(before, s.CurrentComposition);
                ConcreteProgression p = s.CurrentComposition.CurrentProgression;
                Assert.Contains(p, s.CurrentComposition.Progressions);
                foreach (ConcretePhrase phrase in new ConcretePhrase[] { p.DrumPhrase, p.BassPhrase, p.RhythmPhrase, p.MelodyPhrase })
                {
                    Assert.Same(p, phrase.Progression);
                    Assert.All(phrase.Notes, n => Assert.Contains(n, p.Notes));
                }
                s.Stop();
            }
        }

        [Fact]
        public void ReTriggerAdvancesFromTheProgressionItChose()
        {
            using (var h = new PluginHarness())
            {
                Session s = h.Session;
                // A progression between the first and the last: the second of Daybreak.
                int chosen;
                // ReTrigger picks the progression, so it is called again until it lands on one
                // that is neither first nor last. The clock is running after ReTrigger, so the
                // test never calls Start.
                do
                {
                    s.ReTrigger(true);
                    chosen = s.CurrentComposition.Progressions.IndexOf(s.CurrentComposition.CurrentProgression);
                }
                while (chosen == 0 || chosen == s.CurrentComposition.Progressions.Count - 1);

                PluginHarness.WaitFor(() => h.BassOffCount > 0);
                // After the phrase end, play moves on to the progression right after the chosen
                // one, not to the second in the list.
                Assert.Same(s.CurrentComposition.Progressions[chosen + 1], s.CurrentComposition.CurrentProgression);
                s.Stop();
            }
        }
    }
}
