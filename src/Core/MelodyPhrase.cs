/*
 * Builds the lead melody notes for a progression from the clusters of its melodies. The
 * constructor gathers the clusters, merges a measure's worth of short clusters into one keyed by
 * half-beat offset, and repeats clusters per Multiplier. SetTotals then draws a note count and
 * calls Generate. Generate draws random half-beat rhythm offsets once for base-length clusters and
 * once for large clusters, FillCluster turns each cluster into notes using those offsets and
 * random intervals from the cluster's note list, and Multiply copies the result across the
 * progression. m_previous and m_oldClusterID carry state between FillCluster calls, so clusters
 * are filled in list order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Aleator.Core
{
    public class MelodyPhrase : ConcretePhrase
    {
        /// <summary>
        /// Octave used for intervals 1 to 7; intervals outside that range move one octave down or
        /// up from it.
        /// </summary>
        private int m_melodyOctave;
        /// <summary>
        /// Beat length that the random offsets in m_clusterBeats cover; each melody in the loop
        /// overwrites it.
        /// </summary>
        private int m_baselength;
        /// <summary>
        /// Beat length of the shortest cluster longer than a measure, or 0 when there is none.
        /// </summary>
        private int m_largeClusterLength;
        /// <summary>
        /// ClusterID of the cluster filled last; a cluster with the same ID reuses
        /// m_oldClusterBeats unchanged.
        /// </summary>
        private int m_oldClusterID;
        /// <summary>
        /// Beat where the previously filled cluster ends; FillCluster places later repeats of a
        /// cluster after it.
        /// </summary>
        private int m_previous;
        /// <summary>
        /// Distinct random offsets in half-beat slots within one base-length span.
        /// </summary>
        private int[] m_clusterBeats;
        private int[] m_largeClusterBeats;
        /// <summary>
        /// Offsets that FillCluster is currently using; they may be m_clusterBeats,
        /// m_largeClusterBeats or a tiled copy.
        /// </summary>
        private int[] m_oldClusterBeats;
        private List<MelodyCluster> m_clusters;

        public MelodyPhrase(ConcreteProgression progression, MelodyPhrase melodyphrase = null)
        {
            m_progression = progression;
            m_melodyOctave = Session.HomeOctave.Value;
            m_baselength = 0;
            m_largeClusterLength = 0;
            m_oldClusterID = 0;
            m_previous = 0;
            Notes = new List<ConcreteNote>();
            m_homeOctaveNotes = new List<ConcreteNote>();
            m_clusters = new List<MelodyCluster>();
            // With no source phrase, clusters are collected and notes generated; otherwise the
            // source phrase's notes are copied.
            if (melodyphrase == null)
            {
                // Next(2) returns 0 or 1, so only the first two Distribution values can be chosen.
                m_noteDistribution = (Distribution)Enum.ToObject(typeof(Distribution), Session.RndGenerator.Next(2));
                foreach (Melody melody in progression.Melodies)
                {
                    m_clusterCount += melody.Cluster.Length;
                    m_totalBeats += melody.TotalBeats;
                    // Clusters exactly one measure long fall into neither list.
                    List<MelodyCluster> scale_clusters = melody.Cluster.Where(cl => cl.Beats < progression.Numerator).ToList();
                    List<MelodyCluster> large_clusters = melody.Cluster.Where(cl => cl.Beats > progression.Numerator).ToList();
                    MelodyCluster merged_scale_cluster = new MelodyCluster();
                    // When every short cluster has the same length, that length is used as the
                    // base; otherwise a whole measure is used.
                    if (scale_clusters.Any() && scale_clusters.Select(sc => sc.Beats).Distinct().Count() == 1)
                        m_baselength = scale_clusters.Select(sc => sc.Beats).First();
                    else
                    {
                        m_baselength = progression.Numerator;
                        // Several clusters that together fill one measure become a single cluster,
                        // so the whole measure shares one rhythm.
                        if (melody.Cluster.Count() > 1 && melody.Cluster.Select(cl => (int)cl.Beats).Sum() == m_baselength)
                        {
                            merged_scale_cluster.ClusterID = 1;
                            merged_scale_cluster.Beats = progression.Numerator;
                            merged_scale_cluster.Location = melody.Cluster[0].Location;
                            merged_scale_cluster.Multiplier = 1;
                            merged_scale_cluster.BeatDictionary = new Dictionary<int, string>();
                            foreach (MelodyCluster cluster in melody.Cluster)
                                merged_scale_cluster.BeatDictionary.Add((cluster.Location - merged_scale_cluster.Location) * 2, cluster.Notes);
                        }
                    }
                    if (large_clusters.Any())
                        m_largeClusterLength = large_clusters.OrderBy(lc => lc.Beats).Select(lc => lc.Beats).First();

                    // Zero means repeat the melody to fill the progression: 32 beats over a
                    // 16-beat melody gives 2. The melody then spans its repeats, as one loaded
                    // with that Multiplier does.
                    if (melody.Multiplier == 0)
                    {
                        // Integer division truncates, so 40 progression beats over a 16-beat
                        // melody gives 2.
                        melody.Multiplier = (byte)(m_progression.TotalBeats / melody.TotalBeats);
                        m_totalBeats += melody.TotalBeats * (melody.Multiplier - 1);
                        melody.TotalBeats *= melody.Multiplier;
                    }
                    for (int m = 0; m < melody.Multiplier; m++)
                    {
                        if (m > 0)
                        {
                            // A non-null BeatDictionary marks that merging took place, so the
                            // merged cluster is repeated instead of the originals.
                            if (merged_scale_cluster.BeatDictionary != null)
                            {
                                MelodyCluster clone = (MelodyCluster)merged_scale_cluster.Clone();
                                // TotalBeats / Multiplier is the length of one pass, so with 32
                                // beats and Multiplier 2, pass 1 is shifted by 16 beats.
                                clone.Location += melody.TotalBeats / melody.Multiplier * m;
                                m_clusters.Add(clone);
                            }
                            else
                            {
                                List<MelodyCluster> clones = new List<MelodyCluster>();
                                foreach (MelodyCluster cluster in melody.Cluster)
                                {
                                    MelodyCluster clone = (MelodyCluster)cluster.Clone();
                                    clone.Location += melody.TotalBeats / melody.Multiplier * m;
                                    clones.Add(clone);
                                }
                                m_clusters.AddRange(clones);
                            }
                        }
                        else
                        {
                            if (merged_scale_cluster.BeatDictionary != null)
                                m_clusters.Add(merged_scale_cluster);
                            else
                                m_clusters.AddRange(melody.Cluster);
                        }
                    }
                }
                SetTotals(2.0);
            }
            else
            {
                m_noteDistribution = melodyphrase.m_noteDistribution;
                CopyToPhrase(melodyphrase);
            }
            // Runs on both paths, so the progression receives this phrase's notes whether they
            // were generated or copied.
            Progression.Notes.AddRange(m_notes);
        }

        protected override void SetTotals(double sigma = 2.0)
        {
            m_continuous.Beta = Progression.TotalBeats * 2.0;
            m_continuous.Alpha = Progression.TotalBeats * 0.5;
            // One draw from m_continuous, truncated to an int, whose parameters scale with the
            // progression length.
            m_noteTotal = (int)m_continuous.NextDouble();
            m_noteOnMessageNumber = Convert.ToInt16(Aleator.Resources.AppResources.LeadOnMessageID);
            m_noteOffMessageNumber = Convert.ToInt16(Aleator.Resources.AppResources.LeadOffMessageID);
            Generate(2);
        }

        protected override void Generate(int resolution)
        {
            m_resolution = resolution;
            int measure = m_progression.Numerator / m_baselength;
            int counter = 0, location = 0, count = 0;
            int length = 0;
            if (m_baselength > 0)
            {
                // The base span's share of the note total: base length 4, 32 total beats and 40
                // notes give 5 offsets.
                length = (int)((double)m_baselength / (double)m_progression.TotalBeats * m_noteTotal);
                m_clusterBeats = new int[length];
                while (count < length)
                {
                    // Draws are retried until length different half-beat slots in [0, m_baselength
                    // * m_resolution) are held.
                    location = Session.RndGenerator.Next(m_baselength * m_resolution);
                    if (!m_clusterBeats.Contains(location))
                        m_clusterBeats[count++] = location;
                }
            }
            count = 0;
            if (m_largeClusterLength > 0)
            {
                // The large span's share of the note total, computed in the same way as for the
                // base span.
                counter = (int)((double)m_largeClusterLength / (double)m_progression.TotalBeats * m_noteTotal);
                m_largeClusterBeats = new int[counter];
                while (count < counter)
                {
                    location = Session.RndGenerator.Next(m_largeClusterLength * m_resolution);
                    if (!m_largeClusterBeats.Contains(location))
                        m_largeClusterBeats[count++] = location;
                }
            }
            foreach (MelodyCluster mc in m_clusters)
            {
                FillCluster(mc);
                // Records where this cluster ends so that the next cluster's repeats can follow
                // it.
                m_previous = mc.Location + mc.Beats;
            }
            Multiply();
            // Removes null entries from the list before AddRests runs.
            m_notes.RemoveAll(n => n == null);
            AddRests();
        }

        private void FillCluster(MelodyCluster mc)
        {
            int measure = mc.Location / m_progression.Numerator;
            int interval = 0;
            int location = 0;
            string[] notes = null;

            // A new ClusterID picks fresh offsets; consecutive clusters with the same ID keep the
            // same rhythm.
            if (m_oldClusterID != mc.ClusterID)
            {
                if (mc.Beats > m_progression.Numerator)
                    m_oldClusterBeats = m_largeClusterBeats;
                else if (mc.Beats == m_baselength)
                    m_oldClusterBeats = m_clusterBeats;
                else
                {
                    // A cluster longer than the base span but no longer than a measure tiles the
                    // base offsets. With base length 2, resolution 2 and offsets {1,3}, a 4-beat
                    // cluster gets {1,3,5,7}.
                    m_oldClusterBeats = new int[m_clusterBeats.Count() * (mc.Beats / m_baselength)];
                    for (int i = 0; i < mc.Beats / m_baselength; i++)
                        for (int j = 0; j < m_clusterBeats.Count(); j++)
                        {
                            m_oldClusterBeats[i * m_clusterBeats.Count() + j] = i * (m_baselength * m_resolution) + m_clusterBeats[j];
                        }
                }
            }
            for (int multi = 0; multi < mc.Multiplier; multi++)
            {
                if (multi > 0)
                    mc.Location = (multi * mc.Beats) + m_previous;
                foreach (int coef in m_oldClusterBeats)
                {
                    measure = mc.Location / m_progression.Numerator;
                    // An offset past the end of the measure moves to a later measure. With 4/4,
                    // coef 9 at Location 0 gives measure 1, location 1, and coef 5 at Location 3
                    // gives measure 1, location 3.
                    if (coef >= m_progression.Numerator * m_resolution)
                    {
                        measure += ((mc.Location % m_progression.Numerator) * m_resolution + coef) / (m_progression.Numerator * m_resolution);
                        location = ((mc.Location % m_progression.Numerator) * m_resolution + coef) % (m_progression.Numerator * m_resolution);
                    }
                    else
                    {
                        // In 4/4 with resolution 2, Location 6 and coef 5 give measure 1 + (6 + 2
                        // - 4) / 4 = 2 and location (4 + 5) % 8 = 1.
                        if (measure > 0)
                        {
                            measure += ((mc.Location + coef / m_resolution - (measure * m_progression.Numerator)) / m_progression.Numerator);
                            location = ((mc.Location % m_progression.Numerator) * m_resolution + coef) % (m_progression.Numerator * m_resolution);
                        }
                        else
                        {
                            // In the first measure, Location 2 with coef 5 gives (4 + 5) / 8 = 1
                            // for the measure and a location of 1.
                            measure += (mc.Location * m_resolution + coef) / (m_progression.Numerator * m_resolution);
                            location = (mc.Location * m_resolution + coef) % (m_progression.Numerator * m_resolution);
                        }
                    }
                    // With a BeatDictionary, the note list comes from the entry with the largest
                    // key at or before this half-beat slot.
                    notes = mc.BeatDictionary == null ? mc.Notes.Split(',') :
                        mc.BeatDictionary.Where(bd => bd.Key <= location).OrderByDescending(bd => bd.Key).Select(bd => bd.Value).First().Split(',');

                    interval = Convert.ToInt32(notes[Session.RndGenerator.Next(notes.Length)]);

                    ConcreteNote note = null;
                    try
                    {
                        // Intervals 1 to 7 map to Interval 0 to 6 in the melody octave; 8 and
                        // above wrap into the next octave (8 gives 0); 0 and below drop an octave
                        // (0 gives 6).
                        if (interval < 1)
                            note = CircleOfFifths.Notes.Where(no => no.Octave == m_melodyOctave - 1 && no.Interval == interval + 6).First();
                        else if (interval > 7)
                            note = CircleOfFifths.Notes.Where(no => no.Octave == m_melodyOctave + 1 && no.Interval == interval - 8).First();
                        else
                            note = CircleOfFifths.Notes.Where(no => no.Octave == m_melodyOctave && no.Interval == interval - 1).First();
                    }
                    catch (InvalidOperationException)
                    {
                        // First throws InvalidOperationException when the neighbouring octave
                        // holds no such note, so the lookup is repeated in m_melodyOctave.
                        if (interval < 1)
                            note = CircleOfFifths.Notes.Where(no => no.Octave == m_melodyOctave && no.Interval == interval + 6).First();
                        else
                            note = CircleOfFifths.Notes.Where(no => no.Octave == m_melodyOctave && no.Interval == interval - 8).First();
                    }

                    m_notes.Add(m_notefactory.GetNote(location, measure, note, m_noteOnMessageNumber, m_noteOffMessageNumber, this, null));
                }
            }
            m_oldClusterID = mc.ClusterID;
        }

        /// <summary>
        /// Adds one note at a given measure and location, with a random interval from the cluster's
        /// comma-separated Notes.
        /// </summary>
        private void AddRemainingNote(MelodyCluster mc, int measure, int location)
        {
            ConcreteNote note = null;
            string[] notes = mc.Notes.Split(',');
            int interval = Convert.ToInt32(notes[Session.RndGenerator.Next(notes.Length)]);
            // Unlike FillCluster, intervals below 1 add 7 here, so 0 maps to Interval 7 one octave
            // down. No fallback is tried, so a missing note makes First throw.
            if (interval < 1)
                note = CircleOfFifths.Notes.Where(no => no.Octave == m_melodyOctave - 1 && no.Interval == interval + 7).First();
            else if (interval > 7)
                note = CircleOfFifths.Notes.Where(no => no.Octave == m_melodyOctave + 1 && no.Interval == interval - 8).First();
            else
                note = CircleOfFifths.Notes.Where(no => no.Octave == m_melodyOctave && no.Interval == interval - 1).First();
            m_notes.Add(m_notefactory.GetNote(location, measure, note, m_noteOnMessageNumber, m_noteOffMessageNumber, this, null));
        }

        private void Multiply()
        {
            // Number of copies of the phrase: 32 total beats over 16 phrase beats gives 2, each
            // shifted by measuresPerRepeat measures.
            int repeats = m_progression.TotalBeats / m_totalBeats;
            // With 16 phrase beats in 4/4, each copy is shifted 4 measures; Location stays the
            // same.
            int measuresPerRepeat = m_totalBeats / m_progression.Numerator;
            // A snapshot is taken because m_notes grows inside the loop; iterating the list itself
            // would copy copies and throw on modification.
            ConcreteNote[] copies = new ConcreteNote[m_notes.Count];
            m_notes.CopyTo(copies);
            // When m_totalBeats is at least the progression length, repeats is 1 or less and
            // nothing is added.
            for (int offsetcounter = 1; offsetcounter < repeats; offsetcounter++)
            {
                foreach (ConcreteNote no in copies)
                    m_notes.Add(m_notefactory.GetNote(no.Location, (measuresPerRepeat * offsetcounter) + no.Measure, no, m_noteOnMessageNumber, m_noteOffMessageNumber, this, null));
            }
        }


    }
}
