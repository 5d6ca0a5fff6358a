/*
 * Builds a chord-based rhythm phrase for a progression, where each placed event is three notes:
 * the root, third and fifth of the chord sounding at that position. The constructor has SetTotals
 * choose at random between a Tight and a Rigid layout, and runs the chosen filler. Each filler
 * finds the chord by taking the latest progression chord whose key is at or before the event's
 * beat, then adds the three notes through the note factory. Both fillers end with AddRests, which
 * sets every note's off point, and the constructor then appends the phrase's notes to the
 * progression's overall list. The fillers share the inherited m_location, m_measure, m_notes and
 * m_resolution state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Aleator.Core
{
    /// <summary>
    /// RhythmPhrases inherit from ConcretePhrase; the main differentiation is that RhythmPhrase is instantiated first, typically
    /// outside of ThreadedAssemblePhrases(), and the NoteFactory uses this to build the Notes, while the ConcretePhrase objects are instantiated
    /// along chronological sequence after this has been initially built according to MonophonyMode (typically MonophonyMode.Free) and before a HarmonicPhrase is passed in for 
    /// SciPhrase pitch assignment. 
    /// </summary>
    public class RhythmPhrase : ConcretePhrase
    {
        #region Properties

        /// <summary>
        /// Scratch list that holds the current chord's root, third and fifth at indexes 0 to 2. It
        /// is cleared after each chord, so those indexes always refer to the chord just looked up.
        /// </summary>
        List<ConcreteNote> m_chordNotes;

        private int m_chordResolution;
        /// <summary>
        /// Stores 1 and 2 as given, and stores 3 as 4, so the constructor's random draw of 1 to 3
        /// ends up as 1, 2 or 4.
        /// </summary>
        public int ChordResolution { get { return m_chordResolution; } set 
        { 
            switch (value)
            {
                case 3:
                    m_chordResolution = 4;
                    break;
                default:
                    m_chordResolution = value;
                    break;
            }
        
        
        
        } }

        /// <summary>
        /// Number of chords the Tight layout spreads across the measures. It is set only on the
        /// non-rigid branch of SetTotals.
        /// </summary>
        private int m_chordTotal;

        /// <summary>
        /// Chosen in SetTotals and read by the constructor to pick Rigid or Tight, so SetTotals
        /// must run before that choice.
        /// </summary>
        private bool m_rigid;

        #endregion

        /// <summary>
        /// With no basephrase, the phrase is generated at random. With a basephrase, its chord
        /// resolution is taken over and the rest is copied from it. Either way the resulting notes
        /// are added to Progression.Notes.
        /// </summary>
        public RhythmPhrase(ConcreteProgression progression, RhythmPhrase basephrase = null)
        {

            m_progression = progression;
            Notes = new List<ConcreteNote>();
            m_chordNotes = new List<ConcreteNote>();

            if (basephrase == null)
            {
                

                ChordResolution = Session.RndGenerator.Next(1, 4);

                SetTotals();

                // Even odds of 1 or 2. Chord lookups divide a position by this value to get a
                // beat, e.g. with 2, position 5 maps to beat 2 under integer division.
                if (Session.RndGenerator.Next(1, 3) == 1)
                    m_resolution = 1;
                else
                    m_resolution = 2;

                if (!m_rigid)
                {
                    m_noteDistribution = Distribution.Tight;
                    Tight();
                }
                else
                {
                    m_noteDistribution = Distribution.Rigid;
                    Rigid();
                }

            }
            else //create an identical phrase based on basephrase
            {
                // The field is passed through the setter, so an odd stored value would be remapped
                // again. Only 3 changes, and the setter never stores 3.
                ChordResolution = basephrase.m_chordResolution;
                CopyToPhrase(basephrase);
            }

            //Add new note.NoteCount to Progression.NoteCount (overall Note Total)
            Progression.Notes.AddRange(m_notes);


        }

 

        #region Protected/Private Methods

        /// <summary>
        /// Flips a coin between the two layouts. Only the Tight side runs base.SetTotals and draws
        /// a chord total. The MIDI-style on/off message numbers are set on both sides.
        /// </summary>
        protected override void SetTotals(double sigma = 2.0)
        {

            

            if (Session.RndGenerator.Next(1, 3) == 1)
            {
                m_rigid = false;
                base.SetTotals();
                m_chordTotal = GetTotal(m_mu, m_sigma);
            }
            else
                m_rigid = true;

            // The message IDs are resource strings parsed with Convert.ToInt16, which throws if a
            // value is not a 16-bit number.
            m_noteOnMessageNumber = Convert.ToInt16(Aleator.Resources.AppResources.RhythmOnMessageID);
            m_noteOffMessageNumber = Convert.ToInt16(Aleator.Resources.AppResources.RhythmOffMessageID);

        }

        /// <summary>
        /// Picks chord positions in measure 0, repeats those positions in every later measure with
        /// each measure's own chord, then adds extra chords at positions left empty in every
        /// measure.
        /// </summary>
        protected override void Tight()
        {
            m_continuous.Beta = PlayableNotesInMeasure - 1;
            m_continuous.Alpha = 0;
            m_rayleigh.Sigma = 3;

            // Integer division drops the remainder, e.g. 10 chords over 4 measures gives 2 per
            // measure.
            int chordsPerMeasure = m_chordTotal / m_progression.TotalMeasures;
            // The cap lets the loop below finish. It needs chordsPerMeasure distinct positions in
            // measure 0, and a measure has only PlayableNotesInMeasure of them.
            if (chordsPerMeasure > PlayableNotesInMeasure) chordsPerMeasure = PlayableNotesInMeasure;
            int count = 0;
            int beatbase = 0;
            int attempts = 0;

            // Placeholders; each is overwritten from m_chordNotes before any note is built from
            // it.
            ConcreteNote RootNote = (ConcreteNote) m_notefactory.GetNote();
            ConcreteNote ThirdNote = (ConcreteNote)m_notefactory.GetNote();
            ConcreteNote FifthNote = (ConcreteNote)m_notefactory.GetNote();
            Chord c;

            m_measure = 0;
            // The loop depends on GetBeat leaving a new m_location each pass. Positions already
            // used in measure 0 are skipped without counting, so the loop ends only after
            // chordsPerMeasure distinct positions.
            while (count < chordsPerMeasure)
            {

                GetBeat();
                
                if (!m_notes.Where(k => k != null && k.Location == m_location && k.Measure == 0).Any())
                {
                    //find most recently existing chord at time of current location
                    c = (from ch in Progression.Chords
                         where ch.Key <= m_location / m_resolution
                         orderby ch.Key descending
                         select ch.Value).First();



                    // First() throws if the chord has no note in Roots, Thirds or Fifths, so every
                    // chord in the progression needs all three.
                    m_chordNotes.Add(c.Notes.Where(k => c.Roots.Contains(k)).First());
                    m_chordNotes.Add(c.Notes.Where(k => c.Thirds.Contains(k)).First());
                    m_chordNotes.Add(c.Notes.Where(k => c.Fifths.Contains(k)).First());

                    RootNote = m_chordNotes[0];
                    ThirdNote = m_chordNotes[1];
                    FifthNote = m_chordNotes[2];

                    // All three notes share the location and measure, and each carries the chord's
                    // display name.
                    m_notes.Add(m_notefactory.GetNote(m_location, 0, RootNote, m_noteOnMessageNumber, m_noteOffMessageNumber,this,c.DisplayName));
                    m_notes.Add(m_notefactory.GetNote(m_location, 0, ThirdNote, m_noteOnMessageNumber, m_noteOffMessageNumber,this,c.DisplayName));
                    m_notes.Add(m_notefactory.GetNote(m_location, 0, FifthNote, m_noteOnMessageNumber, m_noteOffMessageNumber,this,c.DisplayName));

                    Debug.WriteLine(string.Format("Adding {0} chord: {1},{2},{3} | Measure: {4}, Location: {5}", c.DisplayName, RootNote.Name, ThirdNote.Name, FifthNote.Name, m_measure, m_location));

                    m_chordNotes.Clear();
                    count++;
                }

            }

            // Starts at measure 1 because measure 0 was filled by the loop above.
            for (int i = 1; i < m_progression.TotalMeasures; i++)
            {

                // Offset in beats from the start of the progression to measure i, used so the
                // chord lookup finds the chord sounding in this measure.
                beatbase = i * m_progression.Numerator;
                if (count > m_progression.TotalMeasures * chordsPerMeasure)
                {
                    break;
                }

                try
                {

                    // Measure 0 added its chords as consecutive root/third/fifth triples at the
                    // start of m_notes. So index j*3 is the root of its j-th chord, and its
                    // location is reused here.
                    for (int j = 0; j < chordsPerMeasure; j++)
                    {
                        //make sure we're not replacing m_location at beginning of new measure
                        if (j == 0)
                            m_location = m_notes[0].Location;
                        else
                            m_location = m_notes[j * 3].Location;
 
          

                        //find most recently existing chord at time of current m_location
                        c = (from ch in Progression.Chords
                             where ch.Key <= beatbase + m_location / m_resolution
                             orderby ch.Key descending
                             select ch.Value).First();



                        m_chordNotes.Add(c.Notes.Where(k => c.Roots.Contains(k)).First());
                        m_chordNotes.Add(c.Notes.Where(k => c.Thirds.Contains(k)).First());
                        m_chordNotes.Add(c.Notes.Where(k => c.Fifths.Contains(k)).First());

                        RootNote = m_chordNotes[0];
                        ThirdNote = m_chordNotes[1];
                        FifthNote = m_chordNotes[2];
  


                        
                        m_notes.Add(m_notefactory.GetNote(m_location, i, RootNote, m_noteOnMessageNumber, m_noteOffMessageNumber, this, c.DisplayName));
                        m_notes.Add(m_notefactory.GetNote(m_location, i, ThirdNote, m_noteOnMessageNumber, m_noteOffMessageNumber, this, c.DisplayName));
                        m_notes.Add(m_notefactory.GetNote(m_location, i, FifthNote, m_noteOnMessageNumber, m_noteOffMessageNumber, this, c.DisplayName));

                        Debug.WriteLine(string.Format("Adding {0} chord: {1},{2},{3} | Measure: {4}, Location: {5}", c.DisplayName, RootNote.Name, ThirdNote.Name, FifthNote.Name, i, m_location));
                        m_chordNotes.Clear();
                        count++;
                    
                    }
                }
                catch (IndexOutOfRangeException e)
                {
                    Debug.WriteLine(e.Message);
                }


            }

            //remaining
            List<int> freeLocations = new List<int>();
            // Snapshot of all notes, from every measure so far, used to find positions that are
            // still empty.
            List<ConcreteNote> notes = m_notes.Where(k=> k != null).ToList();

            try
            {
                // A position counts as free only if no note in any measure sits there, because the
                // check ignores Measure.
                for (int i = 0; i < PlayableNotesInMeasure; i++)
                {
                    if (notes.Where(k => k.Location == i).Count() == 0)
                        freeLocations.Add(i);

                }
            }
            catch (NullReferenceException e)
            {
                Debug.WriteLine("Error message: " + e.Message);
            }


            // freeLocations holds positions with no note in any measure. If none are free, this
            // pass is skipped and count may stay below m_noteTotal.
            if (freeLocations.Count > 0)
            {

                //random continuous measure location (phrase lacks anything playable at)
                m_location = freeLocations[Session.RndGenerator.Next(freeLocations.Count)];


                // Measures are drawn at random with repeats, so an attempt on an occupied slot
                // adds nothing. attempts counts them, and after TotalMeasures of them a new free
                // position is chosen.
                while (count < m_noteTotal)
                {

                    // Measures are drawn with repeats, so the same measure can come up again.
                    m_measure = Session.RndGenerator.Next(m_progression.TotalMeasures);
                    if (attempts == m_progression.TotalMeasures)
                    {
                        attempts = 0;
                        m_location = freeLocations[Session.RndGenerator.Next(freeLocations.Count)]; //if we need more than one spot in a measure

                    }

 
                    
                    // A new chord goes only where nothing yet sits at this location in the drawn
                    // measure. Otherwise the pass just counts as an attempt.
                    if (!m_notes.Where(k => k != null && k.Location == m_location && k.Measure == m_measure).Any())
                    {

              
                        //find most recently existing chord at time of current m_location
                        beatbase = m_measure * m_progression.Numerator;
                        // The beat offset is recomputed for the drawn measure so the lookup gets
                        // that measure's chord.
                        c = (from ch in Progression.Chords
                             where ch.Key <= beatbase + m_location / m_resolution
                             orderby ch.Key descending
                             select ch.Value).First();



                        m_chordNotes.Add(c.Notes.Where(k => c.Roots.Contains(k)).First());
                        m_chordNotes.Add(c.Notes.Where(k => c.Thirds.Contains(k)).First());
                        m_chordNotes.Add(c.Notes.Where(k => c.Fifths.Contains(k)).First());

                        RootNote = m_chordNotes[0];
                        ThirdNote = m_chordNotes[1];
                        FifthNote = m_chordNotes[2];


                        m_notes.Add(m_notefactory.GetNote(m_location, m_measure, RootNote, m_noteOnMessageNumber, m_noteOffMessageNumber, this, c.DisplayName));
                        m_notes.Add(m_notefactory.GetNote(m_location, m_measure, ThirdNote, m_noteOnMessageNumber, m_noteOffMessageNumber, this, c.DisplayName));
                        m_notes.Add(m_notefactory.GetNote(m_location, m_measure, FifthNote, m_noteOnMessageNumber, m_noteOffMessageNumber, this, c.DisplayName));

                        Debug.WriteLine(string.Format("Adding {0} chord: {1},{2},{3} | Measure: {4}, Location: {5}", c.DisplayName, RootNote.Name, ThirdNote.Name, FifthNote.Name, m_measure, m_location));
                        m_chordNotes.Clear();
                        // count tracks chords, not notes, even though each chord adds three notes.
                        // Here it is compared with m_noteTotal.
                        count++;

                    }

                    attempts++;
                }
            }

            // Off points are assigned only after every chord is placed, since sustains depend on
            // the gaps between locations.
            AddRests();
        }

        /// <summary>
        /// Fills every position of every measure with a chord except one random position, which
        /// stays empty throughout.
        /// </summary>
        protected override void Rigid()
        {
            // Skipped position, the same in all measures, so each measure gets
            // PlayableNotesInMeasure - 1 chords.
            int step = Session.RndGenerator.Next(PlayableNotesInMeasure);
            // Starting as null makes the first comparison differ, so the first chord always loads
            // its notes.
            Chord.ScaleDegree? previousChordDegree = null;


            ConcreteNote RootNote = (ConcreteNote)m_notefactory.GetNote();
            ConcreteNote ThirdNote = (ConcreteNote)m_notefactory.GetNote();
            ConcreteNote FifthNote = (ConcreteNote)m_notefactory.GetNote();


            for (int i = 0; i < Progression.TotalMeasures; i++)
            {
                int beatbase = m_progression.Numerator * i;

                for (int j = 0; j < PlayableNotesInMeasure; j++)
                {
                    if (step != j)
                    {

                        //find most recently existing chord at time of current m_location
                        Chord chord = (from ch in Progression.Chords
                                       where ch.Key <= beatbase + j / m_resolution
                                       orderby ch.Key descending
                                       select ch.Value).First();

 
                        // When the scale degree matches the previous chord's, the earlier root,
                        // third and fifth are reused without another lookup.
                        if (chord.Degree != previousChordDegree)
                        {
                            m_chordNotes.Add(chord.Notes.Where(k => chord.Roots.Contains(k)).First());
                            m_chordNotes.Add(chord.Notes.Where(k => chord.Thirds.Contains(k)).First());
                            m_chordNotes.Add(chord.Notes.Where(k => chord.Fifths.Contains(k)).First());

                            RootNote = m_chordNotes[0];
                            ThirdNote = m_chordNotes[1];
                            FifthNote = m_chordNotes[2];

                            // ChordInterval is updated only when the degree changes, in step with
                            // the notes.
                            ChordInterval = chord.GetChordInterval(RootNote);
                            m_chordNotes.Clear();
                        }

 
                        // Position j and measure i are used directly, so m_location and m_measure
                        // are left untouched here.
                        m_notes.Add(m_notefactory.GetNote(j, i, RootNote, m_noteOnMessageNumber, m_noteOffMessageNumber, this, chord.DisplayName));
                        m_notes.Add(m_notefactory.GetNote(j, i, ThirdNote, m_noteOnMessageNumber, m_noteOffMessageNumber, this, chord.DisplayName));
                        m_notes.Add(m_notefactory.GetNote(j, i, FifthNote, m_noteOnMessageNumber, m_noteOffMessageNumber, this, chord.DisplayName));

                        Debug.WriteLine(string.Format("Adding {0} chord: {1},{2},{3} | Measure: {4}, Location: {5}", chord.DisplayName, RootNote.Name, ThirdNote.Name, FifthNote.Name, i, j));


                        previousChordDegree = chord.Degree;

                    }

                }

            }
            
            AddRests();
        }

                  
        /// <summary>
        /// Sets each note's off location and off measure. Notes at the same location share one
        /// random length across all measures.
        /// </summary>
        protected override void AddRests()
        {
         
            // Sorts the list before grouping, so each group's first note and the order of groups
            // follow ConcreteNote's own ordering.
            Notes.Sort();

            // Groups span all measures, since only Location is the key.
            var query = Notes.GroupBy(a => a.Location);
            int locationCount = query.Count();
            int counter = 0;
            foreach (var location in query)
            {
                int nextNote;
                int sustain;
                // Sustain is the gap to the next group's location, e.g. from 0 to 3 it is 3.
                if (counter < query.Count() - 1)
                { 
                    var nextLocation = query.ElementAt(counter + 1);
                    nextNote = nextLocation.ElementAt(0).Location;
                    sustain = nextNote - location.ElementAt(0).Location;

                }
                else
                {
                    // The last group wraps to the first location in the next measure. With 8
                    // positions, last at 6 and first at 0, the sustain is 8 - 6 + 0 = 2.
                    nextNote = query.ElementAt(0).ElementAt(0).Location;
                    sustain = PlayableNotesInMeasure - location.ElementAt(0).Location + nextNote;
                }

                // Random.Next(1, sustain) gives 1 to sustain - 1, so a note ends before the next
                // location. A sustain of 1 gives 1.
                int count = Session.RndGenerator.Next(1, sustain);

                foreach (ConcreteNote note in location)
                {
                    note.OffLocation = note.Location + count;
                    // Off points past the measure's last position spill over. In the last measure
                    // they are clamped to its final position. Elsewhere they move into the next
                    // measure, e.g. with 8 positions an off at 8 becomes position 0 there.
                    if (note.OffLocation >= PlayableNotesInMeasure)
                    {
                        // The last measure has no next measure to spill into.
                        if (note.Measure ==  Progression.TotalMeasures - 1)
                        {
                            note.OffLocation = PlayableNotesInMeasure - 1;
                            note.OffMeasure = note.Measure;
                        }
                        else
                        {
                            note.OffLocation -= PlayableNotesInMeasure;
                            note.OffMeasure = note.Measure + 1;
                        }
                    }
                    else
                       note.OffMeasure = note.Measure;
                }

                counter++;

            }


        }


        #endregion

    }

}
