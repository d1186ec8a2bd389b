/*
 * Plays protected videos offline. The user picks a .ech file, and the form decrypts a local prefs
 * file to get the allowed video hashes and the disabled subjects. It checks the picked file's MD5
 * against that list, and only on a match decrypts the video with the session key into a random
 * temp .mp4 for the embedded Windows Media Player. The outputFile field is the one temp file the
 * form owns; it is deleted before each new decryption and on close. Decryption runs on the UI
 * thread and pumps messages with Application.DoEvents so the marquee bar keeps animating.
 */
using AxWMPLib;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using WMPLib;

namespace TordaRio
{
    public class OfflineVideos : Form
    {
        /// <summary>
        /// Its UTF-8 bytes become both the AES key and the IV in FileDecrypt, so it must encode to
        /// exactly 16 bytes.
        /// </summary>
        private string key;
        private UserData userData;
        private ToolStrip toolStrip;
        private ToolStripButton openVideo;
        private ProgressBar progressBar;
        private AxWindowsMediaPlayer videoPlayer;
        private ToolStripButton back;

        [DllImport("user32.dll")]
        public static extern uint SetWindowDisplayAffinity(IntPtr hwnd, uint dwAffinity);

        /// <summary>
        /// Starts as a random path with no file behind it, so the first File.Delete in
        /// openVideo_Click or Player_Closed does nothing; File.Delete does not throw for a missing
        /// file.
        /// </summary>
        private string outputFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".mp4");

        private System.ComponentModel.IContainer components = null;

        public OfflineVideos(string key, UserData userData)
        {
            InitializeComponent();
            Application.EnableVisualStyles();
            this.key = key;
            this.userData = userData;
            this.FormClosing += new FormClosingEventHandler(Player_Closed);
            progressBar.Visible = false;
            // Reading Handle here creates the native window, which SetWindowDisplayAffinity needs.
            SetWindowDisplayAffinity(this.Handle, 0x00000001);
        }

        /// <summary>
        /// Closes the player before deleting the temp .mp4 so the file is no longer held open, then
        /// exits the whole application.
        /// </summary>
        private void Player_Closed(object sender, FormClosingEventArgs e)
        {
            videoPlayer.close();
            File.Delete(outputFile);
            Application.Exit();
        }

        private void openVideo_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                InitialDirectory = "shell:MyComputerFolder",
                Title = "Browse Video File",
                CheckFileExists = true,
                CheckPathExists = true,
                DefaultExt = "mp4",
                Filter = "Solleren Video Files|*.ech",
                FilterIndex = 2,
                RestoreDirectory = true,
                ReadOnlyChecked = true,
                ShowReadOnly = true
            };
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                progressBar.Visible = true;
                string inputFile = openFileDialog.FileName;
                // Without this prefs file the video is refused before any hashing or decryption.
                string PREFSFILE = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Solleren" + "\\prefs.edu";
                if (!File.Exists(PREFSFILE))
                {
                    MessageBox.Show("You are not allowed to play this video.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    progressBar.Visible = false;
                    return;
                }
                string output = getPrefs(PREFSFILE);
                bool isVisible = false;
                dynamic jsonDynamicObject = JObject.Parse(output);
                string disableSubject = (string)jsonDynamicObject["DisableSubject"];
                // A null result is detected by a text match on the re-serialized JSON; isVisible
                // then stays false and the file is refused.
                if (!jsonDynamicObject.ToString().Contains("\"result\": null"))
                {
                    JArray subjects = jsonDynamicObject["result"];
                    List<VideoData> videoData = JsonConvert.DeserializeObject<List<VideoData>>(subjects.ToString());
                    for (int i = 0; i < videoData.Count; i++)
                    {
                        // Access needs an entry whose description equals the file's lowercase hex
                        // MD5 and whose subject_name is not a substring of DisableSubject; for
                        // example, DisableSubject "Math,Physics" blocks subject "Math".
                        if (videoData[i].tbl_school_downloadablevideo_desc != null && videoData[i].tbl_school_downloadablevideo_desc.Equals(getHash(inputFile)))
                        {
                            if (!disableSubject.Contains(videoData[i].subject_name))
                            {
                                isVisible = true;
                                Console.WriteLine(isVisible);
                                break;
                            }
                        }
                    }
                }
                if (isVisible)
                {
                    // Closes the player and deletes the previous temp file, then picks a fresh
                    // random path so each playback gets its own file.
                    videoPlayer.close();
                    File.Delete(outputFile);
                    outputFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".mp4");
                    FileDecrypt(inputFile, outputFile, key);
                }
                else
                {
                    MessageBox.Show("You are not allowed to play this video.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    progressBar.Visible = false;
                }

            }
        }

        /// <summary>
        /// Streams the file through MD5 and formats each byte with x2, giving 32 lowercase hex
        /// characters; for example, byte 0x0A becomes "0a". The caller's Equals is case-sensitive,
        /// so the stored hashes must use the same format.
        /// </summary>
        private static String getHash(string filename)
        {
            byte[] data = null;
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
            using (var fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                data = md5.ComputeHash(fileStream);
            }

            StringBuilder sBuilder = new StringBuilder();

            for (int i = 0; i < data.Length; i++)
                sBuilder.Append(data[i].ToString("x2"));
            return sBuilder.ToString();
        }
        private void videoPlayer_Enter(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Decrypts with AES-128 CBC and PKCS7, using a fixed UTF-8 key that is also the IV. The
        /// plaintext goes to a random temp .txt, which is read back as text and then deleted.
        /// </summary>
        private string getPrefs(string input)
        {
            var prefsOutput = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".txt");
            byte[] keys = Encoding.UTF8.GetBytes("YOUR_16_BYTE_KEY");
            FileStream fileIn = new FileStream(input, FileMode.Open);
            RijndaelManaged encAlgo = new RijndaelManaged();
            encAlgo.KeySize = 128;
            encAlgo.BlockSize = 128;
            encAlgo.Padding = PaddingMode.PKCS7;
            encAlgo.Key = keys;
            encAlgo.IV = keys;
            encAlgo.Mode = CipherMode.CBC;
            CryptoStream decStream = new CryptoStream(fileIn, encAlgo.CreateDecryptor(), CryptoStreamMode.Read);
            FileStream filedec = new FileStream(prefsOutput, FileMode.Create);
            int read;
            var buffer = new Byte[1048576];
            try
            {
                // Read returns 0 at end of stream. Errors are only logged, so a bad prefs file can
                // yield partial or empty text that the caller's JObject.Parse may reject.
                while ((read = decStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    Application.DoEvents();
                    filedec.Write(buffer, 0, read);
                }
            }
            catch (CryptographicException exception)
            {
                Console.WriteLine("CryptographicException error: " + exception.Message);
            }
            catch (Exception exception)
            {
                Console.WriteLine("Error: " + exception.Message);
            }
            // Closing the CryptoStream flushes the final block and can throw on bad padding, so it
            // gets its own try. The finally still closes both file streams so the temp file can be
            // read and deleted.
            try
            {
                decStream.Close();
            }
            catch (Exception exception)
            {
                Console.WriteLine("Error by closing CryptoStream: " + exception.Message);
            }
            finally
            {
                filedec.Close();
                fileIn.Close();
            }

            string prefs = File.ReadAllText(prefsOutput);
            File.Delete(prefsOutput);
            return prefs;
        }

        /// <summary>
        /// Uses the same cipher setup as getPrefs but keys it with password. Open Video is disabled
        /// so DoEvents cannot start a second decryption midway.
        /// </summary>
        private void FileDecrypt(string inputFile, string outputFile, string password)
        {
            byte[] keys = Encoding.UTF8.GetBytes(password);
            FileStream fileIn = new FileStream(inputFile, FileMode.Open);
            RijndaelManaged encAlgo = new RijndaelManaged();
            encAlgo.KeySize = 128;
            encAlgo.BlockSize = 128;
            encAlgo.Padding = PaddingMode.PKCS7;
            encAlgo.Key = keys;
            encAlgo.IV = keys;
            encAlgo.Mode = CipherMode.CBC;
            CryptoStream decStream = new CryptoStream(fileIn, encAlgo.CreateDecryptor(), CryptoStreamMode.Read);
            FileStream filedec = new FileStream(outputFile, FileMode.Create);
            int read;
            var buffer = new Byte[1048576];
            openVideo.Enabled = false;
            try
            {
                while ((read = decStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    Application.DoEvents();
                    filedec.Write(buffer, 0, read);
                }
            }
            catch (CryptographicException exception)
            {
                Console.WriteLine("CryptographicException error: " + exception.Message);
                MessageBox.Show("You are not allowed to play this video.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // This assigns the parameter, not the field, so the finally block gives the player
                // an empty URL, and the partly written file stays at the field's path until the
                // next open or close deletes it.
                outputFile = "";
            }
            catch (Exception exception)
            {
                Console.WriteLine("Error: " + exception.Message);
                MessageBox.Show(exception.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                outputFile = "";
            }
            try
            {
                decStream.Close();
            }
            catch (Exception exception)
            {
                Console.WriteLine("Error by closing CryptoStream: " + exception.Message);
            }
            finally
            {
                filedec.Close();
                fileIn.Close();
                progressBar.Visible = false;
                openVideo.Enabled = true;
                this.videoPlayer.URL = outputFile;
                this.WindowState = FormWindowState.Maximized;
            }
        }

        private void back_Click(object sender, EventArgs e)
        {
            // Hides this form and shows LoadPage modally with the same key and user data;
            // ShowDialog blocks here until that form closes.
            this.Hide();
            LoadPage LoadPage = new LoadPage(key, userData);
            LoadPage.ShowDialog();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OfflineVideos));
            this.toolStrip = new System.Windows.Forms.ToolStrip();
            this.openVideo = new System.Windows.Forms.ToolStripButton();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.videoPlayer = new AxWMPLib.AxWindowsMediaPlayer();
            this.back = new System.Windows.Forms.ToolStripButton();
            this.toolStrip.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.videoPlayer)).BeginInit();
            this.SuspendLayout();
            // 
            // toolStrip
            // 
            this.toolStrip.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.back, this.openVideo });
            this.toolStrip.Location = new System.Drawing.Point(0, 0);
            this.toolStrip.Name = "toolStrip";
            this.toolStrip.Size = new System.Drawing.Size(1072, 31);
            this.toolStrip.TabIndex = 1;
            this.toolStrip.Text = "toolStrip";

            // 
            // openVideo
            // 
            this.openVideo.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.openVideo.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.openVideo.Name = "openVideo";
            this.openVideo.Size = new System.Drawing.Size(92, 28);
            this.openVideo.Text = "Open Video";
            this.openVideo.Click += new System.EventHandler(this.openVideo_Click);

            // 
            // progressBar
            // 
            this.progressBar.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.progressBar.Location = new System.Drawing.Point(336, 271);
            this.progressBar.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.progressBar.MarqueeAnimationSpeed = 10;
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(400, 25);
            this.progressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
            this.progressBar.TabIndex = 2;
            // 
            // videoPlayer
            // 
            this.videoPlayer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.videoPlayer.Enabled = true;
            this.videoPlayer.Location = new System.Drawing.Point(0, 0);
            this.videoPlayer.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.videoPlayer.Name = "videoPlayer";
            this.videoPlayer.OcxState = ((System.Windows.Forms.AxHost.State)(resources.GetObject("videoPlayer.OcxState")));
            this.videoPlayer.Size = new System.Drawing.Size(1072, 567);
            this.videoPlayer.TabIndex = 0;
            this.videoPlayer.Enter += new System.EventHandler(this.videoPlayer_Enter);
            // 
            // back
            // 
            this.back.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.back.Image = global::Solleren.Properties.Resources.backward;
            this.back.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.back.Name = "back";
            this.back.Size = new System.Drawing.Size(29, 28);
            this.back.Text = "Back";
            this.back.Click += new System.EventHandler(this.back_Click);
            // 
            // OfflineVideos
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1072, 567);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.toolStrip);
            this.Controls.Add(this.videoPlayer);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.Name = "OfflineVideos";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Offline Videos Player";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.toolStrip.ResumeLayout(false);
            this.toolStrip.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.videoPlayer)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
    /// <summary>
    /// Shape of each entry in the prefs result array; only these two properties are read.
    /// </summary>
    internal class VideoData
    {
        public string tbl_school_downloadablevideo_desc { get; set; }
        public string subject_name { get; set; }
    }

    /// <summary>
    /// OfflineVideos only stores this record and passes it on to LoadPage.
    /// </summary>
    public class UserData
    {
        public string tbl_users_name { get; set; }
        public string tbl_users_id { get; set; }
        public string tbl_users_img { get; set; }
        public string tbl_users_phone_status { get; set; }
        public string tbl_stnt_prsnl_data_section { get; set; }
        public string encryption_key { get; set; }
        public string tbl_users_type { get; set; }
        public string windows_id { get; set; }
        public string tbl_users_phone { get; set; }
        public string tbl_users_password { get; set; }
        public string tbl_role_id { get; set; }
        public string webapp_lock_permission { get; set; }
    }
}
