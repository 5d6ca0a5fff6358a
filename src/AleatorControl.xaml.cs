/*
 * Shows transport buttons and a note display for a MIDI plug-in and drives a Session that is
 * created when Play is pressed and dropped on Stop. AddSessionBindings creates the session. The
 * session's Loaded event then builds the XAML content and binds it to the session, and its
 * PropertyChanged events recolour the note fields. ToggleButtons lets the caller start or stop
 * playback and lock or unlock the buttons.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Diagnostics;
using Jacobi.Vst.Framework;
using System.Windows.Threading;

namespace Aleator
{
	public partial class AleatorControl : UserControl
	{
		private Aleator.Core.Session m_session;
		private IVstMidiProcessor m_pluginProcessor;
		public Aleator.Core.ConcreteNote CurrentNote;

		public AleatorControl()
		{
			// InitializeComponent is not called here; the visual content is built in
			// Session_Loaded once a session exists.
			SmartDispatcher.Initialize(Dispatcher.CurrentDispatcher);
		}

		// turns the buttons on or off
		public void ToggleButtons(int on)
		{
			bool display = false;

			// A value of 2 starts playback and disables all seven buttons; any other value stops
			// playback and enables them.
			if (on == 2)
				PlayButton_Click(this, null);
			else
			{
				StopButton_Click(this, null);
				display = true;
			}

			SmartDispatcher.BeginInvoke(
				new Action(delegate
				{
					PreviousButton.IsEnabled = display;
					RewindButton.IsEnabled = display;
					PlayButton.IsEnabled = display;
					StopButton.IsEnabled = display;
					PauseButton.IsEnabled = display;
					FastForwardButton.IsEnabled = display;
					NextButton.IsEnabled = display;
				}));
		}

		private void Session_Loaded(object sender, EventArgs e)
		{
			// DO NOT DELETE THIS!!!
			InitializeComponent();
			// DataContext is set only after InitializeComponent has created _this, so the bindings
			// resolve against the session that raised Loaded.
			_this.DataContext = Session;
			_this.Unloaded += new RoutedEventHandler(Session_Unload);
		}

		// handles session's property change events defined in INotifyPropertyChanged interface
		// keeps the note display in sync with what's going on in the backend
		private void Session_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only the playing flag is handled, and only while a display note is set; the five
			// note fields turn red while it plays and white otherwise.
			if (e.PropertyName == "CurrentNoteIsPlaying" && Session.CurrentDisplayNote != null)
			{
				if (Session.CurrentNoteIsPlaying)
				{
					Debug.WriteLine("Changing note color to red");
					NoteText.Foreground = Brushes.Red;
					CurrentChordText.Foreground = Brushes.Red;
					IntervalText.Foreground = Brushes.Red;
					OctaveText.Foreground = Brushes.Red;
					LengthText.Foreground = Brushes.Red;
				}
				else
				{
					Debug.WriteLine("Changing note color to red");
					NoteText.Foreground = Brushes.White;
					CurrentChordText.Foreground = Brushes.White;
					IntervalText.Foreground = Brushes.White;
					OctaveText.Foreground = Brushes.White;
					LengthText.Foreground = Brushes.White;
				}
			}
		}

        public void ProcessIdle()
        {
            
        }

		# region AccessorMutators

		public IVstMidiProcessor PluginProcessor
		{
			get { return m_pluginProcessor; }
			set { m_pluginProcessor = value; }
		}

		public Aleator.Core.Session Session
		{
			get { return m_session; }
			set { m_session = value; }
		}

		# endregion

		// Adds the "live" binding
		public void AddSessionBindings()
		{
			// Each call makes a fresh Session around whatever PluginProcessor holds at that
			// moment.
			Session = new Aleator.Core.Session(PluginProcessor, true);
			Session.Loaded += new EventHandler(Session_Loaded);
			Session.PropertyChanged += new PropertyChangedEventHandler(Session_PropertyChanged);
		}

		// note comboboxes event handler
		private void NoteComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			ComboBox comboBox = (ComboBox)sender;
			if (comboBox.SelectedItem != null && Session != null)
				Session.CurrentDisplayNote = (Aleator.Core.ConcreteNote)comboBox.SelectedItem;
		}

		private void PlayButton_Click(object sender, RoutedEventArgs e)
		{
			if (Session != null)
			{
				// Clock is static on Session, so when it is already running, Play only releases a
				// phrase held by Pause.
				if (!Aleator.Core.Session.Clock.IsRunning)
					Session.Start();
				else
					Session.HoldPhrase = false;
			}
			else
			{
				// With no session, as after Stop, Play creates one and starts it.
				AddSessionBindings();
				Session.Start();
				Session.PropertyChanged += new PropertyChangedEventHandler(Session_PropertyChanged);
			}
		}

		private void StopButton_Click(object sender, RoutedEventArgs e)
		{
			// When no session instance exists, Stop falls back to the static Session.Kill.
			if (Session != null)
			{
				// A newly built delegate still removes the earlier one, because delegates for the
				// same method and target compare equal.
				Session.PropertyChanged -= new PropertyChangedEventHandler(Session_PropertyChanged);
				Session.Stop();

				Session = null;
			}
			else
				Aleator.Core.Session.Kill();
		}

		// After Stop there is no session until Play makes one, so Pause and the moves do nothing.
		private void PauseButton_Click(object sender, RoutedEventArgs e)
		{
			if (Session != null)
				Session.HoldPhrase = true;
		}

		private void PreviousButton_Click(object sender, RoutedEventArgs e)
		{
			// Stepping past either end is signalled by ArgumentOutOfRangeException, which these
			// four handlers turn into a message box.
			try
			{
				if (Session != null)
					Session.ChangeComposition(-1);
			}
			catch (ArgumentOutOfRangeException)
			{
				MessageBox.Show("Already at the end of the suite.");
			}
		}

		private void NextButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (Session != null)
					Session.ChangeComposition(1);
			}
			catch (ArgumentOutOfRangeException)
			{
				MessageBox.Show("Already at the end of the suite.");
			}
		}

		private void RewindButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (Session != null)
					Session.ChangeProgression(-1);
			}
			catch (ArgumentOutOfRangeException)
			{
				MessageBox.Show("Already at the start of the movement.");
			}
		}

		private void FastForwardButton_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (Session != null)
					Session.ChangeProgression(1);
			}
			catch (ArgumentOutOfRangeException)
			{
				MessageBox.Show("Already at the end of the movement.");
			}
		}

		/// <summary>
		/// Runs when the control is unloaded, stopping any session still held and clearing the
		/// reference.
		/// </summary>
		private void Session_Unload(object sender, EventArgs e)
		{
			if (Session != null)
			{
				// just in case
				Session.Stop();
				Session = null;
			}
		}
	}
}
