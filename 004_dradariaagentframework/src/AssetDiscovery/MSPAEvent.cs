/*
 * Raises a static Changed event shared by all instances, and records in EventRaised whether any
 * handler was subscribed.
 */
using System;

namespace dradaria.agent.framework.AssetDiscovery
{
    public class MSPAEvent
    {
        public static event UpdateMSPAAssetEvent Changed;
        public static bool EventRaised { get; private set; }
        protected virtual void OnChanged(EventArgs e)
        {
            if (Changed != null)
            {
                // Handlers run first, so if one throws, EventRaised keeps its previous value.
                Changed(this, e);
                EventRaised = true;
            }
            else
            {
                EventRaised = false;
            }
        }

        public void AddEvent()
        {
            OnChanged(EventArgs.Empty);
        }
    }


}
