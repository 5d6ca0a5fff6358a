/*
 * Generates a randomized drum pattern for a DrumPhrase by filling separate kick, snare and hi-hat
 * note arrays and a combined Notes list. Generate first calls SetTotals, which draws each
 * instrument's note count and allocates the arrays. BuildKick, BuildSnare and BuildHighHat then
 * run in that order. Each builder picks one measure's row of distinct beat positions, copies that
 * row into every later measure, and places any leftover notes on one unused position at random
 * measures. The builders share the static m_location, m_measure, m_continuous and m_rayleigh
 * fields, and each resets the ones it uses before drawing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Aleator.Core.Helpers;

namespace Aleator.Core.Techniques {
  public sealed class Bounce : Technique {
    //instantiate self
    private static readonly Bounce m_instance = new Bounce();
    private Bounce() {}

    public static Bounce Instance => m_instance;

    /// <summary>
    /// populates the notes array of a DrumPhrase
    /// </summary>
    /// <param name="p">DrumPhrase</param>
    public override void Generate(ConcretePhrase p) {
      // The cast throws InvalidCastException for any phrase that is not a DrumPhrase.
      var d = (DrumPhrase) p;
      // SetTotals must run first: it allocates the three note arrays and a fresh Notes list that
      // the checks and builders below index into.
      SetTotals(d);
      // The mod value is the remainder of the note count over the beats per measure, for example
      // 10 kick notes in 4/4 give 10 % 4 = 2. When the count does not exceed TotalMeasures, the
      // existing KickMod is left unchanged.
      if (d.KickNotes.Length > d.Progression.TotalMeasures) {
        d.KickMod = d.KickNotes.Length % d.Progression.Numerator;
      }
      if (d.SnareNotes.Length > d.Progression.TotalMeasures) {
        d.SnareMod = d.SnareNotes.Length % d.Progression.Numerator;
      }
      if (d.HighHatNotes.Length > d.Progression.TotalMeasures) {
        d.HighHatMod = d.HighHatNotes.Length % d.Progression.Numerator;
      }
      BuildKick(d);
      BuildSnare(d);
      BuildHighHat(d);
    }

    private static void BuildKick(DrumPhrase dp) {
      dp.KickResolution = 2;
      ConcreteNote n;
      // Integer division gives the notes per measure, for example 10 notes over 4 measures gives
      // 2. GetTotal never returns fewer than TotalMeasures, so this is at least 1.
      int kickrowlength = dp.KickNotes.Length / dp.Progression.TotalMeasures;
      int rndrowcounter = 0;
      m_location = 0;
      // Kick positions run from 0 to Numerator * KickResolution - 1, for example 0 to 7 in 4/4 at
      // resolution 2.
      m_continuous.Beta = dp.Progression.Numerator * dp.KickResolution - 1;
      m_continuous.Alpha = 0.0;
      m_rayleigh.Sigma = 4.0;

      //build the first row in kick
      while (rndrowcounter < kickrowlength) {
        m_instance.GetBeat(dp, DrumPhrase.Type.Kick);
        // Only a position not yet used in measure 0 is accepted. The loop retries until
        // kickrowlength distinct positions are found, so it cannot finish if the row needs more
        // positions than GetBeat can produce.
        if (!dp.KickNotes.Where(k => k != null && k.Location == m_location && k.Measure == 0).Any()) {
          dp.KickNotes[rndrowcounter] = (ConcreteNote) m_notefactory.GetNote(m_location,
                                                                  0,
                                                                  DrumPhrase.KickNum,
                                                                  DrumPhrase.KickOnMessageNumber,
                                                                  DrumPhrase.KickOffMessageNumber,
                                                                  dp);
          dp.Notes.Add(dp.KickNotes[rndrowcounter]);
          rndrowcounter++;
        }
      }
      //build the rest of the measures using the first row
      for (int i = 1; i < dp.Progression.TotalMeasures; i++) {
        if (rndrowcounter > dp.Progression.TotalMeasures*kickrowlength) {
          break;
        }
        for (int j = 0; j < kickrowlength; j++) {
          // At the start of measure i the counter equals i * kickrowlength, so the modulo walks
          // the first row in order. For example, with a row length of 3, measure 2 uses counters 6
          // to 8 and copies entries 0 to 2.
          n = dp.KickNotes[rndrowcounter % kickrowlength];
          dp.KickNotes[rndrowcounter] = (ConcreteNote) m_notefactory.GetNote(n.Location,
                                                                  i,
                                                                  DrumPhrase.KickNum,
                                                                  DrumPhrase.KickOnMessageNumber,
                                                                  DrumPhrase.KickOffMessageNumber,
                                                                  dp);
          dp.Notes.Add(dp.KickNotes[rndrowcounter]);
          rndrowcounter++;
        }
      }
      //build the rest at random measures on one empty location
      var empty = new List<int>();
      // The null slots are those not yet filled. After the copy loop, every non-null note sits on
      // a position from the first row.
      var notNullNotes = dp.KickNotes.Where(k => k != null).ToList();
      try {
        // Collects every position in the measure that no kick note uses yet.
        for (int i = 0; i < dp.Progression.Numerator * dp.KickResolution; i++) {
          if (notNullNotes.Where(k => k.Location == i).Count() == 0)
            empty.Add(i);
        }
      } catch (NullReferenceException ex) {
        Debug.WriteLine("Error message: " + ex.Message);
      }

      // If every position is already taken, the remaining kick slots stay null.
      if (empty.Any()) {
        //at least one location is empty, so fill it in at random measures
        m_location = empty[Session.RndGenerator.Next(empty.Count)];
        // The leftover count is KickNotes.Length mod TotalMeasures, which is always fewer than
        // TotalMeasures. Each extra note needs a different measure at the chosen location, so
        // enough free measures exist. For example, 10 notes over 4 measures leave 2 extra notes on
        // 2 distinct random measures.
        while (rndrowcounter < dp.KickNotes.Length) {
          m_measure = Session.RndGenerator.Next(dp.Progression.TotalMeasures); //random measure
          if (dp.KickNotes.Where(k => k != null && k.Location == m_location && k.Measure == m_measure).Count() == 0) {
            dp.KickNotes[rndrowcounter] = (ConcreteNote) m_notefactory.GetNote(m_location,
                m_measure,
                DrumPhrase.KickNum,
                DrumPhrase.KickOnMessageNumber,
                DrumPhrase.KickOffMessageNumber,
                dp);
            dp.Notes.Add(dp.KickNotes[rndrowcounter]);
            rndrowcounter++;
          }
        }
      }
    }

    private static void BuildSnare(DrumPhrase dp) {
      dp.SnareResolution = 4;
      ConcreteNote n;
      // As for the kick, this gives at least one note per measure.
      int snarerowlength = dp.SnareNotes.Length / dp.Progression.TotalMeasures;

      m_continuous.Beta = dp.Progression.Numerator * dp.SnareResolution;
      // The snare leaves m_continuous.Alpha as it was last set. When Generate runs the builders in
      // order, that value is the 0.0 set by BuildKick.
      m_rayleigh.Sigma = dp.SnareResolution;
      int rndrowcounter = 0;
      m_location = 0;
      //build the first row in snare
      while (rndrowcounter < snarerowlength) {
        m_instance.GetBeat(dp, DrumPhrase.Type.Snare);
        // Only positions are compared here. While the first row is built, every stored note
        // belongs to measure 0.
        if (!dp.SnareNotes.Where(k => k != null && k.Location == m_location).Any()) {
          dp.SnareNotes[rndrowcounter] = (ConcreteNote) m_notefactory.GetNote(m_location,
                                                                  0,
                                                                  DrumPhrase.SnareNum,
                                                                  DrumPhrase.SnareOnMessageNumber,
                                                                  DrumPhrase.SnareOffMessageNumber,
                                                                  dp);
          dp.Notes.Add(dp.SnareNotes[rndrowcounter]);
          rndrowcounter++;
        }
      }
      for (int i = 1; i < dp.Progression.TotalMeasures; i++) {
        if (rndrowcounter > dp.Progression.TotalMeasures*snarerowlength) {
          break;
        }
        for (int j = 0; j < snarerowlength; j++) {
          // Copies the first-row snare note with the same index into measure i, keeping its
          // position.
          n = dp.SnareNotes[rndrowcounter % snarerowlength];
          dp.SnareNotes[rndrowcounter] = (ConcreteNote) m_notefactory.GetNote(n.Location,
                                                                  i,
                                                                  DrumPhrase.SnareNum,
                                                                  DrumPhrase.SnareOnMessageNumber,
                                                                  DrumPhrase.SnareOffMessageNumber,
                                                                  dp);
          dp.Notes.Add(dp.SnareNotes[rndrowcounter]);
          rndrowcounter++;
        }
      }
      //build the rest at random measures on one empty location
      var empty = new List<int>();
      var notNullNotes = dp.SnareNotes.Where(k => k != null).ToList();
      try {
        // Snare and hi-hat use resolution 4, giving Numerator * 4 positions, for example 16 in
        // 4/4.
        for (int i = 0; i < dp.Progression.Numerator * dp.SnareResolution; i++) {
          if (notNullNotes.Where(k => k.Location == i).Count() == 0)
            empty.Add(i);
        }
      } catch (NullReferenceException ex) {
        Debug.WriteLine("Error message: " + ex.Message);
      }

      if (empty.Any()) {
        //at least one location is empty, so fill it in at random measures
        m_location = empty[Session.RndGenerator.Next(empty.Count)];
        // As with the kick, fewer than TotalMeasures notes remain, each placed in a distinct
        // random measure at the single chosen position.
        while (rndrowcounter < dp.SnareNotes.Length) {
          m_measure = Session.RndGenerator.Next(dp.Progression.TotalMeasures); //random measure
          if (dp.SnareNotes.Where(k => k != null && k.Location == m_location && k.Measure == m_measure).Count() == 0) {
            dp.SnareNotes[rndrowcounter] = (ConcreteNote) m_notefactory.GetNote(m_location,
                m_measure,
                DrumPhrase.SnareNum,
                DrumPhrase.SnareOnMessageNumber,
                DrumPhrase.SnareOffMessageNumber,
                dp);
            dp.Notes.Add(dp.SnareNotes[rndrowcounter]);
            rndrowcounter++;
          }
        }
      }
    }

    private static void BuildHighHat(DrumPhrase dp) {
      dp.HiHatResolution = 4;
      ConcreteNote n;
      int hhrowlength = dp.HighHatNotes.Length / dp.Progression.TotalMeasures;
      m_continuous.Beta = dp.Progression.Numerator * dp.HiHatResolution;
      int rndrowcounter = 0;
      m_location = 0;
      //build the first row of hh
      while (rndrowcounter < hhrowlength) {
        // The hi-hat draws positions directly from m_continuous instead of GetBeat. The rounded
        // draw is capped at the last position, so a value that rounds to Beta, for example 16 in
        // 4/4, becomes 15.
        m_location = Math.Min((int)Math.Round(m_continuous.NextDouble()), dp.Progression.Numerator*dp.HiHatResolution - 1);
        if (!dp.HighHatNotes.Where(k => k != null && k.Location == m_location).Any()) {
          dp.HighHatNotes[rndrowcounter] = (ConcreteNote) m_notefactory.GetNote(m_location,
                                                                  0,
                                                                  DrumPhrase.HiHatNum,
                                                                  DrumPhrase.HighHatOnMessageNumber,
                                                                  DrumPhrase.HighHatOffMessageNumber,
                                                                  dp);
          dp.Notes.Add(dp.HighHatNotes[rndrowcounter]);
          rndrowcounter++;
        }
      }
      for (int i = 1; i < dp.Progression.TotalMeasures; i++) {
        if (rndrowcounter > dp.Progression.TotalMeasures*hhrowlength) {
          break;
        }
        for (int j = 0; j < hhrowlength; j++) {
          // Copies the first-row hi-hat note into measure i at the same position.
          n = dp.HighHatNotes[rndrowcounter % hhrowlength];
          dp.HighHatNotes[rndrowcounter] = (ConcreteNote) m_notefactory.GetNote(n.Location,
                                                                  i,
                                                                  DrumPhrase.HiHatNum,
                                                                  DrumPhrase.HighHatOnMessageNumber,
                                                                  DrumPhrase.HighHatOffMessageNumber,
                                                                  dp);
          dp.Notes.Add(dp.HighHatNotes[rndrowcounter]);
          rndrowcounter++;
        }
      }
      //build the rest at random measures on one empty location
      var empty = new List<int>();
      var notNullNotes = dp.HighHatNotes.Where(k => k != null).ToList();
      try {
        for (int i = 0; i < dp.Progression.Numerator * dp.HiHatResolution; i++) {
          if (notNullNotes.Where(k => k.Location == i).Count() == 0)
            empty.Add(i);
        }
      } catch (NullReferenceException ex) {
        Debug.WriteLine("Error message: " + ex.Message);
      }

      m_measure = 0;
      // The location is picked from the positions left unused by the first row. The loop below
      // then fills the fewer than TotalMeasures remaining slots at distinct random measures.
      m_location = empty[Session.RndGenerator.Next(empty.Count)];
      while (rndrowcounter < dp.HighHatNotes.Length) {
        m_measure = Session.RndGenerator.Next(dp.Progression.TotalMeasures); //random measure
        if (dp.HighHatNotes.Where(k => k != null && k.Location == m_location && k.Measure == m_measure).Count() == 0) {
          dp.HighHatNotes[rndrowcounter] = (ConcreteNote) m_notefactory.GetNote(m_location,
                  m_measure,
                  DrumPhrase.HiHatNum,
                  DrumPhrase.HighHatOnMessageNumber,
                  DrumPhrase.HighHatOffMessageNumber,
                  dp);
          dp.Notes.Add(dp.HighHatNotes[rndrowcounter]);
          rndrowcounter++;
        }
      }
    }

    protected override void SetTotals(Phrase p) {
      var dp = (DrumPhrase) p;
      int kicktotal = 0;
      int snaretotal = 0;
      int hhtotal = 0;
      // RhythmType 3 halves each mean. In either case the hi-hat mean is twice the kick and snare
      // mean, for example 32 against 16 when TotalBeats is 16.
      if (dp.PhraseRhythm.RhythmType != 3) {
        kicktotal = m_instance.GetTotal(dp.Progression.TotalMeasures, dp.Progression.TotalBeats);
        snaretotal = m_instance.GetTotal(dp.Progression.TotalMeasures, dp.Progression.TotalBeats);
        hhtotal = m_instance.GetTotal(dp.Progression.TotalMeasures, dp.Progression.TotalBeats * 2);
      } else {
        kicktotal = m_instance.GetTotal(dp.Progression.TotalMeasures, dp.Progression.TotalBeats/2);
        snaretotal = m_instance.GetTotal(dp.Progression.TotalMeasures, dp.Progression.TotalBeats / 2);
        hhtotal = m_instance.GetTotal(dp.Progression.TotalMeasures, dp.Progression.TotalBeats);
      }
      dp.KickNotes = new ConcreteNote[kicktotal];
      dp.SnareNotes = new ConcreteNote[snaretotal];
      dp.HighHatNotes = new ConcreteNote[hhtotal];
      // A new list replaces the old one, so Notes holds only the notes added by this run of the
      // builders.
      dp.Notes = new List<ConcreteNote>();
    }

    /// <summary>
    /// Draws a note count from m_normal with the given mean and a sigma of 2, and never returns
    /// less than totalmeasures.
    /// </summary>
    protected override int GetTotal(int totalmeasures, double mu) {
      m_normal.Mu = mu;
      m_normal.Sigma = 2;
      double x = 0;
      int y = 0;
      while (!(Convert.ToInt32(x) > 0)) x = m_normal.NextDouble();
      // The cast truncates, so a kept draw of 0.6 becomes 0. The floor on the next line then
      // raises it to totalmeasures.
      y = (int)x;
      // Returning at least totalmeasures keeps the per-measure row length of each builder at 1 or
      // more. For example, with 4 measures a draw of 2.7 returns 4.
      return y < totalmeasures ? totalmeasures : y;
    }
  }
}
