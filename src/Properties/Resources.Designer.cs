namespace Aleator.Properties
{
    using System.Resources;

    /// <summary>
    /// The XML data of Resources.resx: the compositions, melodies, progressions and rhythms.
    /// </summary>
    internal static class Resources
    {
        private static readonly ResourceManager m_resourceManager =
            new ResourceManager("Aleator.Properties.Resources", typeof(Resources).Assembly);

        internal static string Composition
        {
            get { return m_resourceManager.GetString("Composition"); }
        }

        internal static string Melody
        {
            get { return m_resourceManager.GetString("Melody"); }
        }

        internal static string Progression
        {
            get { return m_resourceManager.GetString("Progression"); }
        }

        internal static string Rhythm
        {
            get { return m_resourceManager.GetString("Rhythm"); }
        }
    }
}
