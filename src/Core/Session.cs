/*
 * Drives generative MIDI playback. A composition is picked at random from the XML resource, its
 * progressions are loaded in a randomly chosen key with any modulations, and a MidiInternalClock
 * then steps through them. Each clock pulse that lands on a major-tick boundary collects the
 * current progression's note-offs and note-ons for that position and hands them to the VST MIDI
 * processor. It then advances the beat, measure, phrase and progression counters, loading a new
 * composition once the last progression ends. The tick handler and the public transport methods
 * share these counters, the current composition and the note lists, and UI-facing changes are
 * reported through PropertyChanged on the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using Aleator.Resources;

using Jacobi.Vst.Core;

using System.Xml;
using Jacobi.Vst.Framework;
using Sanford.Multimedia.Midi;

namespace Aleator.Core
{
  /// <summary>
  /// Most bindable properties dereference CurrentComposition and its CurrentProgression without a
  /// check, so they assume a composition is loaded and a progression selected.
  /// </summary>
  public class Session : INotifyPropertyChanged
	{
		#region Public Constants

    /// <summary>
    /// Names passed to NotifyPropertyChanged; each must match a property name for bindings to
    /// refresh. CurrentMeasurePropertyName names CurrentMeasureDisplayNum, the 1-based display
    /// value, not CurrentMeasure.
    /// </summary>
    public const string SuitePropertyName = "Suite";
    public const string CurrentBeatPropertyName = "CurrentBeat";
    public const string CurrentMeasurePropertyName = "CurrentMeasureDisplayNum";
    public const string CurrentKeyPropertyName = "CurrentKey";
    public const string TimeSignaturePropertyName = "TimeSignature";
    public const string ScaleDegreesPropertyName = "ScaleDegrees";
    public const string PhraseLengthPropertyName = "PhraseLength";
    public const string MovementNamePropertyName = "MovementName";
    public const string RhythmNamePropertyName = "RhythmName";
    public const string TempoPropertyName = "Tempo";
    public const string DrumNotesPropertyName = "DrumNotes";
    public const string BassNotesPropertyName = "BassNotes";
    public const string LeadNotesPropertyName = "LeadNotes";
    public const string RhythmNotesPropertyName = "RhythmNotes";
    public const string ArpNotesPropertyName = "ArpNotes";
    public const string UtilityNotesPropertyName = "UtilityNotes";
    public const string CurrentChordPropertyName = "CurrentChord";
    public const string CurrentDisplayNotePropertyName = "CurrentDisplayNote"; 
    public const string CurrentNoteIsPlayingPropertyName = "CurrentNoteIsPlaying"; 
		#endregion

		#region Member Vars

		/// <summary>
		/// ReTrigger rebuilds phrases through the phrase factory, and PrepareUIProperties draws a
		/// display note from the note factory.
		/// </summary>
		private static PhraseFactory m_phraseFactory = new ConcretePhraseFactory();
    private static NoteFactory m_notefactory = new ConcreteNoteFactory();
    private Thread m_workerThread;
    private KeySignatureBuilder m_KeySignatureBuilder;
		
    /// <summary>
    /// Major ticks per beat, read from resources; PPQN is clock pulses per quarter note, and their
    /// ratio, TickNumber, is the number of pulses in one major tick.
    /// </summary>
    public static int SessionResolution = Convert.ToInt16(AppResources.SessionResolutionString);
		private int PPQN = Convert.ToInt16(AppResources.PulsesPerQuarterNoteString);

    /// <summary>
    /// LowOctave casts this to int, which throws InvalidOperationException if it is null.
    /// </summary>
    public static int? HomeOctave = 0;

    /// <summary>
    /// These are static, so every Session constructed replaces the shared random generator and
    /// clock for all instances.
    /// </summary>
    public static Random RndGenerator;
    public static MidiInternalClock Clock;
    public static int OctaveVariance;
    public static int BeatsInMeasure;

    /// <summary>
    /// When true, ProcessTicks replays the current progression at its end instead of advancing or
    /// loading a new composition.
    /// </summary>
    public bool HoldPhrase;

    private int m_iteration;
		
    /// <summary>
    /// Key enum number chosen by SetKey; it persists between calls, so each modulation shifts from
    /// the previous key.
    /// </summary>
    private int m_keyNumber;

    /// <summary>
    /// Per-tick scratch lists filled by GetEvents; they are created in PrepareUIProperties, so
    /// GetEvents cannot run before it.
    /// </summary>
    private List<ConcreteNote> m_noteOnList;
    private List<ConcreteNote> m_noteOffList;
		
    private List<Track> m_tracks = new List<Track>();
		
    private string m_suite;
    private bool m_isManual;

    /// <summary>
    /// m_currentBeat is the 0-based beat in the measure, m_majorTicks the major tick in the
    /// measure, and m_majorTicksPhrase the major tick since the current progression started;
    /// ProcessTicks advances all three.
    /// </summary>
    private int m_currentBeat;
    private int m_majorTicks;
    private int m_majorTicksPhrase;
		
		private int m_bpm;
		/// <summary>
		/// Index of the current progression in CurrentComposition.Progressions.
		/// </summary>
		private int m_progressionCtr;
    private int m_oldProgressionID;
    private string m_oldChord;

    private double m_tempo;

    private bool m_metronome;
    private bool m_crash;
    private bool m_paused;
    private bool m_currentNoteIsPlaying;

		private static MidiProcessor m_processor;

		/// <summary>
		/// Batch of VST events sent to the processor once per handled tick, then cleared.
		/// </summary>
		private VstEventCollection m_events;
		private VstEventCollection m_eventsTmp;

		private TempoChangeBuilder m_tempoChanger;

		/// <summary>
		/// History of loaded compositions, used by LoadComposition to avoid repeats and to step
		/// back.
		/// </summary>
		private List<Composition> m_alreadyPlayed;

		private List<ConcreteNote> m_notes;

    private ConcreteNote m_currentDisplayNote;

		private Composition m_currentComposition;

		private XmlDocument m_document;
		private XmlNode m_root;
		private XmlNodeList m_compositionList;

		/// <summary>
		/// Positional IDs 1 to n, one per Composition element.
		/// </summary>
		private byte[] m_compositionIDs;

		#endregion

		#region Public Methods

		/// <summary>
		/// Raised once the preload thread has loaded and prepared the first composition.
		/// </summary>
		public EventHandler Loaded;

		/// <summary>
		/// Loads the composition list and suite name, sets the clock to PPQN and subscribes
		/// Clock_Tick, then preloads the first composition on a background thread. The clock is not
		/// started here, and Start must come after Loaded, since Clock_Tick needs the note lists
		/// PrepareUIProperties creates.
		/// </summary>
		public Session(IVstMidiProcessor midiProcessor, bool metronome)
		{
			Metronome = metronome;

			m_processor = (MidiProcessor)midiProcessor;
			m_events = new VstEventCollection();
			m_eventsTmp = new VstEventCollection();

      m_document = new XmlDocument();

      m_document.LoadXml(Properties.Resources.Composition);

      m_root = m_document.SelectSingleNode("/Compositions");

      m_compositionList = m_root.SelectNodes("Composition");

      m_compositionIDs = new byte[m_compositionList.Count];

      // Example: three Composition elements give IDs 1, 2 and 3; LoadComposition maps an ID back
      // to Item(id - 1).
      for (int i = 0; i <= m_compositionList.Count-1; i++)
        m_compositionIDs[i] = (byte)(i + 1);

      Suite = m_root.Attributes.GetNamedItem(SuitePropertyName).InnerText;

      // The full MIDI note range, 0 to 127, which the preload passes back into LoadComposition.
      LowNote = 0;
      HighNote = 127;

			RndGenerator = new Random();

			Clock = new MidiInternalClock();
			Clock.Ppqn = PPQN;

			m_tempoChanger = new TempoChangeBuilder();

			Clock.Tick += new EventHandler(Clock_Tick);

			OctaveVariance = 1;

			m_alreadyPlayed = new List<Composition>();

      DrumPhrase.LoadRhythms();

      // Preload
      m_workerThread = new Thread(() =>
      {
        LoadComposition(HighNote, LowNote);

        // PrepareUIProperties needs the composition just loaded; Loaded is then raised on the
        // dispatcher only if some PropertyChanged handler is attached at that moment.
        PrepareUIProperties();

        // signal UI update
        if (this.PropertyChanged != null)
          System.Windows.Threading.SmartDispatcher.BeginInvoke(
            () => Loaded(this, null));
      });

      // A background thread cannot keep the process alive; Stop aborts it if it is still running.
      m_workerThread.IsBackground = true;
      m_workerThread.Start();
		}

		/// <summary>
		/// Loads one composition synchronously, with no tick subscription and no UI preparation.
		/// SetTempo reads Tempo, which reads the static processor, so a Session built with the
		/// other constructor must already have set it.
		/// </summary>
		public Session(int highNote, int lowNote)
		{
			RndGenerator = new Random();
			Clock = new MidiInternalClock();
			SetTempo();

			// LoadComposition draws from the suite and keeps the history, as in the other
			// constructor.
			m_document = new XmlDocument();
			m_document.LoadXml(Properties.Resources.Composition);
			m_compositionList = m_document.SelectNodes("/Compositions/Composition");
			// The same IDs 1 to n that the other constructor builds with its loop.
			m_compositionIDs = Enumerable.Range(1, m_compositionList.Count).Select(id => (byte)id).ToArray();
			m_alreadyPlayed = new List<Composition>();

			LoadComposition(highNote, lowNote);
		}

		/// <summary>
		/// Runs on every clock pulse but acts only on every TickNumber-th one, a major tick. For
		/// example, a PPQN of 96 and a SessionResolution of 4 give TickNumber 24, so pulses 0, 24
		/// and 48 are handled. GetEvents reads the counters before ProcessTicks advances them, so
		/// queued events match the current position.
		/// </summary>
		private void Clock_Tick(object sender, EventArgs e)
		{
			// get the incoming events
			if (CurrentComposition != null
                && (Clock.Ticks == 0 || Clock.Ticks % TickNumber == 0))
			{
				// Look for events
				try
				{
					// If either call throws one of the caught types, the rest of that step is
					// skipped, but events already queued are still sent below.
					GetEvents();

					// process the beats and major ticks
					ProcessTicks();
				}
				catch (InvalidOperationException)
				{
					// do nothing
				}
				catch (ArgumentOutOfRangeException)
				{
					// component is missing
					// do nothing
				}

				// notify the UI of significant events
				NotifyUI();

				// process the events
				m_processor.Process(m_events);

				// clear it
				m_events.Clear();
			}
		}

		#endregion

    public event PropertyChangedEventHandler PropertyChanged;

		#region Public Properties

    [Bindable(true)]
		public string Suite
		{
			get { return m_suite; }
			set { m_suite = value; }
		}

		/// <summary>
		/// Unlike MovementName, this has no null check and needs a loaded composition.
		/// </summary>
		public string Movement
		{
			get { return CurrentComposition.Name; }
		}

		public bool IsManual
		{
			get { return m_isManual; }
			set { m_isManual = value; }
		}

    /// <summary>
    /// Shown 1-based; the setter ignores its value.
    /// </summary>
    [Bindable(true)]
		public int CurrentBeat
		{
			get { return m_currentBeat + 1; }
			set {}
		}

		public int CurrentMeasure
		{
			get { return CurrentComposition.CurrentProgression.CurrentMeasure; }
		}

    /// <summary>
    /// 1-based for display, or 0 when no composition is loaded.
    /// </summary>
    [Bindable(true)]
    public int CurrentMeasureDisplayNum
    {
      get 
      {
        if (CurrentComposition != null)
          return CurrentComposition.CurrentProgression.CurrentMeasure + 1; 
        else
          return 0;
      }
      set {}
    }

		/// <summary>
		/// Static note bounds; each LoadComposition call overwrites them with its arguments.
		/// </summary>
		public static int LowNote { get; set; }

		public static int HighNote { get; set; }

		/// <summary>
		/// Example: a numerator of 3 and a SessionResolution of 4 give 12 major ticks per measure.
		/// </summary>
		public int MajorTicksInMeasure
		{
			get { return CurrentComposition.CurrentProgression.Numerator * SessionResolution; }
		}

    /// <summary>
    /// Integer division, so any remainder of PPQN / SessionResolution is dropped.
    /// </summary>
    public int TickNumber
		{
			get { return PPQN/SessionResolution; }
		}

		/// <summary>
		/// Example: 12 major ticks per measure over 8 measures gives 96.
		/// </summary>
		public int MajorTicksInPhrase
		{
			get { return MajorTicksInMeasure * CurrentComposition.CurrentProgression.TotalMeasures; }
		}

    [Bindable(true)]
		public int BPM
		{
      get { return m_bpm; }
			set
			{
        m_bpm = value;
        NotifyPropertyChanged("BPM");
      }
		}

    /// <summary>
    /// Example: HomeOctave 0 and OctaveVariance 1 give -1.
    /// </summary>
    public static int LowOctave
    {
      get { return (int)HomeOctave - OctaveVariance; }
    }

    [Bindable(true)]
    public string CurrentKey
    {
      get 
      { 
        return CurrentComposition.CurrentProgression.Key.ToString(); 
      }
      set {}
    }

    [Bindable(true)]
    public string TimeSignature
    {
      get 
      { 
        // The denominator is fixed at 4; only the numerator comes from the progression.
        if (CurrentComposition != null)
          return String.Format("{0}/{1}", CurrentComposition.CurrentProgression.Numerator, 4); 
        else
          return String.Empty;
      }
      set {}
    }
		
    [Bindable(true)]
    public string ScaleDegrees
    {
      get { return CurrentComposition.CurrentProgression.ScaleDegrees; }
      set {}
    }
		
    [Bindable(true)]
    public int PhraseLength
    {
      get { return CurrentComposition.CurrentProgression.TotalMeasures; }
      set {}
    }

    [Bindable(true)]
    public string MovementName
    {
      get { 
        if (CurrentComposition != null)
          return CurrentComposition.Name; 
        else
          return String.Empty;
      }
      set { }
    }
    [Bindable(true)]
    public string RhythmName
    {
      get { return CurrentComposition.CurrentProgression.DrumPhrase.PhraseRhythm.RhythmName; }
    }

    [Bindable(true)]
    public double Tempo
    {
      // Reading Tempo pulls the host tempo from the processor and, when it differs from the cached
      // value, pushes it to the clock through SetTempo. NotifyUI names Tempo on every handled
      // tick, so a UI bound to it rereads it each tick.
      get
      {
        // auto recalc the BPM
        if (m_tempo != m_processor.Tempo)
        {
          // Assigned before SetTempo, whose own read of Tempo then finds the values equal and does
          // not recurse.
          m_tempo = m_processor.Tempo;
          SetTempo();
        }

        return m_tempo; 
      }
      set { }
    }

    [Bindable(true)]
    public bool Metronome
    {
      get { return m_metronome; }
      set
      {
        m_metronome = value;
        NotifyPropertyChanged("Metronome");
      }
    }

    [Bindable(true)]
    public bool Crash
    {
      get { return m_crash; }
      set
      {
        m_crash = value;
        NotifyPropertyChanged("Crash");
      }
    }

    [Bindable(true)]
    public List<ConcreteNote> Notes
    {
      get { return m_notes; }
      set {}
    }

    /// <summary>
    /// Each per-type getter filters Notes into a new list on every read.
    /// </summary>
    [Bindable(true)]
    public List<ConcreteNote> DrumNotes
    {
      get { return Notes.Where(n => n.Type == Note.NoteType.Drum).ToList(); }
      set {}
    }

    [Bindable(true)]
    public List<ConcreteNote> BassNotes
    {
      get { return Notes.Where(n => n.Type == Note.NoteType.Bass).ToList(); }
      set {}
    }

    [Bindable(true)]
    public List<ConcreteNote> LeadNotes
    {
      get { return Notes.Where(n => n.Type == Note.NoteType.Lead).ToList(); }
      set {}
    }

    [Bindable(true)]
    public List<ConcreteNote> RhythmNotes
    {
      get { return Notes.Where(n => n.Type == Note.NoteType.Rhythm).ToList(); }
      set {}
    }

    [Bindable(true)]
    public List<ConcreteNote> ArpNotes
    {
      get { return Notes.Where(n => n.Type == Note.NoteType.Arpeggio).ToList(); }
      set {}
    }

    [Bindable(true)]
    public List<ConcreteNote> UtilityNotes
    {
      get { return Notes.Where(n => n.Type == Note.NoteType.Utility).ToList(); }
      set {}
    }

    [Bindable(true)]
    public string CurrentChord
    {
      get
      {
        // Chords are keyed by beat position within the progression: m_currentBeat plus the
        // composition's numerator times the current measure, and the chord with the largest key
        // not above it is shown. Example: numerator 4, measure 2 and beat 1 give 9, so with chords
        // at 0, 8 and 12 the chord at 8 is shown. First throws InvalidOperationException if no key
        // is at or below the position.
        string chord = CurrentComposition.CurrentProgression.Chords
                                         .Where(c => c.Key <= m_currentBeat + CurrentComposition.Numerator * CurrentMeasure)
                                         .OrderByDescending(c => c.Key)
                                         .First().Value.DisplayName;

        if (chord != m_oldChord)
          m_oldChord = chord;

        return m_oldChord;
      }
      set { }
    }

		public Composition CurrentComposition
		{
			get { return m_currentComposition; }
			private set { m_currentComposition = value; }
		}

    /// <summary>
    /// Exceptions from storing the note or queuing the notification are swallowed.
    /// </summary>
    [Bindable(true)]
    public ConcreteNote CurrentDisplayNote
    {
      get { return m_currentDisplayNote; }
      set
      {
        try
        {
          m_currentDisplayNote = value;
          NotifyPropertyChanged(CurrentDisplayNotePropertyName);
        }
        catch (Exception)
        {}
      }
    }

    public bool CurrentNoteIsPlaying
    {
      get { return m_currentNoteIsPlaying; }
      set
      {
        if (this.CurrentDisplayNote != null)
        {
          // Logs the position within the measure in units of the display note's
          // MajorTickMultiplier, the same value GetEvents compares with Location.
          System.Diagnostics.Debug.WriteLine(string.Format(
              "Location: {0} | Measure {1}",
              (double)m_majorTicksPhrase % MajorTicksInMeasure / this.CurrentDisplayNote.MajorTickMultiplier,
              CurrentMeasure));
        }

        m_currentNoteIsPlaying = value;
        NotifyPropertyChanged(CurrentNoteIsPlayingPropertyName);
      }
    }

		/// <summary>
		/// Counts LoadComposition calls.
		/// </summary>
		public int Iteration
		{
			get { return m_iteration; }
			set { m_iteration = value; }
		}

		#region Private Methods

		/// <summary>
		/// Gathers the notes of the current progression that start or end on the current major tick
		/// and queues their MIDI events in m_events. Location and OffLocation count within the
		/// note's Measure in units of its MajorTickMultiplier, so the tick is divided by that
		/// before the exact comparison. Example: with a multiplier of 2, local tick 6 matches
		/// Location 3, while tick 5 matches only a Location of 2.5.
		/// </summary>
		private void GetEvents()
		{
			// The scratch lists are reused on every tick.
			m_noteOnList.Clear();
			m_noteOffList.Clear();
			
			// Logic to add in note-ons
      m_noteOnList.AddRange(CurrentComposition.CurrentProgression.Notes.Where(n => n.Location == 0 && n.Measure == 0 && n.Location == m_majorTicksPhrase));
			
			// The set above matches only the first tick of the progression, since Location must
			// equal both 0 and m_majorTicksPhrase. This set covers the rest of measure 0, where
			// the phrase count equals the measure-local count.
			m_noteOnList.AddRange(CurrentComposition.CurrentProgression.Notes.Where(
				n => CurrentMeasure == 0 && m_majorTicks > 0 && n.Location == (double)m_majorTicksPhrase/n.MajorTickMultiplier && n.Measure == CurrentMeasure));

			// From measure 1 on, the remainder modulo MajorTicksInMeasure gives the tick within
			// the measure. Example: with 16 ticks per measure, phrase tick 37 is local tick 5 of
			// measure 2.
			m_noteOnList.AddRange(CurrentComposition.CurrentProgression.Notes.Where(
				n => CurrentMeasure > 0 && n.Location == (double)m_majorTicksPhrase%MajorTicksInMeasure/n.MajorTickMultiplier && n.Measure == CurrentMeasure));

      // Drum hits never mark the display note as playing.
      if (CurrentDisplayNote != null)
      {
        if (m_noteOnList
              .Where(n => CurrentDisplayNote.MessageOnID == n.MessageOnID
                          && CurrentDisplayNote.NoteID == n.NoteID
                          && n.Type != Note.NoteType.Drum)
              .Any())
          CurrentNoteIsPlaying = true;
      }

			// Logic to add in note-offs
			m_noteOffList.AddRange(CurrentComposition.CurrentProgression.Notes.Where(
				n => CurrentMeasure == 0 && n.OffLocation == 0 && n.OffMeasure == 0 && n.OffLocation == m_majorTicks && n.Type != Note.NoteType.Drum));
			
			// Drum notes are left out of every note-off set, so no drum note-offs are sent here.
			// The set above matches only at tick 0 of measure 0. This one compares the unreduced
			// phrase count, which equals the local count only in measure 0.
			m_noteOffList.AddRange(CurrentComposition.CurrentProgression.Notes.Where(
        n => m_majorTicks > 0 && (n.OffLocation == (double)m_majorTicksPhrase/n.MajorTickMultiplier && n.OffMeasure == CurrentMeasure && n.Type != Note.NoteType.Drum)));
			
			m_noteOffList.AddRange(CurrentComposition.CurrentProgression.Notes.Where(
        n => CurrentMeasure > 0 && n.OffLocation == (double)m_majorTicksPhrase % MajorTicksInMeasure/ n.MajorTickMultiplier && n.OffMeasure == CurrentMeasure && n.Type != Note.NoteType.Drum));

      // The display note stops playing when its own note-off arrives on this tick.
      if (CurrentDisplayNote != null)
      {
        if (m_noteOffList
              .Where(n => CurrentDisplayNote.MessageOffID == n.MessageOffID
                          && CurrentDisplayNote.NoteID == n.NoteID)
              .Any())
          CurrentNoteIsPlaying = false;
      }

      // Add 'em to the collections, prioritizing NoteOffs over NoteOns
      m_events.AddRange(m_noteOffList.Select(n => n.NoteOffEvent).AsEnumerable());
      // A note that both starts and ends on this tick is sent only its note-off. Offs are queued
      // ahead of ons, so within one batch a release comes before a new strike.
      m_events.AddRange(m_noteOnList.Where(n => !m_noteOffList.Contains(n)).Select(n => n.NoteOnEvent).AsEnumerable());
		}

		/// <summary>
		/// Advances the counters by one major tick. The outer test fires on the last major tick of
		/// each beat, which for a SessionResolution of 4 is m_majorTicks 3, 7, 11 and so on. At the
		/// end of a measure the measure advances, or at the end of the progression the progression
		/// does, and m_majorTicks and m_currentBeat return to 0. Otherwise only the beat advances.
		/// </summary>
		private void ProcessTicks()
		{
			// check for major ticks
			if(m_majorTicks == (SessionResolution) - 1  // we've reached the last tick in the beat
				|| m_majorTicks % SessionResolution == (SessionResolution) - 1) // we're on a conceptual major tick (determined by the current beat subdivision (SessionResolution)
			{
        // Example: with 16 major ticks per measure, the measure ends at m_majorTicks 15.
        if (m_majorTicks == MajorTicksInMeasure - 1)
        {
          // The last measure of the progression; melody, bass and rhythm are silenced before
          // switching.
          if (CurrentComposition.CurrentProgression.CurrentMeasure == (CurrentComposition.CurrentProgression.TotalMeasures - 1))
          {
            //Send a kill order
            m_events.AddRange(new VstEventCollection()
									{ConcreteNote.MelodyOffEvent, ConcreteNote.BassOffEvent, ConcreteNote.RhythmOffEvent});

            // Saved before switching so the ID comparison below can tell whether the phrase
            // properties and note lists need refreshing.
            m_oldProgressionID = CurrentComposition.CurrentProgression.ProgressionID;

            // The last progression has ended: stop the clock, load another composition and resume
            // after three seconds. Thread.Sleep blocks the thread that raised Tick for that time.
            if (m_progressionCtr == CurrentComposition.Progressions.Count - 1 && !HoldPhrase)
            {
              Clock.Stop();

              // Let's scroll the to top of the page
              m_events.Add(new VstMidiEvent(0, 0, 0,
                ConcreteNote.ScrollDownEvent.Data,
                0, 0));
              // Sent now because m_events is cleared below, before Clock_Tick makes its own
              // Process call.
              m_processor.Process(m_events);

              // then load up a new piece and go
              LoadComposition(HighNote, LowNote);
              
              m_events.Clear();
              Thread.Sleep(3000);
              
              Clock.Continue();
              
              m_progressionCtr = 0;
              CurrentComposition.CurrentProgression =
                CurrentComposition.Progressions[m_progressionCtr];

              NotifyPropertyChanged(MovementNamePropertyName);
              NotifyPropertyChanged(CurrentKeyPropertyName);
            }
            else if (!HoldPhrase)
              CurrentComposition.CurrentProgression =
                CurrentComposition.Progressions[m_progressionCtr += 1];

            // Reached whether the progression advanced, a new composition loaded, or HoldPhrase
            // kept the same progression, which then replays from measure 0.
            m_majorTicksPhrase = 0;
            CurrentComposition.CurrentProgression.CurrentMeasure = 0;

            // If the key/time has changed, the phrase will
            // have changed, so do the phrase stuff.
            if(CurrentComposition.CurrentProgression.ProgressionID != m_oldProgressionID)
            {
              NotifyPropertyChanged(PhraseLengthPropertyName);
              NotifyPropertyChanged(TimeSignaturePropertyName);
              NotifyPropertyChanged(ScaleDegreesPropertyName);
              NotifyPropertyChanged(CurrentKeyPropertyName);

              ChangeNoteLists();
            }
          }
          else
          {
            // Mid-progression end of a measure; the phrase count still advances by one, as on
            // every other major tick.
            CurrentComposition.CurrentProgression.CurrentMeasure += 1;
            m_majorTicksPhrase += 1;
          }

          // reset the major tick field
          m_majorTicks = 0;

          // reset the current beat, start over
          m_currentBeat = 0;

        }
        else
        {
          // A beat boundary inside the measure.
          m_currentBeat += 1;

          // advance the major tick field
          m_majorTicks += 1;

          // advance the number of major ticks in the phrase as well
          m_majorTicksPhrase += 1;
        }

        // The chord can change only at a beat boundary, so it is renotified only here.
        NotifyPropertyChanged(CurrentChordPropertyName);
      }
			else
      {
				m_majorTicks += 1;
				m_majorTicksPhrase += 1;
			}
		}
		
    /// <summary>
    /// Converts the BPM from Tempo into microseconds per quarter note for the clock; for example
    /// 120 gives 60 / 120 * 1,000,000 = 500,000.
    /// </summary>
    public void SetTempo()
		{
      //Convert to microsends per Quarter Note
      double newTempo = 60.0/Tempo*1000000;

			Clock.Tempo = (int)newTempo;
		}
		
    /// <summary>
    /// With no argument, picks a random key in the band of the current mode. With a comma-separated
    /// modulation list, shifts the previous key number step by step, so calls within one
    /// composition accumulate. Entries are matched exactly, without trimming, and unknown entries
    /// are ignored. Either way the result is built and set as CircleOfFifths' current key.
    /// </summary>
    public CircleOfFifths.Key SetKey(string mod = null)
		{
			m_KeySignatureBuilder = new KeySignatureBuilder();

			if(mod == null)
			{
				// otherwise, randomize the key
				// bundled in with ModeName
				switch (CircleOfFifths.CurrentModeName)
				{
					case CircleOfFifths.ModeName.Ionian :
					{
						// Each mode owns a band of key numbers: Aeolian 0–11, Ionian 12–23,
						// harmonic minor 24–35. Random.Next excludes its upper bound, so each
						// bound is one past the band's top. An unmatched mode leaves m_keyNumber
						// unchanged.
						m_keyNumber = RndGenerator.Next(12, 24);
						break;
					}
					case CircleOfFifths.ModeName.Aeolian :
					{
						m_keyNumber = RndGenerator.Next(0, 12);
						break;
					}
					case CircleOfFifths.ModeName.HarmonicMinor :
					{
						m_keyNumber = RndGenerator.Next(24, 36);
						break;
					}
				}
			}
			else
			{
				// there is a modulation, add it
				string[] mods = mod.Split(',');

				foreach (string m in mods)
				{
					switch (m)
					{
						case "Subdominant" :
						{
							// Moves up one within the 12-key band, wrapping the top to the bottom:
							// 11 to 0, 23 to 12, 35 to 24.
							if(m_keyNumber == 11 || m_keyNumber == 23 || m_keyNumber == 35)
								m_keyNumber -= 11;
							else
								m_keyNumber += 1;
							break;
						}
						case "Dominant" :
						{
							// Moves down one within the band, wrapping 0 to 11, 12 to 23, 24 to
							// 35.
							if(m_keyNumber == 0 || m_keyNumber == 12 || m_keyNumber == 24)
								m_keyNumber += 11;
							else
								m_keyNumber -= 1;
							break;
						}
						case "RelativeMajor" :
						{
							// Shifts by a whole band, e.g. Aeolian 5 becomes Ionian 17.
							m_keyNumber = m_keyNumber + 12;
							break;
						}
						case "RelativeMinor" :
						{
							// The reverse shift, e.g. 17 becomes 5.
							m_keyNumber = m_keyNumber - 12;
							break;
						}
					}	
				}
			}

			m_KeySignatureBuilder.Key = (CircleOfFifths.Key)Enum.ToObject(typeof(CircleOfFifths.Key), m_keyNumber);
			m_KeySignatureBuilder.Build();
			CircleOfFifths.SetKey(m_KeySignatureBuilder.Key.ToString());

			return m_KeySignatureBuilder.Key;
		}

		/// <summary>
		/// Builds a Composition from one Composition element, makes it current and appends it to
		/// the history. The filter compares each played CompositionID attribute with positional
		/// IDs, so it relies on those attributes matching each element's 1-based position. Note
		/// bounds, mode, random key, numerator and progressions are set in that order.
		/// CurrentProgression is left to callers, which set it after this returns.
		/// </summary>
		public void LoadComposition(int highNote, int lowNote, bool oldComposition = false)
		{
			// If we've played all available pieces, reset the history to zero.
			if (m_alreadyPlayed.Count == m_compositionIDs.Count())
        m_alreadyPlayed.Clear();

      byte[] playedIDs = m_alreadyPlayed.Where(played => played != null).Select(played => played.CompositionID).ToArray();
      byte[] availableComps = m_compositionIDs.Where(id => !playedIDs.Contains(id)).ToArray();

      int selection = 0;

      if (!oldComposition)
      {
        int upperBound = availableComps.Count();
        // Example: with IDs 1 to 4 and 2 already played, availableComps is 1, 3, 4, and Next(3)
        // picks one of them by index.
        selection = availableComps[RndGenerator.Next(upperBound)];
      }
      else
        // The last entry of the history is the composition that plays, so the one before it is
        // reloaded. With none, the indexer throws ArgumentOutOfRangeException, which
        // PreviousButton_Click catches, before the current composition changes.
        selection = m_alreadyPlayed[m_alreadyPlayed.Count - 2].CompositionID;
      
			// Item is 0-based and IDs are 1-based.
			XmlNode comp = m_compositionList.Item(selection - 1);

			Composition c = new Composition();
			
			HighNote = highNote;
			LowNote = lowNote;

			c.CompositionID = Convert.ToByte(comp.Attributes.GetNamedItem("CompositionID").InnerText);
			c.Name = comp.Attributes.GetNamedItem("Name").InnerText;
			c.Mode = comp.Attributes.GetNamedItem("Mode").InnerText;

			// The mode attribute is matched by exact text, including the spelling Aolian. Any
			// other value leaves the previous mode in place, and SetKey then draws from that
			// mode's band.
			switch (c.Mode)
			{
				case "Ionian" :
				{
					CircleOfFifths.CurrentModeName = CircleOfFifths.ModeName.Ionian;
					break;
				}
				case "Aolian" :
				{
					CircleOfFifths.CurrentModeName = CircleOfFifths.ModeName.Aeolian;
					break;
				}
				case "Harmonic Minor" :
				{
					CircleOfFifths.CurrentModeName = CircleOfFifths.ModeName.HarmonicMinor;
					break;
				}
			}

      // Needs the mode set above, since SetKey draws its key band from it.
      c.KeySignature = SetKey();

			// The numerator defaults to 4 when the attribute is absent.
			if (comp.Attributes.GetNamedItem("Numerator") != null)
        c.Numerator = Convert.ToByte(comp.Attributes.GetNamedItem("Numerator").InnerText);
			else
        c.Numerator = 4;

			XmlNodeList progressionNodeList = comp.SelectNodes("Progression");

			foreach (XmlNode progressionNode in progressionNodeList)
			{
				string modulateTo = null;

				if (progressionNode.Attributes.GetNamedItem("Modulation") != null)
					modulateTo = progressionNode.Attributes.GetNamedItem("Modulation").InnerText;
				
				if(progressionNode != null)
				{
					byte progID;

					// Progression text must parse as a byte; otherwise loading stops with an
					// exception after earlier progressions were added to c but before c becomes
					// current.
					if (Byte.TryParse(progressionNode.InnerText, out progID))
					{
						// The modulation is applied before LoadProgression. Shifts carry over to
						// later progressions, and KeySignature ends as the last key set.
						if(!string.IsNullOrEmpty(modulateTo))
							c.KeySignature = SetKey(modulateTo);
						
						c.LoadProgression(progressionNode);
					}
					else
						throw new Exception("No ProgressionID found!");
				}
			}
			
			// store the composition
			m_currentComposition = c;

			// store a list to prevent repetition
			m_alreadyPlayed.Add(c);

			m_iteration++;
		}

		/// <summary>
		/// Readies the first progression for playback and the UI: it selects progression 0 at
		/// measure 0, creates the per-tick note lists, points Notes at the progression's notes and
		/// sends the notifications.
		/// </summary>
		private void PrepareUIProperties()
		{
			CurrentComposition.CurrentProgression = CurrentComposition.Progressions[0];
			CurrentComposition.CurrentProgression.CurrentMeasure = 0;
      
      Crash = true;

      m_notes = new List<ConcreteNote>();
      m_noteOnList = new List<ConcreteNote>();
      m_noteOffList = new List<ConcreteNote>();

      CurrentDisplayNote = (ConcreteNote)m_notefactory.GetNote();

      m_notes = CurrentComposition.CurrentProgression.Notes;

      ChangeNoteLists();

      NotifyPropertyChanged(SuitePropertyName);
      NotifyPropertyChanged(MovementNamePropertyName);

      NotifyUI();
		}

		/// <summary>
		/// Raises PropertyChanged through SmartDispatcher.BeginInvoke, so the handler may run after
		/// this returns. An InvalidOperationException from queuing is written to debug output.
		/// </summary>
		private void NotifyPropertyChanged(string propertyName)
		{
			try
			{
				if(this.PropertyChanged != null)
          System.Windows.Threading.SmartDispatcher.BeginInvoke(
            () => this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName)));
			}
			catch (InvalidOperationException invalidException)
			{
        System.Diagnostics.Debug.WriteLine(
          "Exception: " + invalidException.Message);
			}
		}
		
    /// <summary>
    /// Beat, measure and tempo are renotified on every handled tick.
    /// </summary>
    private void NotifyUI()
		{
			// Refresh the whole UI
			NotifyPropertyChanged(CurrentBeatPropertyName);
			NotifyPropertyChanged(CurrentMeasurePropertyName);
			NotifyPropertyChanged(TempoPropertyName);
		}

		/// <summary>
		/// Points Notes at the current progression's notes, clears the display note and its playing
		/// flag, and renotifies each per-type note list so bound views reread them.
		/// </summary>
		private void ChangeNoteLists()
		{
			m_notes = CurrentComposition.CurrentProgression.Notes;

      CurrentDisplayNote = null;
      CurrentNoteIsPlaying = false;

			NotifyPropertyChanged(DrumNotesPropertyName);
			NotifyPropertyChanged(BassNotesPropertyName);
			NotifyPropertyChanged(RhythmNotesPropertyName);
			NotifyPropertyChanged(LeadNotesPropertyName);
			NotifyPropertyChanged(ArpNotesPropertyName);
			NotifyPropertyChanged(UtilityNotesPropertyName);
      NotifyPropertyChanged(CurrentDisplayNotePropertyName);
      NotifyPropertyChanged(CurrentNoteIsPlayingPropertyName);

      NotifyPropertyChanged(RhythmNamePropertyName);
		}

		/// <summary>
		/// Starts the shared clock; pulses reach Clock_Tick only while this session is subscribed.
		/// </summary>
		public void Start()
		{
      Clock.Start();
		}

		/// <summary>
		/// Halts playback and clears session state. It aborts the preload thread if it is still
		/// running, removes this session's Tick handler and stops the clock at tick 0. It then
		/// sends melody, bass and rhythm all-off events and clears the notes, composition and
		/// counters. Start alone does not resubscribe Clock_Tick.
		/// </summary>
		public void Stop()
		{
			// kill the preload thread
			if(m_workerThread != null && m_workerThread.IsAlive)
			{
				try
				{
					m_workerThread.Abort();
					m_workerThread = null;
				}
				catch (ThreadAbortException threadEx)
				{
          System.Diagnostics.Debug.WriteLine(threadEx.Message);
				}
			}

			// A new delegate on the same method and target compares equal, so this removes the
			// subscription made in the constructor.
			Clock.Tick -= new EventHandler(Clock_Tick);

			Clock.Stop();
			Clock.SetTicks(0);
			
			m_events.Clear();
			
			m_events.AddRange(new VstEventCollection()
				{ConcreteNote.MelodyOffEvent, ConcreteNote.BassOffEvent, ConcreteNote.RhythmOffEvent});
			
			m_processor.Process(m_events);
		
			m_events.Clear();

			// Notes is null until PrepareUIProperties has run.
			Notes.Clear();
			CurrentComposition = null;

			m_currentBeat = 0;
			m_majorTicks = 0;
			m_majorTicksPhrase = 0;

			CircleOfFifths.Chords = null;
		}

		/// <summary>
		/// Sends the all-off events through the static processor, so a Session built with the
		/// processor constructor must exist first.
		/// </summary>
		public static void Kill()
		{
			m_processor.Process(new VstEventCollection()
				{ConcreteNote.MelodyOffEvent, ConcreteNote.BassOffEvent, ConcreteNote.RhythmOffEvent});
		}

    /// <summary>
    /// A move of 1 draws a new random composition; any other value reloads the one before the
    /// current in the history. Either way playback restarts at the first progression and measure 0,
    /// and the phrase properties and note lists are renotified; beat and tick counters keep their
    /// values.
    /// </summary>
    public void ChangeComposition(int move)
    {
      m_events.Clear();

			// up the piece
			if(move == 1)
				LoadComposition(HighNote, LowNote);
			// down the piece
			else
				LoadComposition(HighNote, LowNote, true);
      
      CurrentComposition.CurrentProgression = CurrentComposition.Progressions[m_progressionCtr = 0];
      CurrentComposition.CurrentProgression.CurrentMeasure = 0;

      NotifyPropertyChanged(MovementNamePropertyName);
      NotifyPropertyChanged(CurrentKeyPropertyName);
      NotifyPropertyChanged(PhraseLengthPropertyName);
      NotifyPropertyChanged(TimeSignaturePropertyName);
      NotifyPropertyChanged(ScaleDegreesPropertyName);

      ChangeNoteLists();
    }

    /// <summary>
    /// Switches by an offset from the current progression, e.g. -1 to the previous. Only the
    /// measure is reset; beat and tick counters keep their values.
    /// </summary>
    public void ChangeProgression(int move)
    {
      m_events.Clear();

			// m_progressionCtr + move must be a valid index, or the indexer throws before the counter
			// moves.
			CurrentComposition.CurrentProgression = CurrentComposition.Progressions[m_progressionCtr + move];
			m_progressionCtr += move;
      CurrentComposition.CurrentProgression.CurrentMeasure = 0;

      NotifyPropertyChanged(MovementNamePropertyName);
      NotifyPropertyChanged(CurrentKeyPropertyName);
      NotifyPropertyChanged(PhraseLengthPropertyName);
      NotifyPropertyChanged(TimeSignaturePropertyName);
      NotifyPropertyChanged(ScaleDegreesPropertyName);

      ChangeNoteLists();
    }

		/// <summary>
		/// Marks the session manual, stops the clock, resets the beat and tick counters and starts
		/// the clock again. With restart, it loads a new composition, chooses a random progression
		/// and regenerates that progression's drum, bass, rhythm and melody phrases through the
		/// phrase factory.
		/// </summary>
		public void ReTrigger(bool restart)
		{
			// Start clock over
			IsManual = true;

			Clock.Stop();

			m_events.Clear();

			// Start the phrase clock back over.
			m_currentBeat = 0;
			m_majorTicks = 0;
			m_majorTicksPhrase = 0;

			if (restart)
			{
        LoadComposition(HighNote, LowNote);

        // Next(Count) yields an index from 0 to Count - 1, which is stored in m_progressionCtr as
        // well.
        CurrentComposition.CurrentProgression =
          CurrentComposition.Progressions[m_progressionCtr = RndGenerator.Next(CurrentComposition.Progressions.Count)];

			  CurrentComposition.CurrentProgression.DrumPhrase =
          (DrumPhrase)m_phraseFactory.GetPhrase(PhraseFactory.PhraseType.Drum, CurrentComposition.CurrentProgression, null);

				CurrentComposition.CurrentProgression.BassPhrase =
          (BassPhrase)m_phraseFactory.GetPhrase(PhraseFactory.PhraseType.Bass, CurrentComposition.CurrentProgression, null);

				CurrentComposition.CurrentProgression.RhythmPhrase =
          (RhythmPhrase)m_phraseFactory.GetPhrase(PhraseFactory.PhraseType.Rhythm, CurrentComposition.CurrentProgression, null);

				CurrentComposition.CurrentProgression.MelodyPhrase =
          (MelodyPhrase)m_phraseFactory.GetPhrase(PhraseFactory.PhraseType.Melody, CurrentComposition.CurrentProgression, null);
      }
			
      Clock.Start();
		}
		#endregion
	}
	#endregion
}
