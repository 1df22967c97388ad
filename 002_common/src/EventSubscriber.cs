/*
 * Reflection helper that attaches a console-logging handler to every public event of an object.
 * Each event gets its own subscriber instance so that the handler can print that event's name.
 */
using System;
using System.Reflection;

namespace common
{
    public class EventSubscriber
    {
        static readonly MethodInfo HandleMethod =
            typeof(EventSubscriber).GetMethod("HandleEvent", BindingFlags.Instance | BindingFlags.NonPublic);

        private readonly EventInfo evt;

        private EventSubscriber(EventInfo evt)
        {
            this.evt = evt;
        }

        private void HandleEvent(object sender, EventArgs args)
        {
            Console.WriteLine("Event {0} fired", evt.Name);
        }

        private void Subscribe(object target)
        {
            // Binds HandleEvent to the event's own delegate type; this throws if that type cannot
            // take an (object, EventArgs) method, as with an Action event.
            Delegate d = Delegate.CreateDelegate(evt.EventHandlerType, this, HandleMethod);
            evt.AddEventHandler(target, d);
        }

        public static void SubscribeAll(object target)
        {
            foreach (EventInfo evt in target.GetType().GetEvents())
            {
                EventSubscriber sub = new EventSubscriber(evt);
                sub.Subscribe(target);
            }
        }
    }
}
