using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Resources;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Aleator.Core;
using Aleator.Core.Techniques;
using Xunit;

namespace Aleator.Tests
{
    /// <summary>
    /// The rules that the jobs rest on: keys and chords, phrases and their grids, durations and
    /// the melody data.
    /// </summary>
    public class EngineRuleTests
    {
        /// <summary>
        /// CircleOfFifths and Session keep their state in statics that every test shares, and tests
        /// run one at a time. Each test therefore starts from the same seed, the full 0–127 note
        /// range and C major Ionian, whatever the test before it changed.
        /// </summary>
        public EngineRuleTests()
        {
            // A fixed seed makes the random draws repeat from run to run, as long as the calls
            // happen in the same order.
            Session.RndGenerator = new Random(11);
            Session.LowNote = 0;
            Session.HighNote = 127;
            // The rhythm list is static and is loaded only while it is still empty, so later tests
            // reuse the first load.
            if (!DrumPhrase.Rhythms.Any())
                DrumPhrase.LoadRhythms();
            CircleOfFifths.CurrentModeName = CircleOfFifths.ModeName.Ionian;
            CircleOfFifths.SetKey("CMajor");
        }

        /// <summary>
        /// Only the numerator and total beats are set; the tests that use this read the measure
        /// count, TotalMeasures, from these two.
        /// </summary>
        private static ConcreteProgression NewProgression(byte numerator, int totalBeats)
        {
            return new ConcreteProgression { Numerator = numerator, TotalBeats = totalBeats };
        }

        [Fact]
        public void KeysLayOutTheirScaleFromTheHomeTonicWithTheHomeOctaveFirst()
        {
            // With the range 0–127 and C major, ten full octaves of seven notes cover 0–119 (70
            // notes). Then C, D, E, F and G fall in 120–127, making 75. C# (61) is out of the key,
            // so it is absent.
            Assert.Equal(75, CircleOfFifths.Notes.Count);
            Assert.DoesNotContain(CircleOfFifths.Notes, n => n.NoteID == 61);
            // B at 59 sits just below the home octave that starts at middle C, so it is scale step
            // 6 in octave −1.
            ConcreteNote b = CircleOfFifths.Notes.Single(n => n.NoteID == 59);
            Assert.Equal(new object[] { "B", 6, -1 }, new object[] { b.Name, b.Interval, b.Octave });
            // The list starts with the home octave, 60 to 71, and then runs up from the bottom of
            // the range at 0.
            Assert.Equal(new[] { 60, 62, 64, 65, 67, 69, 71, 0, 2 }, CircleOfFifths.Notes.Take(9).Select(n => n.NoteID));

            // The relative minor has the same notes, counted from its own tonic.
            List<int> major = CircleOfFifths.Notes.Select(n => n.NoteID).OrderBy(id => id).ToList();
            // Switching to Aeolian before SetKey matters: the test expects the mode to be read
            // when the key is set.
            CircleOfFifths.CurrentModeName = CircleOfFifths.ModeName.Aeolian;
            CircleOfFifths.SetKey("AMinor");
            Assert.Equal(major, CircleOfFifths.Notes.Select(n => n.NoteID).OrderBy(id => id));
            // The A minor home octave runs from 69 up to 79, and then the list goes on from 0. So
            // C at 60 lies below the tonic and belongs to octave −1.
            Assert.Equal(new[] { 69, 71, 72, 74, 76, 77, 79, 0 }, CircleOfFifths.Notes.Take(8).Select(n => n.NoteID));
            ConcreteNote a = CircleOfFifths.Notes.Single(n => n.NoteID == 69);
            Assert.Equal(new object[] { "A", 0, 0 }, new object[] { a.Name, a.Interval, a.Octave });
            Assert.Equal(-1, CircleOfFifths.Notes.Single(n => n.NoteID == 60).Octave);
        }

        [Theory]
        [InlineData(CircleOfFifths.ModeName.Ionian, "CMajor", 5, "GMajor (V)", "G", "B", "D")]
        [InlineData(CircleOfFifths.ModeName.Aeolian, "AMinor", 2, "BDiminished (iiDim)", "B", "D", "F")]
        [InlineData(CircleOfFifths.ModeName.HarmonicMinor, "AHarmonicMinor", 3, "CAugmented (IIIAug)", "C", "E", "G#")]
        [InlineData(CircleOfFifths.ModeName.HarmonicMinor, "AHarmonicMinor", 7, "G#Diminished (viiDim)", "G#", "B", "D")]
        [InlineData(CircleOfFifths.ModeName.MelodicMinor, "AMinor", 6, "F#Diminished (viDim)", "F#", "A", "C")]
        public void ChordsAreNamedByModeAndDegree(CircleOfFifths.ModeName mode, string key, int degree, string name,
            string root, string third, string fifth)
        {
            CircleOfFifths.CurrentModeName = mode;
            CircleOfFifths.SetKey(key);
            // Degrees count from 1 and intervals from 0, so the root is the home-octave note at
            // interval degree−1. For example, degree 5 in C major takes interval 4, which is G.
            var chord = new Chord(CircleOfFifths.Notes.First(n => n.Octave == 0 && n.Interval == degree - 1), degree, false);

            Assert.Equal(name, chord.DisplayName);
            // A chord keeps a list of its roots, thirds and fifths across octaves, and every entry
            // must have the same pitch name.
            Assert.All(chord.Roots, n => Assert.Equal(root, n.Name));
            Assert.All(chord.Thirds, n => Assert.Equal(third, n.Name));
            Assert.All(chord.Fifths, n => Assert.Equal(fifth, n.Name));
        }

        [Fact]
        public void ModulationsStepRoundTheCircleAndWrapAtTheBandEnds()
        {
            using (var h = new PluginHarness())
            {
                // Dusk, in Aeolian, modulates to the relative major for its second progression.
                h.ChangeCompositionTo(2);
                // Dusk is composition 2. Its key numbers put the minor keys in 0–10 and their
                // relative majors 12 higher, so the second progression's key is the first plus 12
                // and it opens on degree I.
                List<ConcreteProgression> dusk = h.Session.CurrentComposition.Progressions;
                Assert.InRange((int)dusk[0].Key, 0, 10);
                Assert.Equal(dusk[0].Key + 12, dusk[1].Key);
                Assert.Equal(Chord.ScaleDegree.I, dusk[1].Chords[0].Degree);

                CircleOfFifths.CurrentModeName = CircleOfFifths.ModeName.Ionian;
                // With no argument, SetKey picks an Ionian key, which the test expects in the
                // major band 12–23. Given a comma-separated list, it applies each step in turn and
                // returns the key it ends on. For example, key 15 gets four Dominant steps: 14,
                // 13, 12 (CMajor), then a wrap to GMajor.
                int key = (int)h.Session.SetKey();
                Assert.InRange(key, 12, 23);
                // Dominant steps down to CMajor (12), then wraps to the band's top, GMajor.
                Assert.Equal(CircleOfFifths.Key.GMajor, h.Session.SetKey(string.Join(",", Enumerable.Repeat("Dominant", key - 11))));
                // The steps below also show that RelativeMinor and RelativeMajor change the static
                // mode along with the key.
                Assert.Equal(CircleOfFifths.Key.CMajor, h.Session.SetKey("Subdominant"));
                Assert.Equal(CircleOfFifths.Key.AMinor, h.Session.SetKey("RelativeMinor"));
                Assert.Equal(CircleOfFifths.ModeName.Aeolian, CircleOfFifths.CurrentModeName);
                Assert.Equal(CircleOfFifths.Key.EMinor, h.Session.SetKey("Dominant"));
                Assert.Equal(CircleOfFifths.Key.AMinor, h.Session.SetKey("Subdominant"));
                Assert.Equal(CircleOfFifths.Key.CMajor, h.Session.SetKey("RelativeMajor"));
                Assert.Equal(CircleOfFifths.ModeName.Ionian, CircleOfFifths.CurrentModeName);
            }
        }

        [Fact]
        public void EveryCompositionLoadsWithEachPartOnItsOwnChannelAndInItsOctaves()
        {
            // Octave ranges are relative to the home octave. Drums are left out because their note
            // numbers name instruments, not pitches.
            var octaves = new Dictionary<Note.NoteType, int[]>
            {
                { Note.NoteType.Bass, new[] { -1, -1 } }, { Note.NoteType.Lead, new[] { -1, 1 } }, { Note.NoteType.Rhythm, new[] { 0, 0 } }
            };
            // The low nibble of each MIDI note-on status is the channel: drums 9, bass 3, lead 4,
            // rhythm 5. The matching note-off is 0x10 lower (0x8n).
            var noteOn = new Dictionary<Note.NoteType, byte>
            {
                { Note.NoteType.Drum, 0x99 }, { Note.NoteType.Bass, 0x93 }, { Note.NoteType.Lead, 0x94 }, { Note.NoteType.Rhythm, 0x95 }
            };
            using (var h = new PluginHarness())
            {
                // Each composition five times: the grid (Rigid) bass and chords, drawn at even
                // odds, then start at least once on a tonic chord, in Ionian or the relative major.
                for (int load = 0; load < 15; load++)
                {
                    // load % 3 + 1 cycles through IDs 1, 2 and 3, five times each.
                    // ChangeCompositionTo presses Next until that ID plays, so each load draws
                    // fresh phrases.
                    h.ChangeCompositionTo((byte)(load % 3 + 1));
                    foreach (ConcreteNote n in h.Session.CurrentComposition.Progressions.SelectMany(p => p.Notes))
                    {
                        Assert.Equal(noteOn[n.Type], n.NoteOnEvent.Data[0]);
                        Assert.Equal(noteOn[n.Type] - 0x10, n.NoteOffEvent.Data[0]);
                        if (n.Type != Note.NoteType.Drum)
                            Assert.InRange(n.Octave, octaves[n.Type][0], octaves[n.Type][1]);
                        // The home octave starts on the key's tonic at or above middle C.
                        if (n.Type == Note.NoteType.Rhythm)
                            Assert.InRange(n.NoteID, 60, 82);
                    }
                }
            }
        }

        [Fact]
        public void ARepeatedProgressionReplaysItsEarlierPhrases()
        {
            using (var h = new PluginHarness())
            {
                // In Daybreak (composition 1), the third progression repeats the first one's ID.
                h.ChangeCompositionTo(1);
                List<ConcreteProgression> daybreak = h.Session.CurrentComposition.Progressions;
                Assert.Equal(daybreak[0].ProgressionID, daybreak[2].ProgressionID);
                Assert.Equal(3, daybreak[2].SequenceID);
                // Assert.Equal compares the two note lists element by element. So the repeat
                // replays the first progression's phrases and melody, while the second progression
                // has different notes.
                Assert.Equal(daybreak[0].Notes, daybreak[2].Notes);
                Assert.Equal(daybreak[0].Melodies[0].Cluster, daybreak[2].Melodies[0].Cluster);
                Assert.NotEqual(daybreak[0].Notes, daybreak[1].Notes);
            }
        }

        [Fact]
        public void BassAndLeadNotesAreReleasedBeforeTheNextNoteOfTheirLine()
        {
            using (var h = new PluginHarness())
            {
                foreach (ConcreteProgression p in h.Session.CurrentComposition.Progressions)
                {
                    // Bass and lead are single lines, so each note has to end before the next
                    // onset in its own line. Drums and rhythm are not checked here.
                    foreach (ConcretePhrase line in new ConcretePhrase[] { p.BassPhrase, p.MelodyPhrase })
                    {
                        // A copied phrase keeps its notes on the grid of the phrase they came from.
                        int slots = p.Numerator * line.Notes[0].Resolution;
                        // Each position is flattened to a slot index. For example, in 4/4 with
                        // resolution 2 there are 8 slots per measure, so measure 1, location 3 is
                        // slot 11.
                        List<int> starts = line.Notes.Select(n => n.Measure * slots + n.Location).Distinct().OrderBy(s => s).ToList();
                        foreach (ConcreteNote n in line.Notes)
                        {
                            int on = n.Measure * slots + n.Location;
                            int off = n.OffMeasure * slots + n.OffLocation;
                            // FirstOrDefault gives 0 when there is no later onset. Every later
                            // onset is above on, which is at least 0, so 0 can only mean none, and
                            // next > 0 tells the two cases apart.
                            int next = starts.FirstOrDefault(s => s > on);
                            if (next > 0)
                                Assert.InRange(off, on + 1, next);
                            else
                                Assert.True(off > on || off == 0, n.NoteInfo);
                        }
                    }
                }
            }
        }

        [Fact]
        public void BassNotesCarryTheChordOfTheirBeatInBothDistributions()
        {
            using (var h = new PluginHarness())
            {
                ConcreteProgression p = h.Session.CurrentComposition.Progressions[0];
                var seen = new HashSet<Phrase.Distribution>();
                // Both distributions are found only through random draws, so the loop runs until
                // each has turned up at least once.
                while (seen.Count < 2)
                {
                    var bass = new BassPhrase(p);
                    seen.Add(bass.NoteDistribution);
                    foreach (ConcreteNote n in bass.Notes)
                    {
                        // Integer division turns a slot into a beat. For example, in 4/4 with
                        // resolution 2, measure 1, location 5 is beat 4 + 2 = 6. The expected
                        // chord is the one with the largest start beat at or before that beat.
                        int beat = n.Measure * p.Numerator + n.Location / bass.Resolution;
                        Assert.Equal(p.Chords.Where(c => c.Key <= beat).OrderBy(c => c.Key).Last().Value.DisplayName, n.Chord);
                    }
                }
            }
        }

        [Fact]
        public async Task DrumTechniquesKeepToTheirGridsAndVibeRefusesOddMeters()
        {
            ConcreteProgression even = NewProgression(4, 8);
            ConcreteProgression odd = NewProgression(3, 6);
            // The draws are random, so each check is repeated 20 times. An odd meter may only get
            // rhythm types 2–3.
            for (int i = 0; i < 20; i++)
            {
                AssertOnGrid(new DrumPhrase(even));
                var oddPhrase = new DrumPhrase(odd);
                Assert.InRange(oddPhrase.PhraseRhythm.RhythmType, 2, 3);
                AssertOnGrid(oddPhrase);
                // xUnit's Assert.Throws<Exception> needs the exact Exception type; a subclass
                // would fail the test.
                Assert.Throws<Exception>(() => Vibe.Instance.Generate(oddPhrase));
            }

            // A one-measure phrase of Steppers may draw a hi-hat on every one of its 16 slots. In
            // every even meter, each rhythm's kicks and hi-hats fit the grid, and the snare may be
            // a side stick.
            int sideSticks = 0;
            // The 1200 generations (4 meters × 3 rhythms × 100) run on a worker task so that a
            // hang shows up as a failure instead of blocking the run.
            Task filling = Task.Run(() =>
            {
                foreach (byte numerator in new byte[] { 2, 4, 6, 8 })
                    foreach (string rhythm in new[] { "OneDrop", "Steppers", "Rock" })
                    {
                        var vibe = new DrumPhrase(NewProgression(numerator, numerator));
                        // Last picks the final rhythm in the list with that name.
                        vibe.PhraseRhythm = DrumPhrase.Rhythms.Last(r => r.RhythmName == rhythm);
                        for (int i = 0; i < 100; i++)
                        {
                            Vibe.Instance.Generate(vibe);
                            AssertOnGrid(vibe);
                            sideSticks += vibe.Notes.Count(n => n.NoteID == DrumPhrase.SideStickNum);
                        }
                    }
            });
            // WhenAny returns whichever task finishes first. If the 30-second delay wins, the Same
            // check fails. Awaiting filling then rethrows any assertion that failed inside the
            // task, and only after that is sideSticks read.
            Assert.Same(filling, await Task.WhenAny(filling, Task.Delay(TimeSpan.FromSeconds(30))));
            await filling;
            Assert.True(sideSticks > 0);
        }

        private static void AssertOnGrid(DrumPhrase dp)
        {
            // Kicks sit on a half-beat grid (2 slots per beat) and every other drum note on a
            // quarter-beat grid (4).
            Assert.Equal(2, dp.KickResolution);
            Assert.Equal(4, dp.HiHatResolution);
            foreach (ConcreteNote n in dp.Notes)
            {
                int resolution = n.NoteID == DrumPhrase.KickNum ? 2 : 4;
                // For example, in 4/4 a kick's location runs from 0 to 7 and a hi-hat's from 0 to
                // 15.
                Assert.InRange(n.Location, 0, dp.Progression.Numerator * resolution - 1);
                Assert.InRange(n.Measure, 0, dp.Progression.TotalMeasures - 1);
                // Each grid slot spans this many session ticks.
                Assert.Equal(Session.SessionResolution / resolution, n.MajorTickMultiplier);
                Assert.Equal(0x99, n.NoteOnEvent.Data[0]);
            }
        }

        [Theory]
        [InlineData(1, 0, 0, 0, 2, Note.Duration.Half)]
        [InlineData(2, 0, 0, 0, 4, Note.Duration.Half)]
        [InlineData(4, 0, 0, 0, 8, Note.Duration.Half)]
        [InlineData(2, 0, 6, 1, 2, Note.Duration.Half)]
        [InlineData(4, 1, 3, 1, 4, Note.Duration.Sixteenth)]
        public void DurationsCountTheSpanInSlotsOfTheNoteResolution(int resolution, int measure, int location,
            int offMeasure, int offLocation, Note.Duration duration)
        {
            // In 4/4 a measure has 4 × resolution slots. The note's type comes from the values
            // passed to the factory.
            var phrase = new ConcretePhrase { Progression = NewProgression(4, 8), Resolution = resolution };
            ConcreteNote note = new ConcreteNoteFactory().GetNote(location, measure, CircleOfFifths.Notes[40], 147, 131, phrase);
            note.OffMeasure = offMeasure;
            note.OffLocation = offLocation;

            Assert.Equal(Note.NoteType.Bass, note.Type);
            // Traces: resolution 1, from 0 to 2 is two quarters, a half. Resolution 2, from (0,6)
            // to (1,2) is slot 6 to slot 10, four eighths, a half. Resolution 4, from (1,3) to
            // (1,4) is one sixteenth.
            Assert.Equal(duration, note.NoteDuration);
        }

        [Theory]
        [InlineData(1, 1)]
        [InlineData(6, 6)]
        [InlineData(3, 2)]
        [InlineData(10, 2)]
        public void ResolutionTakesOneOrAnEvenValueUpToEight(int value, int resolution)
        {
            // The resolution is set to 2 first, so a refused value can be seen: the test expects 3
            // and 10 to leave the 2 in place, while 1 and 6 are taken.
            var phrase = new ConcretePhrase { Resolution = 2 };
            phrase.Resolution = value;
            Assert.Equal(resolution, phrase.Resolution);
        }

        [Theory]
        [InlineData(12, 1, 1, 12)]
        [InlineData(3, 4, 1, 12)]
        [InlineData(2, 2, 0, 16)]
        public void LeadNotesFallInsideTheirMeasureAndProgressionOnceEach(int clusterBeats, int clusters, int multiplier,
            int totalBeats)
        {
            // A cluster of three measures, clusters that start mid-measure, and a melody of one
            // measure that a zero Multiplier repeats to fill the progression.
            ConcreteProgression p = NewProgression(4, totalBeats);
            // Each cluster plays the scale steps "1,3,5" over its beats and starts at c ×
            // clusterBeats. In the second row, that puts starts at 0, 3, 6 and 9, mid-measure.
            p.Melodies.Add(new Melody
            {
                Multiplier = (byte)multiplier, TotalBeats = clusterBeats * clusters,
                Cluster = Enumerable.Range(0, clusters).Select(c => new MelodyCluster
                    { ClusterID = 1, Beats = (byte)clusterBeats, Notes = "1,3,5", Multiplier = 1, Location = c * clusterBeats }).ToArray()
            });
            for (int i = 0; i < 20; i++)
            {
                var lead = new MelodyPhrase(p);
                Assert.All(lead.Notes, n =>
                {
                    // Lead notes sit in 8 slots per 4/4 measure, which is 2 per beat. That is also
                    // why the slot index below is Measure × 8 + Location.
                    Assert.InRange(n.Location, 0, 7);
                    Assert.InRange(n.Measure, 0, p.TotalMeasures - 1);
                });
                // No two lead notes may share a slot. This would catch a repeated melody
                // overlapping itself.
                Assert.Equal(lead.Notes.Count, lead.Notes.Select(n => n.Measure * 8 + n.Location).Distinct().Count());
            }
        }

        [Fact]
        public void MelodyDataReadsAndWritesThroughTheXmlSerializer()
        {
            var serializer = new XmlSerializer(typeof(Melodies));
            // The melody XML is read from the embedded "Melody" string resource of the assembly
            // that holds Melodies.
            string xml = new ResourceManager("Aleator.Properties.Resources", typeof(Melodies).Assembly).GetString("Melody");
            var melodies = (Melodies)serializer.Deserialize(new StringReader(xml));
            Assert.Equal(7, melodies.Melody.Length);
            var written = new StringWriter();
            // Writing the data out and reading it back must keep the cluster note strings intact.
            serializer.Serialize(written, melodies);
            melodies = (Melodies)serializer.Deserialize(new StringReader(written.ToString()));
            Assert.Equal("4,6,5", melodies.Melody[0].Cluster[1].Notes);
        }

        [Fact]
        public void AMelodyThatDoesNotDivideItsProgressionIsRefused()
        {
            // Daybreak's first melody is 4 beats long.
            var progression = new ConcreteProgression { CompositionID = 1, SequenceID = 1, TotalBeats = 6 };
            // LoadMelodies loads the melodies for composition 1, sequence 1. A 6-beat progression
            // cannot hold whole repeats of a 4-beat melody, so it throws with a "not divisible"
            // message.
            Exception e = Assert.Throws<Exception>(() => progression.LoadMelodies());
            Assert.Contains("not divisible", e.Message);
        }
    }
}
