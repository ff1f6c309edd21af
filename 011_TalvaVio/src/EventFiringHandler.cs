/*
 * Exposes public switches for the inherited EventFiringEnabled flag of a SharePoint item event
 * receiver, so callers can turn event firing off and on.
 */
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Workflow;

namespace TalvaVio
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
