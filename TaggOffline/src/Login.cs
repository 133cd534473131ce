/*
 * Login dialog that checks the entered credentials through UserInfo.GetUserDetails. On success it
 * marks the user logged in, saves the credentials to the registry and to Program's static fields,
 * opens MusicalSearch and closes itself. AuthenticateUser reads the returned DataSet. The root
 * table supplies username, password, language and user type, and the genre table, or MusicLikes
 * when genre is absent, builds Program.UserGenres. Program.LoginFlag is set on load and cleared on
 * closing. Labels and messages come from the form's resources for the current culture, with
 * built-in fallback text.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using System.Diagnostics;
using TaggOffline.Common;
using TaggOffline.Api;


using System.Reflection;

namespace TaggOffline
{
	public class Login : System.Windows.Forms.Form
	{
        private string theUsername;
        private string thePassword;
        private Label lPassword;
        private Label lUsername;
        private ErrorProvider errorProvider;
        private TextBox tbPassword;
        private TextBox tbUsername;
        private LinkLabel lnkForgotpwd;
        private LinkLabel lnkSignup;
        private PictureBox btnCancel;
        public PictureBox btnLogin;
		/// <summary>
		/// Loaded from resources in Login_Load and shown on the login button when authentication
		/// fails.
		/// </summary>
		string ErrMsg ="";
		TaggOffline.Api.UserInfo user = new TaggOffline.Api.UserInfo();
		/// <summary>
		/// Only ever set to true, when GetUserDetails returns null.
		/// </summary>
		public bool connectionFailed = false;
        private System.ComponentModel.IContainer components = null;

		public Login()
		{
		   
			InitializeComponent();
		}

        /// <summary>
        /// Masks the password and localizes every child control. It then loads the error message
        /// and the title, each with a fallback.
        /// </summary>
        private void Login_Load(object sender, System.EventArgs e)
        {
            tbPassword.PasswordChar = '●';
            LocalizeControls(this.Controls);
            ErrMsg = GetValueFromResource("msgInvalidUsernamePwd", "Please enter the correct Username / Password combination!");
            this.Text = GetValueFromResource("Login.Text", "Log in to Ellelia");
            Program.LoginFlag = true;
        }

		/// <summary>
		/// Validation stops at the first empty field. UserName and Password are written from the
		/// text boxes. The AutoSign values come from the fields, which AuthenticateUser may have
		/// replaced with the server's row values.
		/// </summary>
		private void bLogin_Click(object sender, System.EventArgs e)
		{
			try
			{
				if (!validateControls()) return ;
				
				theUsername = tbUsername.Text;			
				thePassword = tbPassword.Text;

				if (AuthenticateUser(theUsername,thePassword)) 
				{
                    // Records login status "1" through UserInfo before any local state changes.
                    Login.SetUserLoggedIn(theUsername);
					Program.IsLogged = true;					
					Visible = false;
					Hide();
					Height = 0 ;
					Logger.Log("\nUpdate registry\n");

					MyRegistry reg=new MyRegistry();
					reg.Write("UserName",  tbUsername.Text );
					reg.Write("Password", tbPassword.Text);
					reg.Write("AutoSignUName", theUsername);
					reg.Write("AutoSignPwd", thePassword);
					Program.UserName = theUsername;
					Program.Password = thePassword;


					Logger.Log("\nUpdated login details in registry\n");

					Visible = false;
					Hide();
					Height = 0 ;
					// Opens the main window, then closes this dialog; Login_FormClosing clears
					// Program.LoginFlag.
					MusicalSearch musicalSearch = new MusicalSearch();
					musicalSearch.Show();
					Close();
				}
				else
				{
					errorProvider.SetError(btnLogin, ErrMsg);
				}
			}
			catch(Exception ex)
			{
				// Any failure here is only logged, and the dialog stays open.
				Logger.Log("Error in login form."+ex.Message);
			}
		}

		/// <summary>
		/// Checks the username first, then the password. The first empty field gets an error and
		/// false is returned. Clear() removes every error on the provider, including one left on
		/// btnLogin by an earlier failed attempt.
		/// </summary>
		private bool validateControls() 
		{
 
			if(tbUsername.Text == "")
			{
				errorProvider.SetError(tbUsername, "Enter user name");
				return false;
			}
			else
			{
				errorProvider.Clear();
			}
			if(tbPassword.Text == "")
			{
				errorProvider.SetError(tbPassword, "Enter password");
				return false;
			}
			else
			{
				errorProvider.Clear();
			}                      
			return true;
		}
		private	bool  AuthenticateUser(string UserName,string pwd)
		{
			try
			{				
                Logger.Log("....................................\n");
                Logger.Log("Function name=GetUserDetails");
                Logger.Log("starttime = " + DateTime.Now + " \n");
                DateTime st_time = DateTime.Now;
				// Reads the text boxes rather than the parameters; both hold the same values when
				// called from bLogin_Click.
				DataSet result = user.GetUserDetails(tbUsername.Text,tbPassword.Text);
                Logger.Log("endtime = " + DateTime.Now + " \n");
                DateTime end_time = DateTime.Now;
                Logger.Log("Time taken = " + (end_time - st_time) + " \n");

				// Any non-null DataSet with at least one table leads to true, even with no rows.
				// Null is handled as a connection failure, and an empty DataSet falls through to
				// false.
				if(result!= null && result.Tables.Count>0)
				{
				
			
					Program.UserLanguage="";
					Program.UserGenres="";				
					DataRow []foundRows;
					DataRow row;
					foundRows = result.Tables["root"].Select();
					
					// If there are several root rows, the last row's values are kept.
					for(int rind = 0;rind < foundRows.Length;rind++)
					{
						row = foundRows[rind];
											
						theUsername = row["username"].ToString();						
						thePassword = row["password"].ToString();
						Program.UserLanguage=row["language"].ToString().ToLower();
						Program.UserType = row["user_type"].ToString().ToLower();
					}

					// The genre table wins, and MusicLikes is read only when genre is missing.
					// Each value gets a trailing comma: rows Rock and Jazz give "Rock,Jazz,".
					if(result.Tables["genre"]!= null)
					{
						
						foundRows = result.Tables["genre"].Select();
						
						for(int rind = 0;rind < foundRows.Length;rind++)
						{
							row = foundRows[rind];							
							Program.UserGenres = Program.UserGenres + row["genre_Text"].ToString()+",";							
						}
					}
					else if(result.Tables["MusicLikes"]!= null)
					{
						
						foundRows = result.Tables["MusicLikes"].Select();
						
						for(int rind = 0;rind < foundRows.Length;rind++)
						{
							row = foundRows[rind];							
							Program.UserGenres = Program.UserGenres + row["genre"].ToString()+",";							
						}
					}
					return true;
				}
				else if(result == null)
				{
					connectionFailed = true;
                string Message=GetValueFromResource("mconnectedToServer","Ellelia encountered problem in connecting to server.The internet connectivity has been lost OR may be the website is temporarily unavailable.");				
                    System.Windows.Forms.MessageBox.Show(Message,"Ellelia");			
				}				
			}
			catch(Exception ex)
			{
				// A missing root table or column throws here; the message is logged and shown, and
				// false is returned.
				TaggOffline.Logger.Log  (ex.Message );				
				// An unreadable reply is shown as it is, not as wrong credentials alone.
				System.Windows.Forms.MessageBox.Show(ex.Message,"Ellelia");
			}     
			return false;
		}

        /// <summary>
        /// Static helpers that pass "1" for logged in and "0" for logged out to
        /// UserInfo.UpdateLoginStatus.
        /// </summary>
        public static void SetUserLoggedIn(String UserName)
        {
                                                
            UserInfo.UpdateLoginStatus(UserName,"1");
        }
        public static void SetUserLoggedOut(String UserName)
        {                                                
            UserInfo.UpdateLoginStatus(UserName, "0");
        }
        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }
        private void lnkForgotpwd_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Opens the configured URL with the shell's default handler. The appSettings key must
            // exist, otherwise ToString is called on null and throws.
            string URL = System.Configuration.ConfigurationManager.AppSettings["forgotPasswordUrl"].ToString();
            System.Diagnostics.Process.Start(URL);            
        }

        private void lnkSignup_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            string URL = System.Configuration.ConfigurationManager.AppSettings["userRegistrationUrl"].ToString();
            System.Diagnostics.Process.Start(URL);           
        }
        /// <summary>
        /// Applies resources to each control by its Name for the current culture, then recurses so
        /// nested controls are localized too.
        /// </summary>
        private void LocalizeControls(System.Windows.Forms.Control.ControlCollection cts)
        {

            foreach (System.Windows.Forms.Control c in cts)
            {

                string culture = System.Globalization.CultureInfo.CurrentCulture.Name;
                System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Login));
                resources.ApplyResources(c, c.Name, new System.Globalization.CultureInfo(culture));
                if (c.Controls.Count > 0) LocalizeControls(c.Controls);

            }

        }
        /// <summary>
        /// Sets the thread's UI culture to the current culture as a side effect. It then looks up
        /// the name in the TaggOffline.Login resources. A missing, empty or throwing lookup yields
        /// DefaultMessage.
        /// </summary>
        public string GetValueFromResource(string ResourceName, string DefaultMessage)
        {
            string str = DefaultMessage;
            try
            {
                System.Reflection.Assembly thisExe;
                thisExe = this.GetType().Assembly;
                System.Threading.Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.CurrentCulture;
                System.Resources.ResourceManager resMan = new System.Resources.ResourceManager("TaggOffline.Login", thisExe);
                str = resMan.GetString(ResourceName);
                if (str == null || str == "") str = DefaultMessage;

            }
            catch (Exception)
            {

            }
            return str;
        }
        private void Login_Resize(object sender, System.EventArgs e)
        {
            // Caps the form at 460 wide and 248 high; smaller sizes are left alone.
            if (this.Width > 460)
                this.Width = 460;
            if (this.Height > 248)
                this.Height = 248;
        }

        private void Login_FormClosing(object sender, FormClosingEventArgs e)
        {
            Program.LoginFlag = false;
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes designer components such as the ErrorProvider before the base form.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Designer layout. The Name set on each control here is the key LocalizeControls uses to
        /// apply resources.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Login));
            this.lPassword = new System.Windows.Forms.Label();
            this.lUsername = new System.Windows.Forms.Label();
            this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
            this.tbPassword = new System.Windows.Forms.TextBox();
            this.tbUsername = new System.Windows.Forms.TextBox();
            this.lnkSignup = new System.Windows.Forms.LinkLabel();
            this.lnkForgotpwd = new System.Windows.Forms.LinkLabel();
            this.btnLogin = new System.Windows.Forms.PictureBox();
            this.btnCancel = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btnLogin)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.btnCancel)).BeginInit();
            this.SuspendLayout();
            // 
            // lPassword
            // 
            this.lPassword.BackColor = System.Drawing.Color.Transparent;
            this.lPassword.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lPassword.Location = new System.Drawing.Point(86, 68);
            this.lPassword.Name = "lPassword";
            this.lPassword.Size = new System.Drawing.Size(90, 20);
            this.lPassword.TabIndex = 17;
            this.lPassword.Text = "Password:";
            // 
            // lUsername
            // 
            this.lUsername.BackColor = System.Drawing.Color.Transparent;
            this.lUsername.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lUsername.Location = new System.Drawing.Point(86, 19);
            this.lUsername.Name = "lUsername";
            this.lUsername.Size = new System.Drawing.Size(80, 20);
            this.lUsername.TabIndex = 16;
            this.lUsername.Text = "Username:";
            // 
            // errorProvider
            // 
            this.errorProvider.ContainerControl = this;
            // 
            // tbPassword
            // 
            this.tbPassword.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tbPassword.Location = new System.Drawing.Point(89, 91);
            this.tbPassword.Name = "tbPassword";
            this.tbPassword.Size = new System.Drawing.Size(270, 20);
            this.tbPassword.TabIndex = 13;
            // 
            // tbUsername
            // 
            this.tbUsername.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.tbUsername.Location = new System.Drawing.Point(89, 42);
            this.tbUsername.Name = "tbUsername";
            this.tbUsername.Size = new System.Drawing.Size(270, 20);
            this.tbUsername.TabIndex = 12;
            // 
            // lnkSignup
            // 
            this.lnkSignup.AutoSize = true;
            this.lnkSignup.BackColor = System.Drawing.Color.Transparent;
            this.lnkSignup.Location = new System.Drawing.Point(216, 114);
            this.lnkSignup.Name = "lnkSignup";
            this.lnkSignup.Size = new System.Drawing.Size(143, 13);
            this.lnkSignup.TabIndex = 19;
            this.lnkSignup.TabStop = true;
            this.lnkSignup.Text = "Log in to your account Ellelia";
            this.lnkSignup.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkSignup_LinkClicked);
            // 
            // lnkForgotpwd
            // 
            this.lnkForgotpwd.AutoSize = true;
            this.lnkForgotpwd.BackColor = System.Drawing.Color.Transparent;
            this.lnkForgotpwd.Location = new System.Drawing.Point(86, 114);
            this.lnkForgotpwd.Name = "lnkForgotpwd";
            this.lnkForgotpwd.Size = new System.Drawing.Size(114, 13);
            this.lnkForgotpwd.TabIndex = 20;
            this.lnkForgotpwd.TabStop = true;
            this.lnkForgotpwd.Text = "Forgot your password?";
            this.lnkForgotpwd.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkForgotpwd_LinkClicked);
            // 
            // btnLogin
            // 
            this.btnLogin.BackColor = System.Drawing.Color.Transparent;
            this.btnLogin.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnLogin.Image = global::TaggOffline.Properties.Resources.logIn_Normal_En;
            this.btnLogin.Location = new System.Drawing.Point(210, 146);
            this.btnLogin.Name = "btnLogin";
            this.btnLogin.Size = new System.Drawing.Size(149, 25);
            this.btnLogin.TabIndex = 21;
            this.btnLogin.TabStop = false;
            this.btnLogin.Click += new System.EventHandler(this.bLogin_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.BackColor = System.Drawing.Color.Transparent;
            this.btnCancel.Cursor = System.Windows.Forms.Cursors.Hand;
            this.btnCancel.Image = global::TaggOffline.Properties.Resources.logIn_Cancel_Normal_En;
            this.btnCancel.Location = new System.Drawing.Point(89, 149);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(95, 22);
            this.btnCancel.TabIndex = 22;
            this.btnCancel.TabStop = false;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // Login
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = global::TaggOffline.Properties.Resources.Login_Bg;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.ClientSize = new System.Drawing.Size(454, 216);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnLogin);
            this.Controls.Add(this.lnkForgotpwd);
            this.Controls.Add(this.lnkSignup);
            this.Controls.Add(this.lPassword);
            this.Controls.Add(this.lUsername);
            this.Controls.Add(this.tbPassword);
            this.Controls.Add(this.tbUsername);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Login";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Log in to Ellelia";
            this.Load += new System.EventHandler(this.Login_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Login_FormClosing);
            this.Resize += new System.EventHandler(this.Login_Resize);
            ((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btnLogin)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.btnCancel)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
