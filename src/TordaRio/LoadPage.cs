/*
 * Shows a signed-in student's web view in an embedded Gecko browser and, while being constructed,
 * downloads the student's offline video list and stores it encrypted as prefs.edu under
 * Constants.localFilePath. The toolbar button hides this window and opens OfflineVideos modally
 * with the same key and user data. Closing this window exits the whole application.
 */
using Gecko;
using Solleren;
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace TordaRio
{
    public class LoadPage : Form
    {
        private string key;
        private UserData userData;
        private ToolStrip toolStrip;
        private ToolStripButton offlineVideos;
        private GeckoWebBrowser browser;

        public LoadPage(string key, UserData userData)
        {
            // Must run first, because browser only exists once InitializeComponent has created it.
            InitializeComponent();
            this.key = key;
            this.userData = userData;
            this.FormClosed += new FormClosedEventHandler(LoadPage_Closed);
            browser.Navigate(Constants.webviewUrl + userData.tbl_users_phone);
            // Runs synchronously inside the constructor, so the form waits on the upload, and a
            // failed request throws out of the constructor.
            savePrefs();
        }

        private void LoadPage_Closed(object sender, FormClosedEventArgs e)
        {
            // Login hides itself rather than closing, so this exit is what ends the process.
            Application.Exit();
        }

        private void savePrefs()
        {
            NameValueCollection values = new NameValueCollection { { "school_id", Constants.schoolId }, { "user_id", userData.tbl_users_id } };
            byte[] output = new WebClient().UploadValues(Constants.getOfflineVideosApiUrl, values);
            byte[] keys = Encoding.UTF8.GetBytes("YOUR_16_BYTE_KEY");
            RijndaelManaged encAlgo = new RijndaelManaged { Key = keys, IV = keys, Mode = CipherMode.CBC, Padding = PaddingMode.PKCS7 };
            Directory.CreateDirectory(Constants.localFilePath);
            // FileMode.Create overwrites any earlier prefs.edu. Disposing the CryptoStream writes
            // the final padded block, so the file is complete only after the using block ends.
            using (FileStream fileOut = new FileStream(Constants.localFilePath + "prefs.edu", FileMode.Create))
            using (CryptoStream encStream = new CryptoStream(fileOut, encAlgo.CreateEncryptor(), CryptoStreamMode.Write))
            {
                encStream.Write(output, 0, output.Length);
            }
        }

        private void offlineVideos_Click(object sender, EventArgs e)
        {
            this.Hide();
            OfflineVideos OfflineVideos = new OfflineVideos(key, userData);
            OfflineVideos.ShowDialog();
        }

        private void InitializeComponent()
        {
            this.toolStrip = new System.Windows.Forms.ToolStrip();
            this.offlineVideos = new System.Windows.Forms.ToolStripButton();
            this.browser = new Gecko.GeckoWebBrowser();
            this.toolStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip
            // 
            this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.offlineVideos });
            this.toolStrip.Location = new System.Drawing.Point(0, 0);
            this.toolStrip.Name = "toolStrip";
            this.toolStrip.Size = new System.Drawing.Size(1072, 31);
            this.toolStrip.TabIndex = 1;
            // 
            // offlineVideos
            // 
            this.offlineVideos.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.offlineVideos.Name = "offlineVideos";
            this.offlineVideos.Size = new System.Drawing.Size(110, 28);
            this.offlineVideos.Text = "Offline Videos";
            this.offlineVideos.Click += new System.EventHandler(this.offlineVideos_Click);
            // 
            // browser
            // 
            this.browser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.browser.Name = "browser";
            this.browser.TabIndex = 0;
            // 
            // LoadPage
            // 
            this.ClientSize = new System.Drawing.Size(1072, 567);
            this.Controls.Add(this.browser);
            this.Controls.Add(this.toolStrip);
            this.Name = "LoadPage";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Solleren";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.toolStrip.ResumeLayout(false);
            this.toolStrip.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
