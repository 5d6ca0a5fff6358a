using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;

using Jacobi.Vst.Core;

using Aleator.Resources;

namespace Aleator.Core
{
    /// @class ConcreteNote
    /// @brief Represents a note class
    public class ConcreteNote : Note
    {
        #region Members

        // note chromatic
        CircleOfFifths.ChromaticScaleNote m_chromaticNote;
        // note id as per MIDI specification
        int m_noteID;
        // chord interval
        string m_chordInterval;
        // note octave
        int m_octave;
        // location in beats
        int m_location;
        // off location in beats
        int m_offLocation;
        // measure in song
        int m_measure;
        // off measure
        int m_offMeasure;
        // chord the note doesn't touch
        string m_chord;
        // gap between previous off and current on if any
        int m_gap;
        // phrase the note belongs to
        ConcretePhrase m_phrase;
        // note duration
        Duration m_noteDuration;
        // note type
        NoteType m_type;
        // MIDI on message ID
        int m_messageOnID;
        // MIDI off message ID
        int m_messageOffID;
        // Note name with sharps
        string m_name;
        // note interval from reference
        int m_interval;
        // midi data
        byte[] m_midiData;
        byte[] m_midiOffData;

        // Metronome Data
        static byte[] m_metronomeMeasureOnData = new byte[] { 0x97, 0x3C, 0x6E, 0x00 };
        static byte[] m_metronomeQuarterOnData = new byte[] { 0x97, 0x3C, 0x50, 0x00 };
        static byte[] m_metronomeOffData = new byte[] { 0x87, 0x3C, 0x64, 0x00 };

        // Crash Data
        static byte[] m_crashOnData = new byte[] { 0x93, 0x3C, 0x64, 0x00 };
        static byte[] m_crashOffData = new byte[] { 0x83, 0x3C, 0x64, 0x00 };

        #region Fruity Loops Specifics
        /// All notes off on the bass channel
        static byte[] m_bassNotesOff = new byte[] { 0xB3, 0x7B, 0x00, 0x00 };
        /// All notes off on the melody channel
        static byte[] m_melodyNotesOff = new byte[] { 0xB4, 0x7B, 0x00, 0x00 };
        /// All notes off on the rhythm channel
        static byte[] m_rhythmNotesOff = new byte[] { 0xB5, 0x7B, 0x00, 0x00 };
        /// Color Scratch Up Midi Message
        static byte[] m_scrollUp = new byte[] 
                { Byte.Parse(AppResources.CCOnMessageID), 0x00, 0x64, 0x00};
        /// Color Scratch Down Midi Message
        static byte[] m_scrollDown = new byte[] 
                { Byte.Parse(AppResources.CCOnMessageID), 0x7F, 0x64, 0x00};
        #endregion
        #endregion

        #region Static Events
        public static VstMidiEvent MetronomeQuarterOnEvent;
        public static VstMidiEvent MetronomeMeasureOnEvent;
        public static VstMidiEvent MetronomeOffEvent;
        public static VstMidiEvent CrashOnEvent;
        public static VstMidiEvent CrashOffEvent;
        public static VstMidiEvent BassOffEvent;
        public static VstMidiEvent MelodyOffEvent;
        public static VstMidiEvent RhythmOffEvent;
        public static VstMidiEvent ScrollUpEvent;
        public static VstMidiEvent ScrollDownEvent;

        #endregion
        #region Constructor & destructor & main method

        /// <summary>
        /// Static field initializers, including the Byte.Parse of CCOnMessageID, run before this
        /// body. If that resource is not a number from 0 to 255, type initialization fails and
        /// every later use of ConcreteNote throws TypeInitializationException.
        /// </summary>
        static ConcreteNote()
        {
            // These event instances are shared by every caller for the life of the process.
            MetronomeQuarterOnEvent = new VstMidiEvent(0, 0, 0, m_metronomeQuarterOnData, 0, 100);
            MetronomeMeasureOnEvent = new VstMidiEvent(0, 0, 0, m_metronomeMeasureOnData, 0, 100);
            MetronomeOffEvent = new VstMidiEvent(0, 0, 0, m_metronomeOffData, 0, 100);
            CrashOnEvent = new VstMidiEvent(0, 0, 0, m_crashOnData, 0, 100);
            CrashOffEvent = new VstMidiEvent(0, 0, 0, m_crashOffData, 0, 100);
            BassOffEvent = new VstMidiEvent(0, 0, 0, m_bassNotesOff, 0, 100);
            MelodyOffEvent = new VstMidiEvent(0, 0, 0, m_melodyNotesOff, 0, 100);
            RhythmOffEvent = new VstMidiEvent(0, 0, 0, m_rhythmNotesOff, 0, 100);
            ScrollUpEvent = new VstMidiEvent(0, 0, 0, m_scrollUp, 0, 100);
            ScrollDownEvent = new VstMidiEvent(0, 0, 0, m_scrollDown, 0, 100);
        }
        /// Empty Constructor
        public ConcreteNote():base()
        {
        }

        /// Primary constructor
        public ConcreteNote(CircleOfFifths.ChromaticScaleNote note, String notename, 
            int noteID, int interval, int octave)
        {
            // This constructor only sets pitch data. No phrase, position, message IDs or MIDI
            // bytes are set, so the Measure setter throws NullReferenceException on such a note.
            m_chromaticNote = note;
            m_name = notename;
            m_noteID = noteID;
            m_interval = interval;
            m_octave = octave;
        }

        /// Primary constructor
        public ConcreteNote(int location, int measure,  ConcreteNote note, 
                    int messageOnID, int messageOffID, ConcretePhrase phrase,
                    String chord = null)
        {
            m_type = NoteType.Drum;
            m_location = location;
            m_measure = measure;
            m_messageOnID = messageOnID;
            m_messageOffID = messageOffID;

            // The phrase is read here, so a null phrase throws NullReferenceException in this
            // constructor, while the noteid overload accepts it.
            m_chordInterval = phrase.ChordInterval;
            m_chord = chord;
            // The part is chosen by comparing the decimal text of the on status byte with resource
            // strings, so those resources must hold plain decimal numbers. Anything unmatched is
            // treated as a drum note.
            if (messageOnID.ToString() == AppResources.BassOnMessageID)
            {
                m_type = NoteType.Bass;
            }
            else if (messageOnID.ToString() == AppResources.LeadOnMessageID)
            {
                m_type = NoteType.Lead;
            }
            else if (messageOnID.ToString() == AppResources.RhythmOnMessageID)
            {
                m_type = NoteType.Rhythm;
            }
            else if (messageOnID.ToString() == AppResources.ArpOnMessageID)
            {
                m_type = NoteType.Arpeggio;
            }
            else if (messageOnID.ToString() == AppResources.UtilityOnMessageID)
            {
                m_type = NoteType.Utility;
            }
            else
            {
                m_type = NoteType.Drum;
            }
            // Pitch, name and octave come from the template note, but its interval and chromatic
            // note are not copied.
            m_noteID = note.m_noteID;
            m_name = note.m_name;
            m_octave = note.m_octave;

            // Create the MIDI data
            m_midiData = new byte[4];
            // The layout is status byte, note number, velocity 100, then a padding zero. The casts
            // keep only the low 8 bits, so 300 becomes 44.
            m_midiData[0] = (byte)messageOnID;
            m_midiData[1] = (byte)m_noteID;
            m_midiData[2] = 100;
            m_midiData[3] = 0x00;

            m_midiOffData = new byte[4];
            m_midiOffData[0] = (byte)messageOffID;
            m_midiOffData[1] = (byte)m_noteID;
            // The off message uses velocity 0.
            m_midiOffData[2] = 0;
            m_midiOffData[3] = 0x00;
 
            // m_phrase is still null at this point, so the phrase argument is always stored.
            if (m_phrase == null)
                m_phrase = phrase;
            NoteOnEvent = new VstMidiEvent(0, 0, 0, m_midiData, 0, 0);

            NoteOffEvent = new VstMidiEvent(0, 0, 0, m_midiOffData, 0, 0);
            
        }

        /// Overload constructor for copying to scales
        public ConcreteNote(int location, int measure, int noteid,
                    int messageOnID, int messageOffID, ConcretePhrase phrase,
                    String chord = null)
        {
            // This overload never looks at the message IDs, so the type stays Drum until Type is
            // set. Resolution then casts the phrase to DrumPhrase.
            m_type = NoteType.Drum;
            m_location = location;
            m_measure = measure;
            m_messageOnID = messageOnID;
            m_messageOffID = messageOffID;

            m_chord = chord;
            m_noteID = noteid;

            // Create the MIDI data
            m_midiData = new byte[4];
            m_midiData[0] = (byte)messageOnID;
            m_midiData[1] = (byte)m_noteID;
            m_midiData[2] = 100;
            m_midiData[3] = 0x00;

            m_midiOffData = new byte[4];
            m_midiOffData[0] = (byte)messageOffID;
            m_midiOffData[1] = (byte)m_noteID;
            m_midiOffData[2] = 0;
            m_midiOffData[3] = 0x00;

            if (m_phrase == null)
                m_phrase = phrase;

            NoteOnEvent = new VstMidiEvent(0, 128, 0, m_midiData, 0, 0);

            NoteOffEvent = new VstMidiEvent(0, 0, 0, m_midiOffData, 0, 0);
        }
        #endregion
        #region Properties


        /// <summary>
        /// Gets or sets the note id which represents the decimal 
        /// representation of the note in the MIDI specification
        /// </summary>
        /// <remarks>Use MidiKeyNoteList class for the listing of midi notes
        /// and their decimal representations.</remarks>
        public override int NoteID
        {
            get { return m_noteID; }
            // Only the field changes here, and the MIDI byte arrays built in the constructor keep
            // the old note number.
            set { m_noteID = value; }
        }

        /// <summary>
        /// Gets the note designation
        /// </summary>
        public override String Name
        {
            get { return m_name; }        
        }
        
        /// <summary>
        /// Gets or sets the chord interval
        /// </summary>
        public override String ChordInterval
        {
            get { return m_chordInterval; }
            set { m_chordInterval = value; }

        }
        /// <summary>
        /// Gets the note interval
        /// </summary>
        public override int Interval
        {
            get { return m_interval; }
        }
        
        /// <summary>
        /// Gets the note octave
        /// </summary>
        public override int Octave
        {
            get { return m_octave; }
        }

        /// <summary>
        /// Read only int value of the note's octave for binding purposes.
        /// </summary>
        [Bindable(true)]
        public override String OctaveStr
        {
            get { return m_octave.ToString(); }
        }

        /// <summary>
        /// Gets the note resolution relative to beats in measure
        /// </summary>
        /// <remarks>some notes may play at 1/4 beats while others are 1/8 or even 1/16 beats</remarks>
        public override int Resolution
        {
            get{
                if (this.Type == NoteType.Drum)
                {
                    // Drum is also the fallback for unrecognised message IDs, so this cast throws
                    // InvalidCastException when such a note's phrase is not a DrumPhrase. A null
                    // phrase gives null here, and reading a resolution from it throws
                    // NullReferenceException.
                    DrumPhrase drumPhrase = (DrumPhrase)m_phrase;
                    if (m_noteID.ToString() == AppResources.KickNoteNumber)
                    {
                        return drumPhrase.KickResolution;
                    }
                    else if (m_noteID.ToString() == AppResources.SnareNoteNumber ||
                            m_noteID.ToString() == AppResources.SideStickNoteNumber)
                    {
                        return drumPhrase.SnareResolution;
                    }
                    else if (m_noteID.ToString() == AppResources.HiHatNoteNumber)
                    {
                        return drumPhrase.HiHatResolution;
                    }
                    else
                        return 0;
                }
                else
                    return m_phrase.Resolution;
            }
        }

        /// <summary>
        /// Gets or sets the note location/beat number in a measure
        /// </summary>
        /// <remarks>Use PhraseResolution class to determine where notes land in a measure</remarks>
        public override int Location
        {
            get { return m_location; }
            set { 
                // Note beat cannot be greater than the current beats in measure time signature
                if (value <= Session.BeatsInMeasure)
                    m_location = value;
                else
                    System.Diagnostics.Debug.WriteLine("Beat number out of range!");
            }
        }
        /// <summary>
        /// Gets or sets the note off location/beat number in a measure
        /// </summary>
        /// <remarks>Use PhraseResolution class to determine where notes land in a measure</remarks>
        public override int OffLocation
        {
            get { return m_offLocation; }
            set { m_offLocation = value; }
        }

        /// <summary>
        /// Gets or sets the note measure in an entire composition
        /// </summary>
        public override int Measure
        {
            get{ return m_measure;}
            set { 
                // The value is stored even past the progression's total, and the check only logs.
                // m_phrase must be set, or this throws NullReferenceException.
                m_measure = value;
                if (value > m_phrase.Progression.TotalMeasures)
                    System.Diagnostics.Debug.WriteLine(String.Format("Measure {0} is greater than original phrase length {1}. Note being copied or invalid measure.", value, m_phrase.Progression.TotalMeasures));
            }
        }

        /// <summary>
        /// Gets or sets the note off measure in an entire composition
        /// </summary>
        public override int OffMeasure
        {
            get { return m_offMeasure; }
            set { m_offMeasure = value; }
        }


         /// <summary>
        ///  Gets the Major Tick Frequency for note ticks [internal calculation]
        /// </summary>
        /// <remarks>Major Tick frequency helps to determine when a note needs a large vertical or 'tick'
        /// to distinguish it from other notes.</remarks>
        public override int MajorTickMultiplier
        {
            get {
                // For example, SessionResolution 4 and a note resolution of 2 give 2, and integer
                // division drops any remainder. A drum note that matches none of the kick, snare,
                // side-stick or hi-hat numbers has resolution 0, so this throws
                // DivideByZeroException.
                return Session.SessionResolution / this.Resolution;
            }
        }

         /// <summary>
        ///  Gets the name of the chord the note does not touch.
        /// </summary>
        public override String Chord
        {
            get
            {
                return m_chord;
            }
        }

        /// <summary>
        ///  Gets or sets the gap beat amount between the note and the note it ends
        /// </summary>
        public override int Gap
        {
            get
            {
                return m_gap;
            }
            set
            {
                m_gap = value;
            }
        }

        /// <summary>
        /// Gets or Sets the note type: Bass, lead, drum...
        /// </summary>
        /// <remarks>Use PhraseResolution class to determine the resolution for a type of note in a measure</remarks>

        public override NoteType Type
        {
            get { return m_type; }
            set
            {
                m_type = value;
            }
        }

        /// <summary>
        /// Gets the note information. What type of note and its current location
        /// </summary>
        [Bindable(true)]
        public override String NoteInfo { 
            get {
                String noteDesig = "";
                if (m_type == NoteType.Drum)
                {
                    // Each check overwrites the one before it, so if two resources hold the same
                    // number the last match wins. A drum note that matches none gives an empty
                    // designation before the colon.
                    if (m_noteID.ToString() == AppResources.KickNoteNumber)
                        noteDesig = "Kick";
                    if (m_noteID.ToString() == AppResources.SnareNoteNumber)
                        noteDesig = "Snare";
                    if (m_noteID.ToString() == AppResources.SideStickNoteNumber)
                        noteDesig = "Sidestick";
                    if (m_noteID.ToString() == AppResources.HiHatNoteNumber)
                        noteDesig = "High Hat";
                }
                else
                {
                      noteDesig = this.Type.ToString();
                }
                
                return String.Format(@"{0}: Measure {1}, Location {2}, OffMeasure {3}, OffLocation {4}", noteDesig, 
                    m_measure, m_location, m_offMeasure, m_offLocation);
            }

            // Assignments are ignored, and the text is always rebuilt from the fields.
            set{}
        }

        /// <summary>
        ///  Gets the note duration by numerical calculation
        /// </summary>
        public override Duration NoteDuration
        {
            get{
                // The duration is worked out once and cached. Later changes to Location,
                // OffLocation, Measure or OffMeasure do not refresh it.
                if (m_noteDuration == Duration.Unspecified)
                    this.CalculateDuration();
                return m_noteDuration;
            }
        }


        /// <summary>
        /// Gets the note duration string
        /// </summary>
        [Bindable(true)]
        public override String DurationStr
        {
            get {
                // Reading this runs the duration calculation if it has not run yet.
                return this.NoteDuration.ToString();

            }
        }
                
        /// <summary>
        /// Gets the note midi message on byte
        /// </summary>
        public override int MessageOnID
        {
            get { return m_messageOnID; }
        }

        /// <summary>
        /// Gets the note midi message off byte
        /// </summary>
        public override int MessageOffID
        {
            get { return m_messageOffID; }
        }
        #endregion
        #region Methods

        /// <summary>
        /// Compares two notes based upon the note measure and location
        /// </summary>
        public override int CompareTo(Object obj)
        {
            // A null argument sorts before this note.
            if (obj == null)
                return 1;

            // Any argument that is not a ConcreteNote throws ArgumentException.
            ConcreteNote noteInList = obj as ConcreteNote;
            if (noteInList != null)
            {
                // Notes order by measure, then by location within the measure. Two notes at the
                // same measure and location compare equal whatever their pitch or part.
                if (this.m_measure == noteInList.m_measure)
                    return m_location.CompareTo(noteInList.m_location);
                else
                    return m_measure.CompareTo(noteInList.m_measure);
            }
            else
                throw new ArgumentException("Object is not a note");
        }

        /// <summary>
        /// Calculates the note duration by beats.
        /// </summary>
        protected override void CalculateDuration()
        {
            Int32 numPlayable = m_offLocation - m_location;

            if (m_measure != m_offMeasure)
            {
                // Across a measure boundary the span is the rest of the on measure plus the off
                // location. For example, 16 playable slots, on at 14 and off at 2 gives 16 - 14 +
                // 2 = 4. Only one boundary is counted, so the number of measures between m_measure
                // and m_offMeasure does not change the result.
                numPlayable = m_phrase.PlayableNotesInMeasure - m_location + m_offLocation;
            }

            // Retrieve the note resolution
            Int32 resolution = this.Resolution;
            // Only resolutions 1, 2 and 4 set a duration. Any other value, including 0 for an
            // unmatched drum note, leaves m_noteDuration Unspecified, so NoteDuration recomputes
            // it on every read.
            switch (resolution)
            {
                // Spans are counted in slots of the given resolution, so the same span means a
                // shorter value at a finer resolution. A span of 4 is a whole here, a half at
                // resolution 2 and a quarter at resolution 4. Spans of 0 or 1, negative spans and
                // spans beyond the table all fall to the default, the shortest value for that
                // resolution.
                case 1: // Main beats only

                    // So if one note is played 
                    // the difference between the number 
                    // of beats to off.
                    switch (numPlayable)
                    {
                        case 2:
                            m_noteDuration = Duration.Half;
                            break;
                        case 3:
                            m_noteDuration = Duration.DottedHalf;
                            break;
                        case 4:
                            m_noteDuration = Duration.Whole;
                            break;
                        default:
                            m_noteDuration = Duration.Quarter;
                            break;
                    }
                    break;
                case 2: // Half notes
                    switch (numPlayable)
                    {
                        case 2:
                            m_noteDuration = Duration.Quarter;
                            break;
                        case 3:
                            m_noteDuration = Duration.DottedQuarter;
                            break;
                        case 4:
                            m_noteDuration = Duration.Half;
                            break;
                        case 5:
                            m_noteDuration = Duration.HalfBoundEigth;
                            break;
                        case 6:
                            m_noteDuration = Duration.DottedHalf;
                            break;
                        case 7:
                            m_noteDuration = Duration.HalfBoundDottedQuater;
                            break;
                        case 8:
                            m_noteDuration = Duration.Whole;
                            break;
                        default:
                            m_noteDuration = Duration.Eigth;
                            break;
                    }
                    break;
                case 4: // Sixteenth
                    switch (numPlayable)
                    {
                        case 2:
                            m_noteDuration = Duration.Eigth;
                            break;
                        case 3:
                            m_noteDuration = Duration.DottedEigth;
                            break;
                        case 4:
                            m_noteDuration = Duration.Quarter;
                            break;
                        case 5:
                            m_noteDuration = Duration.QuarterBoundSixteenth;
                            break;
                        case 6:
                            m_noteDuration = Duration.DottedQuarter;
                            break;
                        case 7:
                            m_noteDuration = Duration.DoubleDottedQuarter;
                            break;
                        case 8:
                            m_noteDuration = Duration.Half;
                            break;
                        case 9:
                            m_noteDuration = Duration.HalfBoundSixteenth;
                            break;
                        case 10:
                            m_noteDuration = Duration.HalfBoundEigth;
                            break;
                        case 11:
                            m_noteDuration = Duration.HalfBoundDottedEigth;
                            break;
                        case 12:
                            m_noteDuration = Duration.DottedHalf;
                            break;
                        case 13:
                            m_noteDuration = Duration.DottedHalfBoundSixteenth;
                            break;
                        case 14:
                            m_noteDuration = Duration.DoubleDottedHalf;
                            break;
                        case 15:
                            m_noteDuration = Duration.DottedHalfBoundDottedEigth;
                            break;
                        case 16:
                            m_noteDuration = Duration.Whole;
                            break;
                        default:
                            m_noteDuration = Duration.Sixteenth;
                            break;
                    }
                    break;
                default:
                    break;
            }
        }
        #endregion
    }
}
