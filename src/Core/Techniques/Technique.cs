using System;
using Aleator.Core.Helpers;

namespace Aleator.Core.Techniques {
  /// <summary>
  /// The base of the drum techniques. The draws and the picked slot are shared by every technique,
  /// so phrases are generated one at a time.
  /// </summary>
  public abstract class Technique {
    protected static int m_location;
    protected static int m_measure;
    protected static NoteFactory m_notefactory = new ConcreteNoteFactory();
    protected static ContinuousUniformDistribution m_continuous = new ContinuousUniformDistribution();
    protected static RayleighDistribution m_rayleigh = new RayleighDistribution();
    protected static NormalDistribution m_normal = new NormalDistribution();

    public abstract void Generate(ConcretePhrase p);

    protected abstract void SetTotals(Phrase p);

    /// <summary>
    /// The number of hits in a phrase: the mean, and never fewer than one a measure.
    /// </summary>
    protected virtual int GetTotal(int totalmeasures, double mu) {
      return Math.Max(totalmeasures, (int)Math.Round(mu));
    }

    /// <summary>
    /// Writes to m_location a slot of the drum's grid, Numerator times its resolution, drawn as
    /// ConcretePhrase.GetBeat draws: evenly for a "Uniform" rhythm, else by m_rayleigh scaled to
    /// the grid, mirrored from the end for a "Back" rhythm.
    /// </summary>
    protected void GetBeat(DrumPhrase dp, DrumPhrase.Type type) {
      int resolution = type == DrumPhrase.Type.Kick ? dp.KickResolution
                     : type == DrumPhrase.Type.Snare ? dp.SnareResolution
                     : dp.HiHatResolution;
      int slots = dp.Progression.Numerator * resolution;
      if (dp.PhraseRhythm.Distribution == "Uniform") {
        m_location = Math.Min((int)Math.Round(m_continuous.NextDouble()), slots - 1);
      } else {
        m_location = Math.Min((int)Math.Round(m_rayleigh.NextDouble() / 10 * slots), slots - 1);
        if (dp.PhraseRhythm.Distribution == "Back") {
          m_location = slots - m_location - 1;
        }
      }
    }
  }
}
