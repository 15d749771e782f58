/*
 * Invokes an event delegate only when it has at least one subscriber, so callers can raise an
 * event without their own null check; the shorter overloads forward to the full ones with default
 * event data.
 */
namespace Garlebex.Share.Extensions
{
    public static class EventHandlerExtensions
    {
        public static void Raise(this System.EventHandler handler, object sender)
        {
            handler.Raise(sender, System.EventArgs.Empty);
        }

        public static void Raise(this System.EventHandler handler, object sender, System.EventArgs e)
        {
            // The handler is a parameter, so the delegate it holds cannot change between this null
            // check and the call below.
            if (null != handler)
            {
                handler(sender, e);
            }
        }

        public static void Raise<TEventArgs>(this System.EventHandler<TEventArgs> handler, object sender)
            where TEventArgs : System.EventArgs
        {
            // The argument is built with TEventArgs's parameterless constructor even when nothing
            // subscribes; a type without one makes this throw.
            handler.Raise(sender, System.Activator.CreateInstance<TEventArgs>());
        }

        public static void Raise<TEventArgs>(this System.EventHandler<TEventArgs> handler, object sender, TEventArgs e)
            where TEventArgs : System.EventArgs
        {
            if (null != handler)
            {
                handler(sender, e);
            }
        }
    }
}
