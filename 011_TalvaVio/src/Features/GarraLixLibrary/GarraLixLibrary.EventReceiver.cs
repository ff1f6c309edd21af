/*
 * Activating the site-scoped feature asks a local spooler service over WCF to install a job for
 * the site's web application, and uninstalling it asks the service to remove that job. Each
 * handler builds its own client with an unsecured WSHttpBinding against a fixed localhost
 * endpoint, makes one call, and closes the client in a finally block.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System.ServiceModel;

using TalvaVio.wsSharePointSpooler;




namespace TalvaVio.Features.GarraLixLibrary
{
    /// <summary>
    /// This class handles events raised during feature activation and uninstallation.
    /// </summary>
    /// <remarks>
    /// The GUID attached to this class may be used during packaging and should not be modified.
    /// </remarks>

    [Guid("d8621244-e135-41ba-8c45-05ea073a9db3")]
    public class GarraLixLibraryEventReceiver : SPFeatureReceiver
    {
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            try
            {
                // Parent is cast with as, so a non-site parent gives null and the dereference at
                // the call throws into the outer catch.
                SPSite site = properties.Feature.Parent as SPSite;


                System.ServiceModel.Channels.Binding binding = new System.ServiceModel.WSHttpBinding(System.ServiceModel.SecurityMode.None);
                EndpointAddress endPointAddress = new EndpointAddress(new Uri("http://localhost:9803/WcfSPSSpooler/SPSSpooler/"));
                SPSSpoolerClient client = new SPSSpoolerClient(binding, endPointAddress);

                try
                {
                    client.InstallJob(site.WebApplication.Id);
                }
                finally
                {
                    // Close runs even when the call throws; a failing Close also lands in the
                    // outer catch.
                    client.Close();
                }

            }
            catch
            {
                // Every failure, from the cast, the client or the service, is reported with this
                // one message.
                throw new ApplicationException("Cannot activate the feature. Please check Lorlevo SPS Spooler Service status");
            }
        }


        public override void FeatureUninstalling(SPFeatureReceiverProperties properties)
        {
            // Any failure here is swallowed, so uninstalling goes on whether or not the service
            // was reachable.
            try
            {
                SPSite site = properties.Feature.Parent as SPSite;

                System.ServiceModel.Channels.Binding binding = new System.ServiceModel.WSHttpBinding(System.ServiceModel.SecurityMode.None);
                EndpointAddress endPointAddress = new EndpointAddress(new Uri("http://localhost:9803/WcfSPSSpooler/SPSSpooler/"));
                SPSSpoolerClient client = new SPSSpoolerClient(binding, endPointAddress);

                try
                {
                    client.UninstallJob(site.WebApplication.Id);
                }
                finally
                {
                    client.Close();
                }
            }
            catch
            {
            }
        }
    }
}
