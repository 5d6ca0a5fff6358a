namespace Aleator.Core
{
    /// <summary>
    /// Makes ConcreteNotes: a blank one, a drum note by MIDI number, or a note at the pitch of a
    /// scale note.
    /// </summary>
    public class ConcreteNoteFactory : NoteFactory
    {
        public override Note GetNote()
        {
            return new ConcreteNote();
        }

        public override Note GetNote(int location, int measure, int noteId, int messageOnID, int messageOffID, ConcretePhrase phrase)
        {
            return new ConcreteNote(location, measure, noteId, messageOnID, messageOffID, phrase);
        }

        public override ConcreteNote GetNote(int location, int measure, ConcreteNote pitch, int messageOnID, int messageOffID,
            ConcretePhrase phrase, string chord = null)
        {
            return new ConcreteNote(location, measure, pitch, messageOnID, messageOffID, phrase, chord);
        }
    }
}
