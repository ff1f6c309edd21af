/*
 * Lets code outside an event receiver switch SharePoint item event firing off and on around its
 * own updates.
 */
using System.Web;
using System.Security.Permissions;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint;

namespace TellaTra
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
