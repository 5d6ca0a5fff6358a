/*
 * Builds a musical phrase of notes over a chord progression and supplies the randomised choices
 * that phrase generation relies on. The constructor picks a note distribution at random and seeds
 * the normal-distribution parameters from the progression's beat count. GetTotal and GetBeat then
 * draw a note total and a beat slot from shared static distributions. CopyToPhrase fits another
 * phrase's notes to this progression's length.
 */
namespace Aleator.Core
{
    using System.Collections.Generic;
    using System.Linq;
    using System;
    using System.Xml.Serialization;
    using System.Diagnostics;
    using Aleator.Core.Helpers;

    public class ConcretePhrase : Phrase
    {
        public ConcretePhrase() 
        {
        }

        public ConcretePhrase(ConcreteProgression progression)
        {
            m_progression = progression;
            Notes = new List<ConcreteNote>();
            // Next(2) returns 0 or 1, so only the first two Distribution values can be chosen
            // here.
            m_noteDistribution = (Distribution)System.Enum.ToObject(typeof(Distribution), Session.RndGenerator.Next(2));
            SetTotals();
        }

        // Protected Fields
        protected ConcreteProgression m_progression = null;
        protected int m_location = 0;
        protected int m_measure = 0;
        protected List<ConcreteNote> m_homeOctaveNotes = null;
        protected List<ConcreteNote> m_notes = null;

        protected int m_noteTotal;
        protected int m_noteMod;

        protected Distribution m_noteDistribution;

        protected int m_resolution;
        protected int m_noteNum;
        protected int m_noteOnMessageNumber;
        protected int m_noteOffMessageNumber;
        protected int m_clusterCount;

        /// <summary>
        /// These static fields are shared by every phrase instance, so setting Mu or Sigma on one
        /// affects all later draws.
        /// </summary>
        protected static NoteFactory m_notefactory = new ConcreteNoteFactory();

        protected static ContinuousUniformDistribution m_continuousMeasure = new ContinuousUniformDistribution();
        protected static RayleighDistribution m_rayleigh = new RayleighDistribution();
        protected static DiscreteUniformDistribution m_discrete = new DiscreteUniformDistribution();
        protected static ContinuousUniformDistribution m_continuous = new ContinuousUniformDistribution();
        protected static NormalDistribution m_normal = new NormalDistribution();

        protected int m_totalBeats;
        protected double m_mu;
        protected int m_spacer;

        private string m_chordInterval;

        protected double m_sigma = 2.0;
        public override ConcreteProgression Progression
        {
            get
            { return m_progression; }
            set
            { m_progression = value; }
        }
        public override List<ConcreteNote> Notes
        {
            get { return this.m_notes; }
            set { this.m_notes = value; }
        }

        public override Distribution NoteDistribution
        {
            get { return this.m_noteDistribution; }
            set { this.m_noteDistribution = value; }
        }

        public override int Resolution
        {
            get { return m_resolution; }
            set
            {
                // Accepts 1 and any even value up to 8; any other value is ignored, and the
                // previous resolution is kept.
                if ((value % 2 == 0 && value <= 8) || value == 1)
                { m_resolution = value; }
                else
                {
                    Debug.WriteLine("Invalid quantize value.");
                }
            }
        }

        public override int PlayableNotesInMeasure
        {
            // Counts the note slots in one measure, for example a numerator of 4 at resolution 2
            // gives 8 slots.
            get
            { return m_progression.Numerator * m_resolution; }
        }

        public override int Multiplier
        {
            // Integer division, so 32 progression beats over 12 phrase beats gives 2.
            get
            { return m_progression.TotalBeats / m_totalBeats; }
        }

        public override string ChordInterval 
        { 
            get => m_chordInterval;
            set => m_chordInterval = value;
        }

        protected override void SetTotals(double sigma = 2.0)
        {
            m_sigma = sigma;
            // Centres the normal draw in GetTotal on the progression's total beats.
            m_mu = m_progression.TotalBeats;
        }

        protected override int GetTotal(double mu, double sigma)
        {
            m_normal.Mu = mu;
            m_normal.Sigma = sigma;

            double normalzero = 0;
            int z = 0;
            // Convert.ToInt32 rounds, so the loop only rejects draws that round to zero or below.
            while (Convert.ToInt32(normalzero) <= 0)
                normalzero = m_normal.NextDouble();
            // The cast truncates, so a draw of 0.6 passes the loop but gives 0; any result below
            // TotalMeasures is raised to TotalMeasures.
            z = (int)normalzero;
            if (z < m_progression.TotalMeasures)
                return m_progression.TotalMeasures;
            else
                return z;
        }

        protected override void GetBeat()
        {
            if (this.Progression.DrumPhrase.PhraseRhythm.Distribution == "Uniform")
            {
                // The uniform draw is rounded and capped at the last slot index.
                m_location = Math.Min((int)Math.Round(m_continuous.NextDouble()), this.PlayableNotesInMeasure - 1);
            }
            else
            {
                // The Rayleigh draw is scaled by a tenth of the slot count and capped at the last
                // slot, which favours early slots.
                m_location = Math.Min((int)Math.Round(m_rayleigh.NextDouble() / 10 * this.PlayableNotesInMeasure),this.PlayableNotesInMeasure - 1);
                if (this.Progression.DrumPhrase.PhraseRhythm.Distribution == "Back")
                {
                    // Mirrors the slot to favour the end of the measure, for example slot 1 of 8
                    // becomes slot 6.
                    m_location = this.PlayableNotesInMeasure-m_location-1;
                }
            }
        }

        protected override void CopyToPhrase(ConcretePhrase p)
        {
            m_notes = new List<ConcreteNote>();
    
            // A longer source keeps only the notes that fall inside this progression's measures.
            if (this.Progression.TotalMeasures < p.Progression.TotalMeasures)
                Notes.AddRange(p.Notes.Where(n => n.Measure < this.Progression.TotalMeasures));
            else
            if (this.Progression.TotalMeasures > p.Progression.TotalMeasures)
            {
                int additional = this.Progression.TotalMeasures - p.Progression.TotalMeasures;
                int groupcount = p.Progression.TotalMeasures;
                ConcreteNote copy = null;
                var newNotes = new List<ConcreteNote>();
                // Notes in the first measures are copied and shifted by the source length, for
                // example a source of 5 measures and a target of 8 copies measures 0 to 2 into 5
                // to 7.
                foreach (var n in p.Notes.Where(n => n.Measure < additional))
                {
                    if (this.GetType() == typeof(DrumPhrase))
                        copy = (ConcreteNote)m_notefactory.GetNote(n.Location, n.Measure + groupcount, n.NoteID, n.MessageOnID, n.MessageOffID, this);
                    else
                    {
                        // Non-drum copies take the source's resolution before the factory builds
                        // the note from the source note.
                        this.Resolution = p.Resolution;
                        copy = m_notefactory.GetNote(n.Location, n.Measure + groupcount, n, n.MessageOnID, n.MessageOffID, this);
                    }
                    copy.OffMeasure = n.OffMeasure + groupcount;
                    copy.OffLocation = n.OffLocation;
                    newNotes.Add(copy);
                }
                // The source's own notes are added as the same instances, followed by the shifted
                // copies.
                Notes.AddRange(p.Notes);  
                Notes.AddRange(newNotes);
            }
            else
                Notes.AddRange(p.Notes);
        }

        protected override void Generate(int resolution)
        {
            // Only records the resolution, bypassing the validation in the Resolution setter.
            m_resolution = resolution;
          }

    }
}
