// Stand-in for Prism 4 events (Microsoft.Practices.Prism.Events): only the members the project calls, with working behaviour.
namespace Microsoft.Practices.Prism.Events
{
    /// <summary>The thread a subscriber is called on; the project only subscribes on the publisher's thread.</summary>
    public enum ThreadOption
    {
        /// <summary>
        /// Prism's ThreadOption also has UIThread and BackgroundThread; this stub has only
        /// PublisherThread.
        /// </summary>
        PublisherThread
    }
}
