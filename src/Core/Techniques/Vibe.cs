using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Aleator.Core.Techniques
{
    /// <summary>
    /// Reggae drum technique that fills a DrumPhrase with kick, snare or side stick, and hi-hat
    /// notes. Picks pass through the shared m_location and m_measure fields, so phrases must be
    /// generated one at a time.
    /// </summary>
    public sealed class Vibe : Technique
    {
        #region Singleton

        /// <summary>
        /// Built when the type is initialized. The private constructor keeps this the only
        /// instance.
        /// </summary>
        static private readonly Vibe m_instance = new Vibe();

        private Vibe() { }
        ///<summary>
        ///
        ///This singleton property gives other classes access to the methods associated with
        ///this class of rhythms.  For example, if I want to call one of
        ///the 'SetTotals()' methods of this instance I would do the following...
        ///Session.Technique = Vibe.Instance;
        ///Technique.SetTotals(drumPhrase);
        ///
        ///</summary> 
        public static Vibe Instance
        {
            get
            {
                return m_instance;
            }
        }
        #endregion Singleton

        public override void Generate(ConcretePhrase p)
        {
            DrumPhrase dp = (DrumPhrase)p;
            // GetBeat splits the first measure at numerator / 2, and only even numerators are
            // handled here.
            if (dp.Progression.Numerator % 2 == 1)
                throw new Exception("No implementation for odd numerators");
            // SetTotals allocates the note arrays and a fresh Notes list, so it must run before
            // the length checks and the builders.
            SetTotals(dp);
            //adjust for floor rounding error in time signatures that are not multiples of four
            if (dp.KickNotes.Length > dp.Progression.TotalMeasures)
                dp.KickMod = dp.KickNotes.Length % dp.Progression.Numerator;
            if (dp.SnareNotes.Length > dp.Progression.TotalMeasures)
                dp.SnareMod = dp.SnareNotes.Length % dp.Progression.Numerator;
            if (dp.HighHatNotes.Length > dp.Progression.TotalMeasures)
                dp.HighHatMod = dp.HighHatNotes.Length % dp.Progression.Numerator;

            // Notes are appended to dp.Notes in this order: kick, then snare, then hi-hat.
            BuildKick(dp);
            BuildSnare(dp);
            BuildHighHat(dp);

        }
        /// <summary>
        /// These are kick grid slots at two per beat. In 4/4 the picks come from {2, 6}, {0, 4} and
        /// {1, 3, 5, 7}, all inside the 8-slot grid; the arrays cover meters up to 8 beats.
        /// </summary>
        private static int[] m_onedrops = { 2, 6, 10, 14 };
        private static int[] m_rockers = { 0, 4, 8, 12 };
        private static int[] m_steppers = { 1, 3, 5, 7, 9, 11, 13, 15 };

        //now we build the notes proper!!!! for the kitkat
        private static void BuildKick(DrumPhrase dp)
        {
            // The kick grid has Numerator * 2 slots. The pattern arrays and the unused-slot scan
            // both rely on this.
            dp.KickResolution = 2;
            //we know what our cluster is.
            //we know this is a two-bar phrase
            //we borrow this from ProgressiveRockAndReggae
            ConcreteNote cn;

            // This is the number of notes per measure. SetTotals always makes the kick count a
            // multiple of TotalMeasures, so for the kick nothing is left over. For example, 6
            // kicks over 2 measures give len 3.
            int len = dp.KickNotes.Length / dp.Progression.TotalMeasures;

            int counter = 0;
            m_location = 0;
            while (counter < len)
            {
                // GetBeat writes its pick to m_location, and counter decides which pattern array
                // it draws from.
                m_instance.GetBeat(dp.Progression.Numerator, dp.KickResolution,counter);

                // A pick is kept only if measure 0 does not have it yet, so the first measure
                // holds len distinct locations. Repeated picks are drawn again.
                if (!dp.KickNotes.Where(k => k != null && k.Location == m_location && k.Measure == 0).Any())
                {
                    dp.KickNotes[counter] = (ConcreteNote)m_notefactory.GetNote(m_location, 0, DrumPhrase.KickNum,
                         DrumPhrase.KickOnMessageNumber, DrumPhrase.KickOffMessageNumber, dp);
                    dp.Notes.Add(dp.KickNotes[counter]);
                    counter++;
                }
            }
            //copy it to the rest of the measures
            for (int j = 1; j < dp.Progression.TotalMeasures; j++)
            {
                if (counter > dp.Progression.TotalMeasures * len)
                {
                    break;
                }
                for (int i = 0; i < len; i++)
                {
                    // Here counter is j * len + i, so counter % len is i. Each measure j repeats
                    // the first measure note for note.
                    cn = dp.KickNotes[counter % len];
                    dp.KickNotes[counter] = (ConcreteNote)m_notefactory.GetNote(cn.Location, j,
                        DrumPhrase.KickNum, DrumPhrase.KickOnMessageNumber, DrumPhrase.KickOffMessageNumber, dp);
                    dp.Notes.Add(dp.KickNotes[counter]);
                    counter++;
                }
            }
            // find ones that are null
            List<int> zeroNotes = new List<int>();
            // Collect the grid slots that no kick uses in any measure.
            List<ConcreteNote> notNullKNotes = dp.KickNotes.Where(k => k != null).ToList();
            try
            {
                for (int i = 0; i < dp.Progression.Numerator * dp.KickResolution; i++)
                {
                    if (notNullKNotes.Where(n => n.Location == i).Count() == 0)
                        zeroNotes.Add(i);
                }
            }
            catch (NullReferenceException ex)
            {
                Debug.WriteLine("Error message: " + ex.Message);
            }
            //check to see if there are any null ones
            //we need this because of the strictness of the guid
            if (zeroNotes.Any())
            {
                // One unused location is chosen for all leftover notes, and each leftover goes in
                // a different measure. Leftovers number Length % TotalMeasures, which is fewer
                // than the measure count, so a free measure always exists. If every slot is
                // already used, the leftover entries stay null.
                m_location = zeroNotes[Session.RndGenerator.Next(zeroNotes.Count)];
                while (counter < dp.KickNotes.Length)
                {
                    m_measure = Session.RndGenerator.Next(dp.Progression.TotalMeasures);
                    if (dp.KickNotes.Where(k => k != null && k.Location == m_location && k.Measure == m_measure).Count() == 0)
                    {
                        dp.KickNotes[counter] = (ConcreteNote)m_notefactory.GetNote(m_location, m_measure,
                            DrumPhrase.KickNum, DrumPhrase.KickOnMessageNumber, DrumPhrase.KickOffMessageNumber, dp);
                        dp.Notes.Add(dp.KickNotes[counter]);
                        counter++;
                    }
                }
            }
        }

        //now we build the notes proper!!!! for the kitkat
        private static void BuildSnare(DrumPhrase dp)
        {
            dp.SnareResolution = 4;
            //we know what our cluster is.
            //we know this is a two-bar phrase
            //we borrow this from ProgressiveRockAndReggae
            ConcreteNote cn;

            int len = dp.SnareNotes.Length / dp.Progression.TotalMeasures;


            //random side or snare
            int onm;
            int offm;
            int noteNum;
            // This is one draw per phrase, so every snare note is either a snare or a side stick.
            if (Session.RndGenerator.Next(2) == 0)
            {
                noteNum = DrumPhrase.SnareNum;
                onm = DrumPhrase.SnareOnMessageNumber;
                offm = DrumPhrase.SnareOffMessageNumber;
            }
            else
            {
                noteNum = DrumPhrase.SideStickNum;
                onm = DrumPhrase.SideStickOnMessageNumber;
                offm = DrumPhrase.SideStickOffMessageNumber;
            }
            //start at the kit kat
            int counter = 0;
            m_location = 0;
            while (counter < len)
            {
                // Any of the Numerator * 4 slots can be drawn. The duplicate check ignores
                // measure, which is enough because only measure-0 notes exist yet.
                m_location = Session.RndGenerator.Next(dp.Progression.Numerator * dp.SnareResolution);

                if (!dp.SnareNotes.Where(k => k != null && k.Location == m_location).Any())
                {
                    dp.SnareNotes[counter] = (ConcreteNote)m_notefactory.GetNote(m_location, 0, noteNum,
                         onm, offm, dp);
                    dp.Notes.Add(dp.SnareNotes[counter]);
                    counter++;
                }
            }
            //copy it to the rest of the measures
            for (int j = 1; j < dp.Progression.TotalMeasures; j++)
            {
                if (counter > dp.Progression.TotalMeasures * len)
                {
                    break;
                }
                for (int i = 0; i < len; i++)
                {
                    cn = dp.SnareNotes[counter % len];
                    dp.SnareNotes[counter] = (ConcreteNote)m_notefactory.GetNote(cn.Location, j,
                        noteNum, onm, offm, dp);
                    dp.Notes.Add(dp.SnareNotes[counter]);
                    counter++;
                }
            }
            // find ones that are null
            List<int> zeroNotes = new List<int>();
            List<ConcreteNote> notNullKNotes = dp.SnareNotes.Where(k => k != null).ToList();
            try
            {
                for (int i = 0; i < dp.Progression.Numerator * dp.SnareResolution; i++)
                {
                    if (notNullKNotes.Where(n => n.Location == i).Count() == 0)
                        zeroNotes.Add(i);
                }
            }
            catch (NullReferenceException ex)
            {
                Debug.WriteLine("Error message: " + ex.Message);
            }
            //check to see if there are any null ones
            //we need this because of the strictness of the guid
            if (zeroNotes.Any())
            {
                // This follows the same leftover rule as the kick. For example, 7 snares over 2
                // measures give len 3 and one leftover.
                m_location = zeroNotes[Session.RndGenerator.Next(zeroNotes.Count)];
                while (counter < dp.SnareNotes.Length)
                {
                    m_measure = Session.RndGenerator.Next(dp.Progression.TotalMeasures);
                    if (dp.SnareNotes.Where(k => k != null && k.Location == m_location && k.Measure == m_measure).Count() == 0)
                    {
                        dp.SnareNotes[counter] = (ConcreteNote)m_notefactory.GetNote(m_location, m_measure,
                            noteNum, onm, offm, dp);
                        dp.Notes.Add(dp.SnareNotes[counter]);
                        counter++;
                    }
                }
            }
        }


        //now we build the notes proper!!!! for the kitkat
        private static void BuildHighHat(DrumPhrase dp)
        {
            dp.HiHatResolution = 4;
            //we know what our cluster is.
            //we know this is a two-bar phrase
            //we borrow this from ProgressiveRockAndReggae
            ConcreteNote cn;

            int len = dp.HighHatNotes.Length / dp.Progression.TotalMeasures;

            //start at the kit kat
            int counter = 0;
            m_location = 0;
            while (counter < len)
            {
                // Any of the Numerator * 4 slots can be drawn, so a row of every slot can be
                // filled.
                m_location = Session.RndGenerator.Next(dp.Progression.Numerator *
                    dp.HiHatResolution);

                if (!dp.HighHatNotes.Where(k => k != null && k.Location == m_location).Any())
                {
                    dp.HighHatNotes[counter] = (ConcreteNote)m_notefactory.GetNote(m_location, 0, DrumPhrase.HiHatNum,
                         DrumPhrase.HighHatOnMessageNumber, DrumPhrase.HighHatOffMessageNumber, dp);
                    dp.Notes.Add(dp.HighHatNotes[counter]);
                    counter++;
                }
            }
            //copy it to the rest of the measures
            for (int j = 1; j < dp.Progression.TotalMeasures; j++)
            {
                if (counter > dp.Progression.TotalMeasures * len)
                {
                    break;
                }
                for (int i = 0; i < len; i++)
                {
                    cn = dp.HighHatNotes[counter % len];
                    dp.HighHatNotes[counter] = (ConcreteNote)m_notefactory.GetNote(cn.Location, j,
                        DrumPhrase.HiHatNum, DrumPhrase.HighHatOnMessageNumber, DrumPhrase.HighHatOffMessageNumber, dp);
                    dp.Notes.Add(dp.HighHatNotes[counter]);
                    counter++;
                }
            }
            // find ones that are null
            List<int> zeroNotes = new List<int>();
            List<ConcreteNote> notNullKNotes = dp.HighHatNotes.Where(k => k != null).ToList();
            try
            {
                for (int i = 0; i < dp.Progression.Numerator * dp.HiHatResolution; i++)
                {
                    if (notNullKNotes.Where(n => n.Location == i).Count() == 0)
                        zeroNotes.Add(i);
                }
            }
            catch (NullReferenceException ex)
            {
                Debug.WriteLine("Error message: " + ex.Message);
            }
            //check to see if there are any null ones
            //we need this because of the strictness of the guid
            if (zeroNotes.Any())
            {
                // This follows the same leftover rule as the kick.
                m_location = zeroNotes[Session.RndGenerator.Next(zeroNotes.Count)];
                while (counter < dp.HighHatNotes.Length)
                {
                    m_measure = Session.RndGenerator.Next(dp.Progression.TotalMeasures);
                    if (dp.HighHatNotes.Where(k => k != null && k.Location == m_location && k.Measure == m_measure).Count() == 0)
                    {
                        dp.HighHatNotes[counter] = (ConcreteNote)m_notefactory.GetNote(m_location, m_measure,
                            DrumPhrase.HiHatNum, DrumPhrase.HighHatOnMessageNumber, DrumPhrase.HighHatOffMessageNumber, dp);
                        dp.Notes.Add(dp.HighHatNotes[counter]);
                        counter++;
                    }
                }
            }
        }
        /// <summary>
        /// Determines how many of each type of note appears in the phrase
        /// </summary>
        /// <param name="p">a rhythm phrase</param>
        protected override void SetTotals(Phrase p)
        {
            DrumPhrase dp = (DrumPhrase)p;

            // This is the total quantity of music notes in this phrase.  The rest of this 
            // method decides how many of each type of note to generate
            int kick = 0;
            int snare = 0;
            int highhat = 0;
            bool flag = false;
            // Lets give some semblance of boundaries or else the number
            // of notes quickly get to enormous quantities. At most every kick slot (Numerator * 2 a
            // measure) is filled.
            int min = 2 * dp.Progression.TotalMeasures;
            int max = dp.Progression.Numerator * 2 * dp.Progression.TotalMeasures;
            m_normal.Sigma = .5;
            // Mu is the mean number of kicks per measure. In 4/4 it is 2 for OneDrop, 4 for
            // Steppers and 8 otherwise. Numerator / 2 is integer division.
            if (dp.PhraseRhythm.RhythmName == "OneDrop")
                m_normal.Mu = dp.Progression.Numerator / 2;
            else if (dp.PhraseRhythm.RhythmName == "Steppers")
                m_normal.Mu = dp.Progression.Numerator;
            else
                m_normal.Mu = dp.Progression.Numerator * 2;
            // Kick is round(sample) * TotalMeasures, so it is always a multiple of the measure
            // count. For example, 2 measures and a sample of 2.6 give 3 * 2 = 6. Math.Round rounds
            // halves to even, and draws outside [min, max] are drawn again.
            while (kick < min || kick > max)
                kick = (int)(Math.Round(m_normal.NextDouble()) * dp.Progression.TotalMeasures);

            m_continuous.Alpha = .0;
            m_continuous.Beta = dp.Progression.TotalMeasures * 2;
            // flag is false at both checks, so each count is drawn exactly once.
            if (!flag)
            {
                flag = true;
                snare = (int)(Math.Round(m_continuous.NextDouble()));
            }

            flag = false;
            // Beta is raised before Alpha, so Alpha never exceeds Beta between the two
            // assignments. With 2 measures, Beta becomes 32 and then Alpha becomes 16. Beta is at
            // most the Numerator * 4 hi-hat slots a measure, 8 in 2/4.
            m_continuous.Beta = dp.Progression.TotalMeasures * Math.Min(16, dp.Progression.Numerator * 4);
            m_continuous.Alpha = dp.Progression.TotalMeasures * 8;
            if (!flag)
            {
                flag = true;
                highhat = (int)(Math.Round(m_continuous.NextDouble()));
            }
            //set the notes
            dp.KickNotes = new ConcreteNote[kick];
            dp.SnareNotes = new ConcreteNote[snare];
            dp.HighHatNotes = new ConcreteNote[highhat];
            dp.Notes = new List<ConcreteNote>();
        }

        /// <summary>
        /// This picks a location for the counter-th first-measure kick. The first numerator / 2
        /// kicks take one-drop slots, the next numerator / 2 take rockers slots, and the rest take
        /// steppers slots.
        /// </summary>
        private void GetBeat(int numerator, int res, int counter)
        {
            //if counter < half 1/0 1 is gonna happen more than 0
            if (counter < (numerator/2))
                m_location = m_onedrops[Session.RndGenerator.Next(numerator/2)];
            
            //if counter is more steppers 0 will be the most common and then 1
            else if (counter < (numerator))
                m_location = m_rockers[Session.RndGenerator.Next(numerator/2)];
            
            //if counter is more than numerator steppers will be the most common
            else
                m_location = m_steppers[Session.RndGenerator.Next(numerator)];
        }
    }
}
