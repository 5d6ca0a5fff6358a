namespace Aleator.Core
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// The base of every phrase: one part's notes over a progression, placed on the phrase's own
    /// grid of Resolution slots a beat.
    /// </summary>
    public abstract class Phrase
    {
        /// <summary>
        /// How a phrase spreads its notes. The phrases draw one of the first two with Next(2).
        /// </summary>
        public enum Distribution
        {
            Tight,
            Rigid,
            Loose
        }

        public abstract ConcreteProgression Progression { get; set; }
        public abstract List<ConcreteNote> Notes { get; set; }
        public abstract Distribution NoteDistribution { get; set; }
        public abstract int Resolution { get; set; }
        public abstract int PlayableNotesInMeasure { get; }
        public abstract int Multiplier { get; }
        public abstract string ChordInterval { get; set; }

        protected abstract void SetTotals(double sigma = 2.0);
        protected abstract int GetTotal(double mu, double sigma);
        protected abstract void GetBeat();
        protected abstract void CopyToPhrase(ConcretePhrase p);
        protected abstract void Generate(int resolution);

        protected virtual void Tight()
        {
        }

        protected virtual void Loose()
        {
        }

        protected virtual void Rigid()
        {
        }

        /// <summary>
        /// Gives every note its OffLocation and OffMeasure. The notes that start together are held
        /// together for 1 to sustain - 1 slots, where sustain is the distance to the next start of
        /// the line (1 when that distance is 1), so each is released no later than the next note
        /// starts. The last start is held towards the phrase's end, which wraps to measure 0,
        /// location 0. Example: 8 slots a measure, starts at 3 and 6 of measure 0: the first is
        /// released at 4 or 5.
        /// </summary>
        protected virtual void AddRests()
        {
            Notes.Sort();

            int slots = PlayableNotesInMeasure;
            int total = Progression.TotalMeasures * slots;
            var starts = Notes.GroupBy(n => n.Measure * slots + n.Location).ToList();

            for (int i = 0; i < starts.Count; i++)
            {
                int next = i + 1 < starts.Count ? starts[i + 1].Key : total;
                int off = (starts[i].Key + Session.RndGenerator.Next(1, next - starts[i].Key)) % total;

                foreach (ConcreteNote note in starts[i])
                {
                    note.OffMeasure = off / slots;
                    note.OffLocation = off % slots;
                }
            }
        }
    }
}
