namespace System.Windows.Threading
{
    /// <summary>
    /// Runs actions on the thread of the dispatcher that the editor captured: at once when called
    /// there or when none was captured (no editor), else queued on that dispatcher.
    /// </summary>
    public static class SmartDispatcher
    {
        private static Dispatcher m_dispatcher;

        public static void Initialize(Dispatcher dispatcher)
        {
            m_dispatcher = dispatcher;
        }

        public static void BeginInvoke(Action action)
        {
            if (m_dispatcher == null || m_dispatcher.CheckAccess())
                action();
            else
                m_dispatcher.BeginInvoke(DispatcherPriority.Normal, action);
        }
    }
}
