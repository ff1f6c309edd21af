/*
 * Registers the process as a Windows service at install time. The service runs under LocalSystem
 * with no user credentials and starts automatically. InitializeComponent sets its name and
 * description, and Dispose frees the components container only when disposing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;
using System.ServiceModel.Channels;
using System.ServiceModel;

namespace BelneLio
{
    /// <summary>
    /// This class installs the Windows Service. 
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private ServiceProcessInstaller serviceProcessInstaller1;
        private ServiceInstaller serviceInstaller1;
        private System.ComponentModel.IContainer components = null;

        public ProjectInstaller()
        {
            // Adds both installers to Installers, which the install tool runs when the assembly is
            // installed.
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// This code initializes the installer.
        /// </summary>
        private void InitializeComponent()
        {
            this.serviceProcessInstaller1 = new ServiceProcessInstaller();
            this.serviceInstaller1 = new ServiceInstaller();

            this.serviceProcessInstaller1.Account = ServiceAccount.LocalSystem;
            this.serviceProcessInstaller1.Password = null;
            this.serviceProcessInstaller1.Username = null;


            //Sets the service name and properties
            this.serviceInstaller1.Description = "Lorlevo OCR Converter Service";
            this.serviceInstaller1.DisplayName = "Lorlevo OCR Converter Service";
            this.serviceInstaller1.ServiceName = "LorlevoOCRConverterService";
            this.serviceInstaller1.StartType = ServiceStartMode.Automatic;
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
                this.serviceProcessInstaller1,
                this.serviceInstaller1});
        }
        #endregion
    }
}
