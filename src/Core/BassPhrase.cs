/*
 * Generates a bass line for a chord progression and adds its notes to the progression. The
 * constructor either picks a random distribution and calls SetTotals, or copies the distribution
 * and notes of an existing bass phrase. SetTotals sizes the note count, sets the bass on/off
 * message IDs and calls Generate, which sends the Rigid distribution to Rigid and every other one
 * to Tight. Each placed note looks up the chord sounding at its beat and takes a random note of
 * that chord in Session.LowOctave. m_homeOctaveNotes serves as a scratch list for that pick and is
 * cleared after each one, and AddRests runs once the notes are placed.
 */
using Aleator.Resources;
using System;
using System.Linq;
using System.Collections.Generic;
using Aleator.Properties;
using System.Diagnostics;
namespace Aleator.Core
{
    public class BassPhrase : ConcretePhrase
    {
        /// <summary>
        /// Read once when the phrase is constructed, so later changes to Session.HomeOctave do not
        /// reach an existing phrase.
        /// </summary>
        private int m_bassOctave = Session.HomeOctave.Value - 1;
        public BassPhrase(ConcreteProgression progression, BassPhrase basephrase = null)
        {
            m_progression = progression;
            Notes = new List<ConcreteNote>();
            m_homeOctaveNotes = new List<ConcreteNote>();

            if (basephrase == null)
            {
                // Next(2) yields only 0 or 1, so only the first two members of Phrase.Distribution
                // can be drawn here.
                m_noteDistribution = (Phrase.Distribution)Enum.ToObject(typeof(Phrase.Distribution), Session.RndGenerator.Next(2));
                SetTotals();
            }
            else
            {
                m_noteDistribution = basephrase.m_noteDistribution;
                CopyToPhrase(basephrase);
            }
            // Runs after both branches, so a copied phrase also contributes its notes to the
            // progression.
            this.Progression.Notes.AddRange(m_notes);
        }
        protected override void SetTotals(double sigma = 2.0)
        {
            if (NoteDistribution != Aleator.Core.Phrase.Distribution.Rigid)
            {
                // The sigma argument of this override is not forwarded; the base is always called
                // with 2.
                base.SetTotals(2);
                m_noteTotal = GetTotal(m_mu, m_sigma);
            }
            else {
                // The rigid total is a continuous draw bounded by TotalBeats - TotalMeasures and
                // TotalBeats - 1, truncated to an int.
                m_continuous.Beta = m_progression.TotalBeats - 1;
                m_continuous.Alpha = m_progression.TotalBeats - m_progression.TotalMeasures;
                m_noteTotal = (int)(m_continuous.NextDouble());
            }
            
            // The message IDs are set before Generate because every note built there is given
            // them.
            m_noteOnMessageNumber = Convert.ToInt16(AppResources.BassOnMessageID);
            m_noteOffMessageNumber = Convert.ToInt16(AppResources.BassOffMessageID);
            Generate();
        }
        protected override void Generate(int resolution = 2)
        {
            // Resolution is stored before dispatch because chord lookups divide a location by it,
            // e.g. location 5 at resolution 2 falls on beat 2.
            m_resolution = resolution;
            if (NoteDistribution == Aleator.Core.Phrase.Distribution.Rigid)
                Rigid();
            else
                Tight();
        }
        /// <summary>
        /// Builds a repeating rhythm: measure 0 gets an equal share of the total at distinct
        /// locations, later measures reuse those locations with fresh chord notes, and any
        /// remainder goes to slots that no measure uses.
        /// </summary>
        protected override void Tight()
        {
            Chord chord;
            ConcreteNote note;
            // Integer division: 10 notes over 4 measures gives 2 per measure, and the 2 left over
            // are placed by the last loop.
            int measurenoteTotal = m_noteTotal / m_progression.TotalMeasures;
            int localNoteCounter = 0;
            m_continuous.Beta = PlayableNotesInMeasure - 1;
            m_continuous.Alpha = 0;
            m_rayleigh.Sigma = 3;
            int beatbase = 0;
            int attempts = 0;
            this.m_measure = 0;
            // The counter only grows when GetBeat is followed by a location not yet used in
            // measure 0, so duplicates are retried.
            while (localNoteCounter < measurenoteTotal)
            {
                GetBeat();
                if ((from k in m_notes where k != null && k.Location == m_location && k.Measure == 0 select k).Any() == false)
                {
                    // Takes the latest chord starting at or before the note's beat; location /
                    // resolution turns the sub-beat slot into a beat.
                    chord = (from ch in Progression.Chords where ch.Key <= m_location / m_resolution orderby ch.Key
                            descending select ch.Value).First();
                    m_homeOctaveNotes.AddRange(from k in chord.Notes where k.Octave == Session.LowOctave select k);
                    note = m_homeOctaveNotes[Session.RndGenerator.Next(m_homeOctaveNotes.Count)];
                    m_noteNum = note.NoteID;
                    ChordInterval = chord.GetChordInterval(note);
                    m_notes.Add(m_notefactory.GetNote(m_location, 0, note, m_noteOnMessageNumber, m_noteOffMessageNumber,
                        this, chord.DisplayName));
                    localNoteCounter++;
                    // Clearing after each pick keeps the notes of one chord from mixing into the
                    // next pick.
                    m_homeOctaveNotes.Clear();
                }
            }
            for (int measurecounter = 1; measurecounter < m_progression.TotalMeasures; measurecounter++)
            {
                // Offsets chord lookups into this measure, e.g. measure 2 with a numerator of 4
                // starts at beat 8.
                beatbase = measurecounter * Progression.Numerator;
                if (localNoteCounter > m_progression.TotalMeasures * measurenoteTotal)
                {
                    break;
                }
                try
                {
                    for (int j = 0; j < measurenoteTotal; j++)
                    {

                        // localNoteCounter % measurenoteTotal cycles through the first
                        // measurenoteTotal entries of m_notes, so each measure repeats the measure
                        // 0 locations; with 2 per measure, measure 1 starts at counter 2 and reads
                        // indices 0 and 1.
                        m_location = m_notes[localNoteCounter % measurenoteTotal].Location;
                        chord = (from ch in Progression.Chords where ch.Key <= beatbase + m_location / m_resolution
                             orderby ch.Key descending select ch.Value).First();
                        m_homeOctaveNotes.AddRange(from k in chord.Notes where k.Octave == Session.LowOctave select k);
                        note = m_homeOctaveNotes[Session.RndGenerator.Next(m_homeOctaveNotes.Count)];
                        ChordInterval = chord.GetChordInterval(note);
                        m_notes.Add(m_notefactory.GetNote(m_location, measurecounter, note, m_noteOnMessageNumber, m_noteOffMessageNumber,
                            this, chord.DisplayName));
                        localNoteCounter++;
                        m_homeOctaveNotes.Clear();
                    }
                }
                catch (ArgumentOutOfRangeException)
                {
                    // A chord with no LowOctave notes makes Next(0) return 0 and the index throw;
                    // that skips the rest of the measure instead of ending generation.
                    continue;
                }
            }
            // Gathers slots that hold no note in any measure, so a remainder note never lands on
            // the repeated rhythm.
            var freeLocations = new List<int>();
            var nonnullnotes = m_notes.Where(k => k != null).ToList();
            try
            {
                for (int beatNumber = 0; beatNumber < PlayableNotesInMeasure; beatNumber++)
                {
                    if (nonnullnotes.Where(k => k.Location == beatNumber).Count() == 0)
                        freeLocations.Add(beatNumber);
                }
            }
            catch (NullReferenceException nu)
            {
                Debug.WriteLine("Error message: " + nu.Message);
            }

            // With no free slot the remainder is not placed, and the phrase ends with fewer than
            // m_noteTotal notes.
            if (freeLocations.Count > 0)
            {
                // One free slot is tried in random measures, and a measure that already holds a
                // note there is skipped.
                this.m_location = freeLocations[Session.RndGenerator.Next(freeLocations.Count)];
                while (localNoteCounter < m_noteTotal)
                {
                    this.m_measure = Session.RndGenerator.Next(m_progression.TotalMeasures);
                    // attempts counts every pass, hit or miss; after TotalMeasures passes a new
                    // free slot is drawn, which spreads the remainder.
                    if (attempts == m_progression.TotalMeasures)
                    {
                        attempts = 0;
                        this.m_location = freeLocations[Session.RndGenerator.Next(freeLocations.Count)];
                    }
                    if ((from k in m_notes where k != null && k.Location == m_location && k.Measure == m_measure select k).Count() == 0)
                    {
                        beatbase = this.m_measure * m_progression.Numerator;
                        chord = (from ch in Progression.Chords where ch.Key <= beatbase + m_location / m_resolution
                             orderby ch.Key descending select ch.Value).First();
                        m_homeOctaveNotes.AddRange(from k in chord.Notes where k.Octave == Session.LowOctave select k);
                        note = m_homeOctaveNotes[Session.RndGenerator.Next(m_homeOctaveNotes.Count)];
                        ChordInterval = chord.GetChordInterval(note);
                        m_notes.Add(m_notefactory.GetNote(m_location, m_measure, note, m_noteOnMessageNumber, m_noteOffMessageNumber,
                            this, chord.DisplayName));
                        localNoteCounter++;
                        m_homeOctaveNotes.Clear();
                    }
                    attempts++;
                }
            }
            AddRests();
        }
        /// <summary>
        /// Places m_noteTotal notes at random measure and beat pairs and retries occupied pairs;
        /// the measure is a continuous draw over 0..TotalMeasures - 1 rounded to the nearest
        /// integer.
        /// </summary>
        protected override void Loose()
        {
            m_continuous.Beta = PlayableNotesInMeasure - 1;
            m_continuous.Alpha = 0;
            m_continuousMeasure.Beta = m_progression.TotalMeasures - 1;
            m_continuousMeasure.Alpha = 0;
            m_rayleigh.Sigma = 3;
            for (int i = 0; i < m_noteTotal; )
            {
                m_measure = (int)Math.Round(m_continuousMeasure.NextDouble(), 0);
                GetBeat();
                if ((from k in m_notes where k != null && k.Location == m_location && k.Measure == m_measure select k).Any() == false)
                {
                    var beatbase = m_progression.Numerator * m_measure;
                    var chord = (from ch in Progression.Chords where ch.Key <= beatbase + m_location / m_resolution
                                     orderby ch.Key descending select ch.Value).First();
                    m_homeOctaveNotes.AddRange(from k in chord.Notes where k.Octave == Session.LowOctave select k);
                    var note = m_homeOctaveNotes[Session.RndGenerator.Next(m_homeOctaveNotes.Count)];
                    ChordInterval = chord.GetChordInterval(note);
                    m_noteNum = note.NoteID;
                    m_notes.Add(m_notefactory.GetNote(m_location, m_measure, note, m_noteOnMessageNumber,
                        m_noteOffMessageNumber, this, chord.DisplayName));
                    i++;
                    m_homeOctaveNotes.Clear();
                }
            }
            AddRests();
        }
        protected override void Rigid()
        {
            // This slot stays silent in every measure.
            var position = Session.RndGenerator.Next(PlayableNotesInMeasure);
            // The length is drawn from 0..TotalMeasures - 1, so at least one measure keeps its
            // notes.
            var restMeasures = new int[Session.RndGenerator.Next(m_progression.TotalMeasures)];
            Chord.ScaleDegree? lastDegree = null;
            var note = (ConcreteNote)m_notefactory.GetNote();
            for (var i = 0; i < restMeasures.Count(); )
            {
                m_measure = Session.RndGenerator.Next(m_progression.TotalMeasures);
                // The array starts zero-filled, so 0 is rejected while any slot is unfilled; the
                // result is distinct measures from 1 upward, and measure 0 never rests. E.g. 4
                // measures and length 2 rest two of measures 1–3.
                if (restMeasures.Contains(m_measure) == false)
                {
                    restMeasures[i] = m_measure;
                    i += 1;
                }
            }
            for (var measureCounter = 0; measureCounter < m_progression.TotalMeasures; measureCounter++)
            {
                var beatbase = m_progression.Numerator * (measureCounter);
                for (var b = 0; b < PlayableNotesInMeasure; b++)
                {
                    if (restMeasures.Contains(measureCounter) == false && position != b)
                    {
                        var chord = (from ch in Progression.Chords where ch.Key <= beatbase + b / m_resolution
                                     orderby ch.Key descending select ch.Value).First();
                        // A new bass note is picked only when the chord degree changes, so one
                        // note repeats across a chord; lastDegree is not reset per measure, so the
                        // repeat also crosses bar lines.
                        if (chord.Degree != lastDegree)
                        {
                            m_homeOctaveNotes.AddRange(from k in chord.Notes where k.Octave == Session.LowOctave select k);
                            note = m_homeOctaveNotes[Session.RndGenerator.Next(m_homeOctaveNotes.Count)];
                            ChordInterval = chord.GetChordInterval(note);
                            m_noteNum = note.NoteID;
                            m_homeOctaveNotes.Clear();
                        }
                        m_notes.Add(m_notefactory.GetNote(b, measureCounter, note, m_noteOnMessageNumber,
                            m_noteOffMessageNumber, this, chord.DisplayName));
                        lastDegree = chord.Degree;
                    }
                }
            }
            AddRests();
        }
    }
}
