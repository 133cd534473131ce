/*
 * Builds a support report from user, software, system, antivirus and iTunes details plus the
 * user's comment, and mails it with the log and local database attached. SendSupportInfo takes its
 * addresses from app settings, gathers each section through the private helpers, and hands the
 * joined text to SendMail. SendMail takes the SMTP host, port, credentials and sender from
 * UserInfo.GetMailDetails. With one client it sends the report to the mail account's own sender
 * address, then a fixed acknowledgment to the user or the configured recipient. The iTunes,
 * antivirus and system probes swallow their own errors, so a failing probe only drops or replaces
 * its section.
 */
using System;
using System.Text;
using TaggOffline.Api;
using System.Net;
using System.Net.Mail;
using System.Configuration;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Security.Cryptography;
using TaggOffline.Common;

namespace TaggOffline
{
    public class ElleliaSupport
    {
        /// <summary>
        /// Does nothing when no user name is set. The status box appears only when SendMail returns
        /// true; SendMail shows its own box on exceptions, and neither box appears when no mail
        /// details are found.
        /// </summary>
        public static void SendSupportInfo(string userMessage,string statusMsg)
         {
            string sUserInfo = "";
            string sSystemInfo = "";
            string sSoftwareInfo = "";
            string sAntiVirus = "";
            string sItunesInfo = "";
            // The default sender is replaced by the supportEmailFrom setting when present, and
            // again inside SendMail by the sender from the mail details row.
            string supportFrom = "support@vendor.example";
            string supportTo = Program.UserName;
            string supportCc = "";
            string supportBcc = "";
            string supportSubject = "Nous avons bien recu votre message";
            string message = "";


            if (supportTo == "")
                return;
            // The subject becomes the user's message itself, replacing the default subject
            // assigned above.
            supportSubject = userMessage;
            if (ConfigurationManager.AppSettings["supportEmailFrom"] != null)
            {
                supportFrom = ConfigurationManager.AppSettings["supportEmailFrom"].ToString();
            }

            // An empty supportEmailTo setting is ignored, so the acknowledgment still goes to the
            // user name, which is reported as the user's email; a non-empty value replaces it.
            if (ConfigurationManager.AppSettings["supportEmailTo"] != null)
            {
                if (ConfigurationManager.AppSettings["supportEmailTo"].ToString() != "")
                    supportTo = ConfigurationManager.AppSettings["supportEmailTo"].ToString();
            }
            if (ConfigurationManager.AppSettings["supportEmailCc"] != null)
            {
                supportCc = ConfigurationManager.AppSettings["supportEmailCc"].ToString();
            }
            if (ConfigurationManager.AppSettings["supportEmailBcc"] != null)
            {
                supportBcc = ConfigurationManager.AppSettings["supportEmailBcc"].ToString();
            }
            sUserInfo = GetUserInfo();
            sSystemInfo = GetSystemInfo();
            sSoftwareInfo = GetSoftwareInfo();
            userMessage = GetUserMessage(userMessage);
            sAntiVirus = GetAntiVirusInfo();
            sItunesInfo = GetItunesInfo();
            // The body sections appear in this order: user, software, system, antivirus, iTunes,
            // then the user's comments.
            message = sUserInfo + sSoftwareInfo + sSystemInfo + sAntiVirus + sItunesInfo+ userMessage;
            if (SendMail(supportFrom, supportTo, supportCc, supportBcc, supportSubject, message))
            {
                System.Windows.Forms.MessageBox.Show(statusMsg, "Ellelia");
            }
        }

        private static string GetItunesInfo()
        {
            System.Text.StringBuilder sbMessage = new System.Text.StringBuilder();
            try
            {
                // Creating the iTunes COM object fails when iTunes is not registered; the catch
                // then returns an empty string and the section is left out.
                iTunesLib.iTunesApp appItunes = new iTunesLib.iTunesAppClass();

                // The iTunes browser window is minimized before its version is read.
                appItunes.BrowserWindow.Minimized = true;
                sbMessage.Append("\n\n######################## Itunes Info #########################\n");
                sbMessage.Append("\n Version :" + appItunes.Version + "\n");
                sbMessage.Append("\n########################### Itunes Info ########################\n\n");
            }
            catch (Exception ex)
            {
            }
            return sbMessage.ToString();
        }

        private static string GetAntiVirusInfo()
        {
            bool bAvail = false;
            // Example: on a machine named PC1 the scope is \\PC1\root\SecurityCenter.
            String wmiScope = "\\\\" + Environment.MachineName + "\\root\\SecurityCenter";

            try
            {
                System.Management.ManagementObjectSearcher Query = new System.Management.ManagementObjectSearcher(
                    wmiScope, "SELECT * FROM AntivirusProduct");

                System.Management.ManagementObjectCollection instances = Query.Get();

                // Any query failure, for instance a namespace that does not exist, reports False
                // just like having no product installed.
                if (instances.Count > 0)
                    bAvail = true;

            }
            catch (Exception e)
            {
            }
            System.Text.StringBuilder sbMessage = new System.Text.StringBuilder();
            sbMessage.Append("\n\n######################## Antivirus Info  #########################\n");
            sbMessage.Append("\n Antivirus Installation status:" + bAvail.ToString() + "\n");
       
            sbMessage.Append("\n########################### Antivirus ########################\n\n");

            return sbMessage.ToString();
        }
        private static string GetUserMessage(string userMessage)
        {       
            System.Text.StringBuilder sbMessage = new System.Text.StringBuilder();
            sbMessage.Append("\n\n######################## Comments #########################\n");
            sbMessage.Append("\n " + userMessage + "\n");
            sbMessage.Append("\n########################### Comments ########################\n\n");

            return sbMessage.ToString();

        }
        private static string GetSoftwareInfo()
        {            
            // There is no try here, so an exception from MyRegistry propagates out through
            // SendSupportInfo.
            MyRegistry objMyReg = new MyRegistry();
            System.Text.StringBuilder sbMessage = new System.Text.StringBuilder();
            sbMessage.Append("\n\n######################## Software Info #########################\n");
            sbMessage.Append("\n Version :" + objMyReg.Read("Version") + "\n");
            sbMessage.Append("\n Installation Date :" + objMyReg.Read("InstallDate") + "\n");
            sbMessage.Append("\n Installated Location :" + System.Windows.Forms.Application.StartupPath.ToString() + "\n");
           
            sbMessage.Append("\n########################### Software Info ########################\n\n");

            return sbMessage.ToString();
        }
        private static string GetUserInfo()
        {
           
            System.Text.StringBuilder sbMessage = new System.Text.StringBuilder();
            sbMessage.Append("\n\n######################## User Info #########################\n");
            sbMessage.Append("\n User Email :" + Program.UserName  + "\n");
            sbMessage.Append("\n########################### User details ########################\n\n");

            return sbMessage.ToString();
        }
        private static string GetSystemInfo()
        {
            System.Text.StringBuilder sbMessage = new System.Text.StringBuilder();
            string stOS = "";
            string stCPU = "";
            string stClr = "";
            string stUsername = "";
            string stUserdomain = "";
            string stMemory="";
            string stMonitor = "";
            string stSystemdir = "";
            int iproc = 1;
	        try
	        {
                // All values are gathered before any text is appended, so a failure produces only
                // the error block and no partial section.
                stOS = System.Environment.OSVersion.ToString();

                stClr = System.Environment.Version.ToString();
               
                stUsername = System.Environment.UserName;

                stUserdomain = System.Environment.UserDomainName;

                Microsoft.Win32.RegistryKey myRegKey = Microsoft.Win32.Registry.LocalMachine;

                // If this processor key is missing, OpenSubKey returns null and GetValue throws,
                // which yields the error block.
                myRegKey = myRegKey.OpenSubKey(@"HARDWARE\DESCRIPTION\System\CentralProcessor\0");

                stCPU = (string)myRegKey.GetValue("ProcessorNameString");
                iproc = System.Environment.ProcessorCount;
                stSystemdir = System.Environment.SystemDirectory;

			    // WorkingSet is this process's physical memory in bytes, not the machine's total
			    // memory.
			    stMemory=System.Environment.WorkingSet.ToString();
                // Size.ToString gives text such as "{Width=1920, Height=1080}".
                stMonitor=System.Windows.Forms.SystemInformation.PrimaryMonitorSize.ToString();
                
                sbMessage.Append("\n\n##################### System Info #########################\n");
                sbMessage.Append("\n CPU :" + stCPU + "\n");
                sbMessage.Append("\n No. of processors :" + iproc.ToString() + "\n");
                sbMessage.Append("\n Memory :" + stMemory + "\n");
                sbMessage.Append("\n Monitor Size :" + stMonitor + "\n");
                sbMessage.Append("\n Operating System :" + stOS + "\n"+"\n os platform:"+System.Environment.OSVersion.Platform+"\n");
                sbMessage.Append("\n .NET Framework Version :" + stClr + "\n");
                sbMessage.Append("\n System Directory :" + stSystemdir + "\n");
                sbMessage.Append("\n Username :" + stUsername + "\n");
                sbMessage.Append("\n User Domain Name :" + stUserdomain + "\n");
               sbMessage.Append("\n######################## System Info ###########################\n\n");
		}
	    catch (Exception e)
		{
            sbMessage.Append( "\n\n**************Error in getting System Info*********************\n");
            sbMessage.Append(e.Message);
            sbMessage.Append("\n\n**************Error in getting System Info*******************\n\n");
		}
            return sbMessage.ToString();
        }      

        /// <summary>
        /// Returns true only after both sends succeed for the first mail row. It returns false when
        /// there are no mail details or no tables, and false after a message box on any exception.
        /// The from argument is overwritten by the row's sender.
        /// </summary>
        private static bool SendMail(string from, string to, string cc, string bcc, string subject, string message)
        {
            string startup=System.Windows.Forms.Application.StartupPath;
         
            MailMessage mm=null;
            try
            {
                string sHost = "";
                string sUserName="";
                string sUserPassword = "";
                int iPort = 0;

                  System.Data.DataSet dres = UserInfo.GetMailDetails();
                  if (dres != null)
                  {
                      if (dres.Tables.Count > 0)
                      {
                          // Tables being non-empty does not ensure a table named mail; if it is
                          // missing, Select on null throws into the catch.
                          foreach (System.Data.DataRow row in dres.Tables["mail"].Select())
                          {
                              sHost = row["host"].ToString();
                              sUserName = row["username"].ToString();
                              sUserPassword = row["password"].ToString();
                              iPort = Convert.ToInt32(row["port"]);
                              from = row["from"].ToString();

                              // The report is addressed to the account's own sender address, not
                              // to the to argument, which only receives the acknowledgment.
                              string stTo = row["from"].ToString();
                              mm = new MailMessage();

                              mm.From = new MailAddress(from);
                              mm.To.Add(new MailAddress(stTo));

                              if (bcc != "")
                                  mm.Bcc.Add(new MailAddress(bcc));
                              if (cc != "")
                                  mm.CC.Add(new MailAddress(cc));

                              mm.Sender = new MailAddress(from);
                              mm.Subject = subject;
                              mm.Body = message;
                              if (!System.IO.Directory.Exists(System.Windows.Forms.Application.StartupPath + @"\Support"))
                                  System.IO.Directory.CreateDirectory(System.Windows.Forms.Application.StartupPath + @"\Support");
                              // Only files that exist are copied, so a missing one is left out
                              // instead of failing the send.
                              if (System.IO.File.Exists(startup + @"\log.txt"))
                                  System.IO.File.Copy(startup + @"\log.txt", startup + @"\Support\log.txt", true);

                              if (System.IO.File.Exists(startup + @"\TAGOfflineDB.db"))
                                  System.IO.File.Copy(startup + @"\TAGOfflineDB.db", startup + @"\Support\TAGOfflineDB.db", true);

                              // The attachments point at the copies in the Support folder, which
                              // the lines above create whenever the original file exists.
                              if (System.IO.File.Exists(startup + @"\log.txt"))
                              {
                                  // Create  the file attachment for this e-mail message.
                                  mm.Attachments.Add(new Attachment(startup + @"\Support\log.txt"));
                              }

                              if (System.IO.File.Exists(startup + @"\TAGOfflineDB.db"))
                              {
                                  mm.Attachments.Add(new Attachment(startup + @"\Support\TAGOfflineDB.db"));
                              }
                              // This callback is set for the whole process, so every later SSL
                              // connection is checked by ValidateServerCertificate, not just this
                              // SMTP session.
                              System.Net.ServicePointManager.ServerCertificateValidationCallback =
                                     new System.Net.Security.RemoteCertificateValidationCallback(ValidateServerCertificate);

                              SmtpClient smtpClient = new SmtpClient(sHost, iPort);
                              smtpClient.UseDefaultCredentials = false;
                              smtpClient.EnableSsl = true;
                              smtpClient.Credentials = new System.Net.NetworkCredential(sUserName, sUserPassword);
                              smtpClient.Send(mm);

                              // Disposing the attachments releases the copied files before the
                              // client is reused for the acknowledgment, which has the same cc and
                              // bcc but no attachments.
                              mm.Attachments.Dispose();
                              mm = new MailMessage();
                              mm.From = new MailAddress(from);
                              mm.To.Add(new MailAddress(to));

                              if (bcc != "")
                                  mm.Bcc.Add(new MailAddress(bcc));
                              if (cc != "")
                                  mm.CC.Add(new MailAddress(cc));

                              mm.Subject = subject;
                              mm.Sender = new MailAddress(from);
                              mm.Body = GetMsg(from);
                              smtpClient.Send(mm);

                              mm.Dispose();
                              smtpClient.Dispose();

                              // Returning inside the loop means only the first row of the mail
                              // table is ever used.
                              return true;
                          }
                      }
                  }

            }
            catch (Exception e)
            {
                // mm can already be the acknowledgment message if the second send failed, in which
                // case the first message's attachments were released at the earlier Dispose call.
                if (mm != null)
                {
                    // Mono's MailMessage.Dispose leaves the attachments' files open.
                    mm.Attachments.Dispose();
                    mm.Dispose();
                }
                System.Windows.Forms.MessageBox.Show("Send Mail Error:" + e.Message);
                return false;
            }
            return false;
        }
        /// <summary>
        /// Returns the fixed acknowledgment text in French that is sent to the user after the
        /// report.
        /// </summary>
        private static string GetMsg(string from)
        {
            System.Text.StringBuilder sbMessage = null;
            try
            {
                sbMessage = new System.Text.StringBuilder();
                sbMessage.Append("\n\n");
                sbMessage.Append("Bonjour Jiwoker,\n\n");
                sbMessage.Append("Nous avons bien reçu votre message envoyé par le logiciel Ellelia \n");
                sbMessage.Append("Nous allons approfondir nos recherches et nous vous répondons très rapidement.\n\n\n");
                sbMessage.Append("Merci encore de votre patience.\n\n\n");
                sbMessage.Append("La Ellelia Team\n");
                sbMessage.Append("http://www.vendor.example");

            }
            catch (Exception e)
            {

            }
            return sbMessage.ToString();

        }
        /// <summary>
        /// Accepts a server certificate only when the SSL stack reports no policy errors, so a name
        /// mismatch or an untrusted chain fails the connection.
        /// </summary>
        public static bool ValidateServerCertificate(
         object sender,
         X509Certificate certificate,
         X509Chain chain,
         SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == SslPolicyErrors.None;
        }
    }
}
