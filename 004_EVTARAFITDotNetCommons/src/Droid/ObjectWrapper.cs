namespace EVTARA.FIT.DotNetCommons.Droid
{
    /// <summary>
    /// Wraps a managed object as a Java object, so that it can be kept where Android takes one (a view's Tag).
    /// </summary>
    public class ObjectWrapper : Java.Lang.Object
    {
        public ObjectWrapper(object item)
        {
            Item = item;
        }

        public object Item { get; private set; }
    }
}
