using System.Linq;
using Aleator.Core;
using Xunit;

namespace Aleator.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void Plays()
        {
            using (var h = new PluginHarness())
            {
                var c = h.Session.CurrentComposition;
                System.Console.WriteLine(c.Name + " " + c.KeySignature + " " + c.Progressions.Count);
                foreach (var p in c.Progressions)
                {
                    System.Console.WriteLine(p.ProgressionID + " " + p.Key + " " + p.ScaleDegrees + " " + p.TotalMeasures + " notes " + p.Notes.Count + " " + string.Join(",", p.Chords.Values.Select(x => x.DisplayName)));
                    foreach (var n in p.Notes.Where(n => n.Type != Note.NoteType.Drum).Take(100)) System.Console.WriteLine("  " + n.NoteInfo + " " + n.Name + n.Octave + " " + n.NoteID + " " + n.DurationStr);
                }
                h.Session.Start();
                PluginHarness.WaitFor(() => h.Midi.Count > 200);
                h.Session.Stop();
                foreach (var d in h.Midi.Take(60)) System.Console.WriteLine(System.BitConverter.ToString(d));
            }
        }
    }
}
