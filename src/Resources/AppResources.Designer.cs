namespace Aleator.Resources
{
    using System.Resources;

    /// <summary>
    /// The MIDI message IDs, note numbers and clock settings of AppResources.resx.
    /// </summary>
    internal static class AppResources
    {
        private static readonly ResourceManager m_resourceManager =
            new ResourceManager("Aleator.Resources.AppResources", typeof(AppResources).Assembly);

        internal static string SessionResolutionString
        {
            get { return m_resourceManager.GetString("SessionResolutionString"); }
        }

        internal static string PulsesPerQuarterNoteString
        {
            get { return m_resourceManager.GetString("PulsesPerQuarterNoteString"); }
        }

        internal static string CCOnMessageID
        {
            get { return m_resourceManager.GetString("CCOnMessageID"); }
        }

        internal static string BassOnMessageID
        {
            get { return m_resourceManager.GetString("BassOnMessageID"); }
        }

        internal static string BassOffMessageID
        {
            get { return m_resourceManager.GetString("BassOffMessageID"); }
        }

        internal static string LeadOnMessageID
        {
            get { return m_resourceManager.GetString("LeadOnMessageID"); }
        }

        internal static string LeadOffMessageID
        {
            get { return m_resourceManager.GetString("LeadOffMessageID"); }
        }

        internal static string RhythmOnMessageID
        {
            get { return m_resourceManager.GetString("RhythmOnMessageID"); }
        }

        internal static string RhythmOffMessageID
        {
            get { return m_resourceManager.GetString("RhythmOffMessageID"); }
        }

        internal static string ArpOnMessageID
        {
            get { return m_resourceManager.GetString("ArpOnMessageID"); }
        }

        internal static string UtilityOnMessageID
        {
            get { return m_resourceManager.GetString("UtilityOnMessageID"); }
        }

        internal static string DrumKitOnMessageID
        {
            get { return m_resourceManager.GetString("DrumKitOnMessageID"); }
        }

        internal static string DrumKitOffMessageID
        {
            get { return m_resourceManager.GetString("DrumKitOffMessageID"); }
        }

        internal static string KickNoteNumber
        {
            get { return m_resourceManager.GetString("KickNoteNumber"); }
        }

        internal static string SnareNoteNumber
        {
            get { return m_resourceManager.GetString("SnareNoteNumber"); }
        }

        internal static string SideStickNoteNumber
        {
            get { return m_resourceManager.GetString("SideStickNoteNumber"); }
        }

        internal static string HiHatNoteNumber
        {
            get { return m_resourceManager.GetString("HiHatNoteNumber"); }
        }
    }
}
