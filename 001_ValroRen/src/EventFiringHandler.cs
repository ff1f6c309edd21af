/*
 * Switches SharePoint item event firing off and back on, so changes made in between raise no item
 * receivers.
 */
using Microsoft.SharePoint;

namespace ValroRen
{ 
    public class EventFiringHandler : SPItemEventReceiver
    {
        public void DisableHandleEventFiring()
        {
            this.EventFiringEnabled = false;
        }
        public void EnableHandleEventFiring()
        {
            this.EventFiringEnabled = true;
        }
    }
}
