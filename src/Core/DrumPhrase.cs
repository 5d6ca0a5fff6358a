/*
 * Builds a drum phrase for a progression, either by choosing a rhythm from a shared, XML-loaded
 * list and passing the phrase to a generation technique, or by copying an existing drum phrase.
 * LoadRhythms must fill the static Rhythms list before any new phrase is built, because
 * SelectRhythm indexes its candidate list directly. Kick, snare, hi-hat and side-stick note
 * numbers and their on/off message IDs are read from application resources when the type is
 * initialised. Per-instrument resolution, mod and note arrays are public, and the phrase's notes
 * are added to the progression.
 */
using Aleator.Resources;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml;
using Aleator.Properties;
namespace Aleator.Core
{
    public class DrumPhrase : ConcretePhrase
    {
        /// <summary>
        /// These back the public Mod and Resolution properties; CopyToPhrase copies only the
        /// resolutions.
        /// </summary>
        private int m_kickMod;
        private int m_snareMod;
        private int m_highHatMod;

        private int m_kickResolution;
        private int m_snareResolution;
        private int m_highHatResolution;
        public enum Type
        {
            Kick,
            Snare,
            HighHat
        }
        /// <summary>
        /// A resource value that does not parse as a short makes type initialisation fail.
        /// </summary>
        public static int KickNum = short.Parse(AppResources.KickNoteNumber);
        /// <summary>
        /// All four instruments share the drum kit on/off message IDs; only their note numbers
        /// differ.
        /// </summary>
        public static int KickOnMessageNumber = Convert.ToInt16(AppResources.DrumKitOnMessageID);
        public static int KickOffMessageNumber = Convert.ToInt16(AppResources.DrumKitOffMessageID);

        public static int SnareNum = short.Parse(AppResources.SnareNoteNumber);
        public static int SnareOnMessageNumber = Convert.ToInt16(AppResources.DrumKitOnMessageID);
        public static int SnareOffMessageNumber = Convert.ToInt16(AppResources.DrumKitOffMessageID);

        public static int HiHatNum = short.Parse(AppResources.HiHatNoteNumber);
        public static int HighHatOnMessageNumber = Convert.ToInt16(AppResources.DrumKitOnMessageID);
        public static int HighHatOffMessageNumber = Convert.ToInt16(AppResources.DrumKitOffMessageID);

        public static int SideStickNum = short.Parse(AppResources.SideStickNoteNumber);
        public static int SideStickOnMessageNumber = Convert.ToInt16(AppResources.DrumKitOnMessageID);
        public static int SideStickOffMessageNumber = Convert.ToInt16(AppResources.DrumKitOffMessageID);

        /// <summary>
        /// Shared by every phrase and never cleared here, so calling LoadRhythms twice duplicates
        /// entries.
        /// </summary>
        private static List<Rhythm> m_rhythms = new List<Rhythm>();

        public int KickResolution { get { return m_kickResolution; } set { m_kickResolution = value; } }
        public int SnareResolution { get { return m_snareResolution; } set { m_snareResolution = value; } }
        public int HiHatResolution { get { return m_highHatResolution; } set { m_highHatResolution = value; } }

        public int KickMod { get { return m_kickMod; } set { m_kickMod = value; } }
        public int SnareMod { get { return m_snareMod; } set { m_snareMod = value; } }
        public int HighHatMod { get { return m_highHatMod; } set { m_highHatMod = value; } }

        public static List<Rhythm> Rhythms { get { return m_rhythms; } }
        public Rhythm PhraseRhythm;

        public ConcreteNote[] KickNotes { get; set; }
        public ConcreteNote[] SnareNotes { get; set; }
        public ConcreteNote[] HighHatNotes { get; set; }

        public DrumPhrase(ConcreteProgression progression, DrumPhrase basephrase = null)
        {
            m_progression = progression;
            if (basephrase == null)
            {
                SelectRhythm();
                // RhythmType 4 goes to Vibe; every other type, including values not listed, goes
                // to Bounce.
                switch (PhraseRhythm.RhythmType)
                {
                    case 1:
                        Techniques.Bounce.Instance.Generate(this);
                        break;
                    case 2:
                        Techniques.Bounce.Instance.Generate(this);
                        break;
                    case 3:
                        Techniques.Bounce.Instance.Generate(this);
                        break;
                    case 4:
                        Techniques.Vibe.Instance.Generate(this);
                        break;
                    default:
                        Techniques.Bounce.Instance.Generate(this);
                        break;
                }
            }
            else
            {
                // A copy keeps the base phrase's rhythm instead of drawing a new one.
                this.PhraseRhythm = basephrase.PhraseRhythm;
                CopyToPhrase(basephrase);
            }
            // Runs after both branches, so notes from both generated and copied phrases reach the
            // progression.
            this.Progression.Notes.AddRange(m_notes);
        }
        public static void LoadRhythms()
        {
            var doc = new XmlDocument();
            doc.LoadXml(Properties.Resources.Rhythm);
            // Each Rhythm element under the root Rhythms element becomes one list entry.
            var rhythmNode = doc.SelectSingleNode("/Rhythms");
            var nodes = rhythmNode.SelectNodes("Rhythm");
            foreach (XmlNode node in nodes)
            {
                
                var rhythm = new Rhythm();
                // RhythmID, RhythmType, RhythmName and Distribution are required, since a missing
                // element makes SelectSingleNode return null and InnerText throw; numeric values
                // must fit a byte (0–255).
                rhythm.RhythmID = Convert.ToByte(node.SelectSingleNode("RhythmID").InnerText);
                rhythm.RhythmType = Convert.ToByte(node.SelectSingleNode("RhythmType").InnerText);
                rhythm.RhythmName = node.SelectSingleNode("RhythmName").InnerText;
                // MeasureWeight and PhraseWeight are optional and keep their default values when
                // absent.
                if (node.SelectSingleNode("MeasureWeight") != null)
                    rhythm.MeasureWeight = Convert.ToByte(node.SelectSingleNode("MeasureWeight").InnerText);
                if (node.SelectSingleNode("PhraseWeight") != null)
                    rhythm.PhraseWeight = Convert.ToByte(node.SelectSingleNode("PhraseWeight").InnerText);
                rhythm.Distribution = node.SelectSingleNode("Distribution").InnerText;
                Rhythms.Add(rhythm);
            }
        }

        private void SelectRhythm()
        {
            // rndDraw is 0–9, so each value carries 10%: even numerators give type 3 10% and types
            // 1, 2 and 4 30% each; odd numerators split types 2 and 3 50/50.
            var rndDraw = Session.RndGenerator.Next(10);

            List<Rhythm> candidates = new List<Rhythm>();
            if (Progression.Numerator % 2 == 0)
            {
                if (rndDraw == 0) candidates = Rhythms.Where(r => r.RhythmType == 3).ToList();
                else if (rndDraw < 4) candidates = Rhythms.Where(r => r.RhythmType == 1).ToList();
                else if (rndDraw < 7) candidates = Rhythms.Where(r => r.RhythmType == 2).ToList();
                else candidates = Rhythms.Where(r => r.RhythmType == 4).ToList();
            }
            else
            {
                if (rndDraw < 5) candidates = Rhythms.Where(r => r.RhythmType == 2).ToList();
                else candidates = Rhythms.Where(r => r.RhythmType == 3).ToList();
            }


            // The last loaded rhythm of the chosen type is always taken; if none of that type is
            // loaded, Count - 1 is -1 and the index throws.
            this.PhraseRhythm = candidates[candidates.Count - 1];

        }
        protected override void CopyToPhrase(ConcretePhrase p)
        {
            // The cast throws InvalidCastException if the source phrase is not a DrumPhrase.
            var source = (DrumPhrase)p;
            KickResolution = source.KickResolution;
            SnareResolution = source.SnareResolution;
            HiHatResolution = source.HiHatResolution;
            base.CopyToPhrase(p);
        }
    }
}
