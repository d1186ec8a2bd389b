/*
 * Sign-in form that checks that both fields are filled, then posts phone, password and school id
 * to the login API. On a non-null "result" it converts the result to UserData and opens LoadPage
 * modally with that user's encryption_key.
 */
using Newtonsoft.Json.Linq;
using Solleren;
using System;
using System.Collections.Specialized;
using System.Net;
using System.Text;
using System.Windows.Forms;

namespace TordaRio
{
    public class Login : Form
    {
        private Label phoneLabel;
        private TextBox phone;
        private Label passwordLabel;
        private TextBox password;
        private Button login;

        public Login()
        {
            InitializeComponent();
        }

        private void login_Click(object sender, EventArgs e)
        {
            // Only empty text is rejected here; input made of spaces still goes to the server.
            if (phone.Text.Length == 0 || password.Text.Length == 0)
            {
                MessageBox.Show("Enter your phone number and password.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            NameValueCollection values = new NameValueCollection { { "user_phone", phone.Text }, { "user_password", password.Text }, { "school_id", Constants.schoolId } };
            string output = Encoding.UTF8.GetString(new WebClient().UploadValues(Constants.loginApiUrl, values));
            JToken result = JObject.Parse(output)["result"];
            // Catches both a missing "result" property and an explicit JSON null. A reply that is
            // not JSON throws from Parse instead of reaching this check.
            if (result == null || result.Type == JTokenType.Null)
            {
                MessageBox.Show("Wrong phone number or password.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            UserData userData = result.ToObject<UserData>();
            // The form is hidden rather than closed, so it stays alive under the modal LoadPage,
            // whose closing exits the application.
            this.Hide();
            LoadPage LoadPage = new LoadPage(userData.encryption_key, userData);
            LoadPage.ShowDialog();
        }

        private void InitializeComponent()
        {
            this.phoneLabel = new System.Windows.Forms.Label();
            this.phone = new System.Windows.Forms.TextBox();
            this.passwordLabel = new System.Windows.Forms.Label();
            this.password = new System.Windows.Forms.TextBox();
            this.login = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // phoneLabel
            // 
            this.phoneLabel.Location = new System.Drawing.Point(30, 30);
            this.phoneLabel.Name = "phoneLabel";
            this.phoneLabel.Size = new System.Drawing.Size(100, 22);
            this.phoneLabel.Text = "Phone Number";
            // 
            // phone
            // 
            this.phone.Location = new System.Drawing.Point(140, 27);
            this.phone.Name = "phone";
            this.phone.Size = new System.Drawing.Size(200, 22);
            this.phone.TabIndex = 0;
            // 
            // passwordLabel
            // 
            this.passwordLabel.Location = new System.Drawing.Point(30, 70);
            this.passwordLabel.Name = "passwordLabel";
            this.passwordLabel.Size = new System.Drawing.Size(100, 22);
            this.passwordLabel.Text = "Password";
            // 
            // password
            // 
            this.password.Location = new System.Drawing.Point(140, 67);
            this.password.Name = "password";
            this.password.PasswordChar = '*';
            this.password.Size = new System.Drawing.Size(200, 22);
            this.password.TabIndex = 1;
            // 
            // login
            // 
            this.login.Location = new System.Drawing.Point(140, 110);
            this.login.Name = "login";
            this.login.Size = new System.Drawing.Size(100, 30);
            this.login.TabIndex = 2;
            this.login.Text = "Login";
            this.login.Click += new System.EventHandler(this.login_Click);
            // 
            // Login
            // 
            this.AcceptButton = this.login;
            this.ClientSize = new System.Drawing.Size(380, 170);
            this.Controls.Add(this.phoneLabel);
            this.Controls.Add(this.phone);
            this.Controls.Add(this.passwordLabel);
            this.Controls.Add(this.password);
            this.Controls.Add(this.login);
            this.Name = "Login";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Login";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
