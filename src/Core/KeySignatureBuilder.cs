namespace Aleator.Core
{
    /// <summary>
    /// Builds the signature of a key: the mode whose band holds it becomes CircleOfFifths'
    /// current mode, so a move into the relative band also changes the mode. A key outside the
    /// three bands leaves the mode as it is.
    /// </summary>
    public class KeySignatureBuilder
    {
        public CircleOfFifths.Key Key { get; set; }

        public void Build()
        {
            switch ((int)Key / 12)
            {
                case 0:
                    CircleOfFifths.CurrentModeName = CircleOfFifths.ModeName.Aeolian;
                    break;
                case 1:
                    CircleOfFifths.CurrentModeName = CircleOfFifths.ModeName.Ionian;
                    break;
                case 2:
                    CircleOfFifths.CurrentModeName = CircleOfFifths.ModeName.HarmonicMinor;
                    break;
            }
        }
    }
}
