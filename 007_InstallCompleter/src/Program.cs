/*
 * A console step run at the end of a setup. With operation=INSTALL it writes or updates a product
 * license, registers the product in the license manager's products.xml, then checks and starts
 * three Windows services. With any other operation it deletes log and temporary folders beside the
 * executable and removes the product's entry and logo. Main parses the command line into the
 * static fields through SetArguments, disables file system redirection so the System folder path
 * reaches the native folder, and restores it in a finally block. Failures are reported through
 * console prompts and exit code 2.
 */
using System;
using System.Reflection;
using System.IO;
using System.ServiceProcess;
using LorlevoServerUtilities;
using System.Xml;
using Lorlevo.Helper;

namespace InstallCompleter
{
    class Program
    {
        /// <summary>
        /// Command-line values filled only by SetArguments; each stays null when its key is absent.
        /// </summary>
        static string sProductName;
        static string sOperation;
        static string sLicenseFile;
        static string sVersion;
        static string sProductID;
        /// <summary>
        /// Folder of this executable, ending with the separator; setup files such as logos are read
        /// from it.
        /// </summary>
        static string sPath;

        static void Main(string[] args)
        {
            sPath = Assembly.GetExecutingAssembly().Location;
            // Keeps everything through the last separator, e.g. C:\Setup\Completer.exe becomes
            // C:\Setup\, so file names can be appended directly.
            sPath = sPath.Substring(0, sPath.LastIndexOf(Fix64Redirection.gslash) + 1);

            SetArguments();

            // Must precede CreateLicenseFile, whose license path comes from the System special
            // folder.
            Fix64Redirection.DisableRedirection();

            // Each service start waits at most 20 seconds; a timeout throws and lands in that
            // service's catch.
            TimeSpan tWait = TimeSpan.FromMilliseconds(20000);

            ServiceController sc = null;
            ServiceControllerStatus status;

            try
            {
                // The comparison relies on SetArguments upper-casing the value; a missing
                // operation= argument leaves null and takes the removal branch.
                if (sOperation == "INSTALL")
                {
                    bool bReturn = CreateLicenseFile();

                    // CreateLicenseFile has already printed its own message, so no service is
                    // touched.
                    if (!bReturn) return;

                    #region "OCR service"

                    try
                    {
                        try
                        {
                            // Reading Status throws InvalidOperationException when no service of
                            // this name exists, which is treated as fatal: exit code 2 signals a
                            // rollback.
                            sc = new ServiceController("LorlevoOCRConverterService");//LorlevoOCRConverterService
                            status = sc.Status;
                        }
                        catch (InvalidOperationException)
                        {
                            Console.WriteLine("Cannot find Lorlevo OCR Service. Press any key to rollback");
                            Console.ReadKey();
                            Environment.Exit(2);
                            return;
                        }
                        if (status != ServiceControllerStatus.Running)
                        {
                            sc.Start();

                            sc.WaitForStatus(ServiceControllerStatus.Running, tWait);
                        }
                    }

                    catch
                    {
                        // Start or wait failures, including the 20-second timeout, are only
                        // reported, and the install goes on.
                        Console.WriteLine("Cannot start Lorlevo OCR Service. Check service status after the install will be completed.  Press any key to continue");
                        Console.ReadKey();
                    }
                    #endregion

                    #region "PDF Converter service"
                    try
                    {
                        // This service is only checked, never started: a missing service is fatal,
                        // and a stopped one only gets a warning.
                        sc = new ServiceController("SyranoPDFConverterService");//SyranoPDFConverterService
                        status = sc.Status;
                       
                    }
                    catch (InvalidOperationException)
                    {
                        Console.WriteLine("Cannot find Syrano PDF Converter Service. Press any key to rollback");
                        Console.ReadKey();
                        Environment.Exit(2);
                        return;
                    }
                    if (status != ServiceControllerStatus.Running)
                    {
                        Console.WriteLine("Syrano PDF Converter Service is not running. Check service status after the install will be completed.  Press any key to continue");
                        Console.ReadKey();
                    }
                    #endregion

                    #region "Helper service"

                    try
                    {
                        try
                        {
                            // Same pattern as the OCR service: a missing service is fatal, and a
                            // failed start is only reported.
                            sc = new ServiceController("Lorlevo SharePoint OCR Helper");//Lorlevo SharePoint OCR Helper
                            status = sc.Status;
                        }
                        catch (InvalidOperationException)
                        {
                            Console.WriteLine("Cannot find Lorlevo SharePoint OCR Helper. Press any key to rollback");
                            Console.ReadKey();
                            Environment.Exit(2);
                            return;
                        }
                        if (status != ServiceControllerStatus.Running)
                        {
                            sc.Start();

                            sc.WaitForStatus(ServiceControllerStatus.Running, tWait);
                        }
                    }
                    catch
                    {
                        Console.WriteLine("Lorlevo SharePoint OCR Helper. Check service status after the install will be completed.  Press any key to continue");
                        Console.ReadKey();
                    }
                    #endregion
                }
                else
                {
                    // Cleanup targets only folders under this executable's own directory, then the
                    // license manager's registration.
                    DeleteLogAndTempFiles(sPath);
                    RemoveLicenseFile();
                }
            }
            catch (Exception ex)
            {
                // Catches what the branches above let through, such as exceptions from
                // CreateLicenseFile's file and XML work; no exit code is set here.
                Console.WriteLine("Error: " + ex.Message + ". Press any key to continue");
                Console.ReadKey();
            }
            finally
            {
                // Runs after the try block ends or a caught exception, so redirection is reverted
                // before Main returns.
                Fix64Redirection.RestoreRedirection();
            }
        }

        /// <summary>
        /// Looks only at the immediate subfolders of sRoot. A folder named temporary or log, in any
        /// letter case, is first searched the same way, then emptied and removed by DeleteAll.
        /// Other folders are not descended into, so e.g. Setup\data\log is kept.
        /// </summary>
        static void DeleteLogAndTempFiles(string sRoot)
        {
            foreach (string sRootDir in Directory.GetDirectories(sRoot))
            {
                if (Path.GetFileName(sRootDir).ToLower() == "temporary" | Path.GetFileName(sRootDir).ToLower() == "log")
                {
                    DeleteLogAndTempFiles(sRootDir);
                    DeleteAll(sRootDir);
                }
            }
        }

        /// <summary>
        /// Works depth-first: subfolders are emptied first, then the files here are deleted, then
        /// the folder itself is removed. Errors are skipped per item. A locked file therefore
        /// leaves its folder in place, since Directory.Delete without recursion needs an empty
        /// folder.
        /// </summary>
        static void DeleteAll(string sRoot)
        {
            foreach (string sRootDir in Directory.GetDirectories(sRoot))
            {
                DeleteAll(sRootDir);
            }
            foreach (string sFile in Directory.GetFiles(sRoot))
            {
                try
                {
                    File.Delete(sFile);
                }
                catch
                {
                    // skip errors
                }
            }
            try
            {
                Directory.Delete(sRoot);
            }
            catch
            {
                // skip errors
            }
        }

        /// <summary>
        /// Reads key=value arguments, skipping index 0, which is the program path. Split('=')[1]
        /// keeps only the text between the first and second '=', e.g. lic=ab=c gives ab. A later
        /// duplicate key overwrites an earlier one. Matching is case-sensitive, and unknown
        /// arguments are ignored.
        /// </summary>
        static void SetArguments()
        {
            string[] s = Environment.GetCommandLineArgs();
            for (int i = 1; i < s.Length; i++)
            {
                if (s[i].StartsWith("product="))
                {
                    sProductName = s[i].Split('=')[1];
                }
                else if (s[i].StartsWith("id="))
                {
                    sProductID = s[i].Split('=')[1];
                }
                else if (s[i].StartsWith("operation="))
                {
                    // Upper-cased so that operation=install also matches INSTALL in Main.
                    sOperation = s[i].Split('=')[1].ToUpper();
                }
                else if (s[i].StartsWith("lic="))
                {
                    sLicenseFile = s[i].Split('=')[1];
                }
                else if (s[i].StartsWith("ver="))
                {
                    sVersion = s[i].Split('=')[1];
                }
            }
        }

        /// <summary>
        /// Builds the same license manager folder as CreateLicenseFile, so both reach the same
        /// products.xml and images folder.
        /// </summary>
        static void RemoveLicenseFile()
        {
            string sPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            // Falls back to LocalApplicationData when ProgramFiles resolves to an empty string.
            if (sPath == "") sPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

            if (!sPath.EndsWith(Fix64Redirection.gslash)) sPath = sPath + Fix64Redirection.gslash;

            sPath = sPath + "Lorlevo Information Solutions" + Fix64Redirection.gslash + "Lorlevo License Manager 2013" + Fix64Redirection.gslash;

            if (!File.Exists(sPath + "LorlevoLicenseManager2013.exe"))
            {
                Console.WriteLine("Please install Lorlevo License Manager and run this setup again. Press Enter to continue");
                Console.ReadLine();
                // Sets the exit code but returns normally, so Main still completes and restores
                // redirection.
                Environment.ExitCode = 2;
                return;
            }

            try
            {
                if (File.Exists(sPath + "products.xml"))
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.Load(sPath + "products.xml");

                    // Selects the PRODUCT whose LOGO text equals the lower-cased lic argument,
                    // using an exact XPath comparison. A null sLicenseFile throws here and is
                    // swallowed by the catch below.
                    XmlNode xNod = xmlDoc.SelectSingleNode("PRODUCTS/PRODUCT[LOGO=\"" + sLicenseFile.ToLower() + "\"]");

                    if (xNod != null)
                    {
                        xNod.ParentNode.RemoveChild(xNod);
                        xmlDoc.Save(sPath + "products.xml");
                    }
                }
                // The logo copy under images is deleted whether or not an XML entry was found.
                if (File.Exists(Path.Combine(sPath, "images", sLicenseFile))) File.Delete(Path.Combine(sPath, "images", sLicenseFile));
            }
            catch
            {
                    
            }
        }

        /// <summary>
        /// Returns true with oldLicenseFound false when prod.Info names no file. Otherwise it sets
        /// oldLicenseFound and passes the file and prod to Read. Any exception gives false, which
        /// CreateLicenseFile reports as missing permissions.
        /// </summary>
        static bool CheckCurrentLicense(ProductInfo prod, ref bool oldLicenseFound)
        {
            try
            {
                if (!File.Exists(prod.Info))
                {
                    oldLicenseFound = false;
                    return true;
                }
                oldLicenseFound = true;

                Crypto crp = new Crypto();

                LorlevoUtilities webUtils = new LorlevoUtilities();
                // Uses the same encrypted constant that CreateLicenseFile sets before its Write.
                webUtils.SetCode(crp.EncryptedString("Lorlevo Information Solutions"));

                webUtils.Read(prod.Info, prod, true);
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Packs up to three dot-separated numbers into one int as major*10000 + minor*100 + patch,
        /// e.g. 2.1.5 gives 20000 + 100 + 5 = 20105, and 3 gives 30000. Further parts are ignored.
        /// Minor and patch stay comparable only below 100, and a non-numeric part makes int.Parse
        /// throw.
        /// </summary>
        static int GetVersion(string sVersion)
        {
            string[] s = sVersion.Split('.');
            int iVer = int.Parse(s[0]) * 10000;
            if (s.Length > 1) iVer += int.Parse(s[1]) * 100;
            if (s.Length > 2) iVer += int.Parse(s[2]);
            return iVer;
        }

        /// <summary>
        /// Validates the arguments, locates the license manager, then loads or seeds the license in
        /// the System folder and adjusts it by license type. It writes the license back, adds or
        /// updates the product in products.xml, and copies its logo. Every rejected path prints a
        /// message and returns false; exceptions propagate to Main.
        /// </summary>
        static bool CreateLicenseFile()
        {
            // All four values are required before any file is touched.
            if (string.IsNullOrWhiteSpace(sLicenseFile) | string.IsNullOrWhiteSpace(sProductName) | string.IsNullOrWhiteSpace(sVersion) | string.IsNullOrWhiteSpace(sProductID))
            {
                Console.WriteLine("Setup files are incorrect or damaged. Press Enter to continue");
                Console.ReadLine();
                Environment.ExitCode = 2;
                return false;
            }
            string sPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            if (sPath == "") sPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

            if (!sPath.EndsWith(Fix64Redirection.gslash)) sPath = sPath + Fix64Redirection.gslash;

            sPath = sPath + "Lorlevo Information Solutions" + Fix64Redirection.gslash + "Lorlevo License Manager 2013" + Fix64Redirection.gslash;

            if (!File.Exists(sPath + "LorlevoLicenseManager2013.exe"))
            {
                Console.WriteLine("Please install Lorlevo License Manager and run this setup again. Press Enter to continue");
                Console.ReadLine();
                Environment.ExitCode = 2;
                return false;
            }
            
            string sLogoFile = sLicenseFile;
            // Setup-side source for a new license file: the first two characters of the lic name
            // are replaced by lg, e.g. ab01.png becomes lg01.png. A name shorter than two
            // characters throws.
            string sSetupLogoFile = "lg" + sLicenseFile.Substring(2);

            string sLicFile = Environment.GetFolderPath(Environment.SpecialFolder.System);
            if (sLicFile == "") sLicFile = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // With redirection disabled in Main, a 32-bit run on a 64-bit OS addresses the native
            // System folder here.
            sLicFile = Path.Combine(sLicFile, "syswcr.tsp");

            ProductInfo productInfo = new ProductInfo();
            productInfo.Info = sLicFile;
            productInfo.ProductID = sProductID;
            productInfo.LicenseType = LorlevoLicType.LocalTrial;
            // These defaults stand when no license file exists yet: a local trial ending today.
            productInfo.TrialExpirationDate = DateTime.Today;

            bool oldLicenseFound = false;
            if (!CheckCurrentLicense(productInfo, ref oldLicenseFound))
            {
                Console.WriteLine("You have not enough permissions to install this product. Please right-click on the setup.exe and select 'Run as Administrator");
                Console.ReadLine();
                Environment.ExitCode = 2;
                return false;
            }
            // Acts on the type read from an existing file, or on the LocalTrial default for a new
            // one; types not listed pass through unchanged.
            switch (productInfo.LicenseType)
            {
                case LorlevoLicType.Trial:
                case LorlevoLicType.Located:
                    productInfo.LicenseType = LorlevoLicType.LocalTrial;
                    // Trial and Located become a local trial whose end date is 20 days ago.
                    productInfo.TrialExpirationDate = DateTime.Today.AddDays(-20);
                    break;
                case LorlevoLicType.LocalTrial:
                    if (productInfo.TrialExpired)
                    {
                        Console.WriteLine("You've used trial version of the product on this computer. Trial period is expired. Installation will be continued but you'll not be able to use the product. Write to support@lorlevo.example to receive trial extension key. Press any key to continue");
                        Console.ReadKey();
                    }
                    // For a reinstall over an existing local trial, the end date moves back a
                    // further 30 days.
                    if (oldLicenseFound) productInfo.TrialExpirationDate = productInfo.TrialExpirationDate.AddDays(-30);
                    break;
                case LorlevoLicType.Updatable:
                case LorlevoLicType.Permanent:
                    {
                        int iVer = GetVersion(sVersion);
                        int iCurVer = GetVersion(productInfo.VersionID);
                        // A newer setup version needs an enabled support agreement that ends today
                        // or later; an equal or older version is accepted and recorded.
                        if (iVer > iCurVer)
                        {
                            if (productInfo.SupportAgreement == LorlevoSupportType.Disabled || productInfo.SupportExpirationDate < DateTime.Today)
                            {
                                Console.WriteLine("You don't have valid support agreement and cannot install this version. Please write to sales@lorlevo.example. Press Enter to continue");
                                Console.ReadLine();
                                Environment.ExitCode = 2;
                                return false;
                            }
                        }
                        productInfo.VersionID = sVersion;
                        break;
                    }
            }

            if (!File.Exists(productInfo.Info))
            {
                // A new license file starts as a copy of the lg setup file and is opened to the
                // well-known Everyone SID S-1-1-0; the status string returned by that method is
                // not checked.
                File.Copy(Program.sPath + sSetupLogoFile,
                            productInfo.Info);
                AddFullPermissionsOnFileForUser(productInfo.Info.ToString());
            }

            Crypto crp = new Crypto();

            LorlevoUtilities webUtils = new LorlevoUtilities();
            webUtils.SetCode(crp.EncryptedString("Lorlevo Information Solutions"));
            
            if (!webUtils.Write(productInfo.Info, productInfo))
            {
                Console.WriteLine("You have not enough permissions to install this product. Please right-click on the setup.exe and select 'Run as Administrator'. Press Enter to continue");
                Console.ReadLine();
                return false;
            }

            // Seeds an empty root element so that the Load below and the PRODUCTS lookup succeed
            // on a first install.
            if (!File.Exists(sPath + "products.xml"))
            {
                StreamWriter sw = new StreamWriter(sPath + "products.xml");

                sw.Write("<PRODUCTS/>");
                sw.Flush();
                sw.Close();
            }
            if (!Directory.Exists(Path.Combine(sPath, "images"))) Directory.CreateDirectory(Path.Combine(sPath, "images"));
            // Overwrites any earlier logo with the same name.
            File.Copy(Program.sPath + sLogoFile, Path.Combine(sPath, "images", sLogoFile), true);

            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.Load(sPath + "products.xml");

            XmlNode xNodParent;

            xNodParent = xmlDoc.SelectSingleNode("PRODUCTS");

            // The entry is keyed by product ID. When it already exists, only VERSION is rewritten,
            // so NAME and LOGO keep their first values.
            XmlNode xNodChild = xNodParent.SelectSingleNode("PRODUCT[ID=\"" + sProductID + "\"]");

            if (xNodChild == null)
            {
                xNodChild = xmlDoc.CreateElement("PRODUCT");
                xNodParent.AppendChild(xNodChild);

                XmlNode xNodChildOfChild = xmlDoc.CreateElement("ID");
                xNodChildOfChild.InnerText = sProductID;
                xNodChild.AppendChild(xNodChildOfChild);

                xNodChildOfChild = xmlDoc.CreateElement("NAME");
                xNodChildOfChild.InnerText = sProductName;
                xNodChild.AppendChild(xNodChildOfChild);

                xNodChildOfChild = xmlDoc.CreateElement("LOGO");
                xNodChildOfChild.InnerText = sLogoFile;
                xNodChild.AppendChild(xNodChildOfChild);

                xNodChildOfChild = xmlDoc.CreateElement("VERSION");
                xNodChild.AppendChild(xNodChildOfChild);
            }
            xNodChild.SelectSingleNode("VERSION").InnerText = sVersion;

            xmlDoc.Save(sPath + "products.xml");

            return true;
        }

        /// <summary>
        /// Grants Everyone full control on the file through an added Allow rule and returns OK. On
        /// any failure it returns a message with the path and the exception text instead of
        /// throwing.
        /// </summary>
        public static string AddFullPermissionsOnFileForUser(string p_strPath)
        {
            try
            {
                System.Security.Principal.SecurityIdentifier strEveryone =
                    new System.Security.Principal.SecurityIdentifier("S-1-1-0");
                FileInfo fil = new FileInfo(p_strPath);
                System.Security.AccessControl.FileSecurity fs = fil.GetAccessControl();
                fs.AddAccessRule(
                    new System.Security.AccessControl.FileSystemAccessRule(strEveryone,
                    System.Security.AccessControl.FileSystemRights.FullControl,
                    System.Security.AccessControl.AccessControlType.Allow)
                    );
                fil.SetAccessControl(fs);
                return "OK";
            }
            catch (Exception e)
            {
                return string.Format("An unhandled exception was thrown while attempting to set full permissions on '{0}', The message returned was: {1}", new object[] { p_strPath, e.Message });
            }
        }
    }
}
