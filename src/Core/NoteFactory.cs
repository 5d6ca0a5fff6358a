/*
 * Declares the three note-making calls; ConcreteNoteFactory implements them, and Technique keeps
 * one as its shared note factory.
 */
namespace Aleator.Core
{
    /// <summary>
    /// Makes the notes of the phrases.
    /// </summary>
    public abstract class NoteFactory
    {
        public abstract Note GetNote();
        /// <summary>
        /// Takes the note as a MIDI number, where the overload below takes the pitch of a scale
        /// note.
        /// </summary>
        public abstract Note GetNote(int location, int measure, int noteId, int messageOnID, int messageOffID, ConcretePhrase phrase);
        public abstract ConcreteNote GetNote(int location, int measure, ConcreteNote pitch, int messageOnID, int messageOffID,
            ConcretePhrase phrase, string chord = null);
    }
}
