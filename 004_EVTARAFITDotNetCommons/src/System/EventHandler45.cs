/*
 * Generic event handler in System, with no EventArgs constraint on its argument type.
 */
namespace System
{
    public delegate void EventHandler45<TEventArgs>(object sender, TEventArgs e);
}
