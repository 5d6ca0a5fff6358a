/*
 * Declares the abstract contract that each note type fills in: where it sits on the grid by
 * measure and location, its pitch by name, interval and octave, its duration, and its MIDI on and
 * off events. The class holds no logic of its own. Derived notes supply every abstract member, and
 * CompareTo makes notes comparable through IComparable.
 */
using System;
using System.ComponentModel;
using System.Media;
using Jacobi.Vst.Core;

namespace Aleator.Core
{
    public abstract class Note : IComparable
    {
        /// <summary>
        /// Each constant spells the name of a property declared below, so renaming that property
        /// leaves its constant stale.
        /// </summary>
        public const string NamePropertyName = "Name";
        public const string ChordIntervalPropertyName = "ChordInterval";
        public const string IntervalPropertyName = "Interval";
        public const string OctavePropertyName = "Octave";
        public const string ChordPropertyName = "Chord";
        public const string NoteInfoPropertyName = "NoteInfo";

        /// <summary>
        /// These are public fields, not abstract members, so derived classes inherit them as plain
        /// storage instead of supplying them.
        /// </summary>
        public Duration NoteLength;
        public VstMidiEvent NoteOnEvent;
        public VstMidiEvent NoteOffEvent;

        /// <summary>
        /// Members take implicit values from 0 upward, and the trailing numbers record them
        /// (Unspecified is 0, DottedHalf is 3). Inserting or reordering a member shifts every later
        /// value and any number stored from it.
        /// </summary>
        public enum Duration
        {
            Unspecified,
            DoubleWhole,
            Whole,
            DottedHalf,                             //3
            DoubleDottedHalf,                       //4
            DottedHalfBoundDottedEigth,             //5
            DottedHalfBoundSixteenth,               //6
            Half,                                   //7
            HalfBoundSixteenth,                     //8
            HalfBoundEigth,                         //9
            HalfBoundDottedQuater,                  //10
            HalfBoundDottedEigth,                   //11
            DottedQuarter,                          //12
            DoubleDottedQuarter,                    //13
            Quarter,                                //14
            QuarterBoundSixteenth,                  //15
            DottedEigth,                            //16
            Eigth,                                  //17
            DottedSixteenth,                        //18
            Sixteenth,                              //19
            Thirtysecond,                           //20
            Sixtyfourth                             //21
        }

        public enum NoteType
        {
            Drum,
            Bass,
            Lead,
            Rhythm,
            Arpeggio,
            Utility
        }

        public abstract int NoteID { get; set; }
        public abstract string Name { get; }
        public abstract string ChordInterval { get; set; }
        public abstract int Interval { get; }
        public abstract int Octave { get; }

        /// <summary>
        /// Bindable(true) marks this member, NoteInfo and DurationStr as data-binding targets for
        /// System.ComponentModel.
        /// </summary>
        [Bindable(true)]
        public abstract string OctaveStr { get; }
        public abstract int Resolution { get; }
        public abstract int Location { get; set; }
        public abstract int OffLocation { get; set; }
        public abstract int Measure { get; set; }
        public abstract int OffMeasure { get; set; }
        public abstract int MajorTickMultiplier { get; }
        public abstract string Chord { get; }
        public abstract int Gap { get; set; }
        public abstract NoteType Type { get; set; }
        [Bindable(true)]
        public abstract string NoteInfo { get; set; }
        public abstract Duration NoteDuration { get; }
        [Bindable(true)]
        public abstract string DurationStr { get; }
        public abstract int MessageOnID { get; }
        public abstract int MessageOffID { get; }
        public abstract int CompareTo(object obj);
        /// <summary>
        /// Being protected, only the derived class itself can run its duration calculation, not
        /// outside callers.
        /// </summary>
        protected abstract void CalculateDuration();
    }
}
