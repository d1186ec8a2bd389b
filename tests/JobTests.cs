/*
 * Integration tests that drive the real forms against a local Python stub server. The School
 * fixture starts the server once for the class and points the API and data folder at it. Run
 * executes UI code on its own STA thread and answers the modal windows that code opens. SignIn and
 * Play build the login and player scenarios on top of Run and read private fields by reflection to
 * check the outcome.
 */
using AxWMPLib;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using TordaRio;
using Xunit;

// Runs the server replacement on the sample school of stubs/ (one student; Physics allowed, Chemistry disabled).
public class School : IDisposable
{
    public static readonly string Stubs = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/");
    public static readonly string Dir = Path.Combine(Path.GetTempPath(), "solleren-tests");
    public const string Key = "k7Qm2Xp9Lr4Tz8Wb";
    public static readonly UserData Student = new UserData { tbl_users_id = "101", tbl_users_phone = "5550100", encryption_key = Key };
    private Process server;

    public School()
    {
        // The tests look for prefs.edu under Dir/Solleren, which ties the saved file to this
        // variable.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Dir);
        Environment.SetEnvironmentVariable("SOLLEREN_API", "http://127.0.0.1:8765");
        server = Process.Start(new ProcessStartInfo("python3", Stubs + "server.py " + Stubs + "sample.json 8765") { UseShellExecute = false });
        // Polls the port up to 50 times, 100 ms apart, so it waits about 5 seconds. If the server
        // never answers, the loop simply ends.
        for (int i = 0; i < 50; i++)
        {
            try { new TcpClient("127.0.0.1", 8765).Close(); break; }
            catch (SocketException) { Thread.Sleep(100); }
        }
    }

    public void Dispose()
    {
        server.Kill();
    }
}

public class JobTests : IClassFixture<School>
{
    // Runs act on a new UI thread; chooses file in the file dialog, hides every other window that opens modally and gives them back.
    private static List<Form> Run(Action act, string file = null)
    {
        List<Form> opened = new List<Form>();
        Exception error = null;
        Thread thread = new Thread(() =>
        {
            // A WinForms timer ticks only through the thread's message loop, which ShowDialog and
            // MessageBox run while act is blocked. That is how the modal windows opened by act get
            // handled.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // Each modal form is handled only once, and hiding it ends its modal loop so that
                // act can continue.
                foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && !opened.Contains(f)).ToList())
                {
                    if (form.Text == "Browse Video File")
                    {
                        form.Controls.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = file;
                        form.Controls.OfType<Button>().First(b => b.Text == "Open").PerformClick();
                        // The file dialog is neither recorded nor hidden; clicking Open closes it
                        // with the chosen path.
                        continue;
                    }
                    opened.Add(form);
                    form.Hide();
                }
            };
            timer.Start();
            try { act(); }
            catch (Exception e) { error = e; }
            timer.Dispose();
        });
        // WinForms needs a single-threaded apartment for its controls and dialogs.
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        thread.Join();
        Assert.Null(error);
        return opened;
    }

    private static List<Form> SignIn(string phone, string password)
    {
        return Run(() =>
        {
            Login login = new Login();
            login.Show();
            login.Controls["phone"].Text = phone;
            login.Controls["password"].Text = password;
            ((Button)login.Controls["login"]).PerformClick();
        });
    }

    private static object Private(object form, string name)
    {
        return form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
    }

    // Opens the student's window (which saves prefs.edu), then the player; chooses stubs/NAME.ech with Open Video, opens times,
    // gives back the text the player was given and closes the player, which must leave nothing in the temp folder.
    private static string Play(string name, List<Form> opened, bool prefs = true, int opens = 1)
    {
        string played = null;
        // The temp folder is snapshotted here and compared at the end, so any file the player
        // writes there must be gone after Close.
        string[] temp = Directory.GetFiles(Path.GetTempPath());
        opened.AddRange(Run(() =>
        {
            // Only the constructor matters here: it runs savePrefs and writes prefs.edu, and the
            // form is never shown.
            new LoadPage(School.Key, School.Student).Dispose();
            if (!prefs)
            {
                File.Delete(Path.Combine(School.Dir, "Solleren/prefs.edu"));
            }
            // Mono's Application.Exit raises the player's FormClosing again, without end; a form that stays open stops it.
            Form guard = new Form();
            guard.FormClosing += (s, e) => e.Cancel = true;
            guard.Show();
            OfflineVideos player = new OfflineVideos(School.Key, School.Student);
            player.Show();
            for (int i = 0; i < opens; i++)
            {
                ((ToolStrip)player.Controls["toolStrip"]).Items["openVideo"].PerformClick();
            }
            string url = ((AxWindowsMediaPlayer)player.Controls["videoPlayer"]).URL;
            // An empty URL means nothing was loaded, which the refusal tests expect as "".
            played = url == "" ? "" : File.ReadAllText(url);
            player.Close();
            player.Dispose();
            guard.Dispose();
        }, School.Stubs + name + ".ech"));
        Assert.Equal(temp, Directory.GetFiles(Path.GetTempPath()));
        return played;
    }

    [Fact]
    public void SignInOpensTheStudentsWindow()
    {
        // Login is shown with Show, not modally, so the only recorded form is the LoadPage opened
        // by ShowDialog.
        Form page = Assert.IsType<LoadPage>(Assert.Single(SignIn("5550100", "secret")));
        Assert.Equal(School.Key, Private(page, "key"));
        Assert.Equal("101", ((UserData)Private(page, "userData")).tbl_users_id);
        // LoadPage navigates to the web view URL with the phone number appended.
        Assert.EndsWith("user_phone=5550100", page.Controls["browser"].Text);
    }

    [Fact]
    public void SignInRefusesWrongPasswordAndEmptyField()
    {
        Assert.Equal("Error", Assert.Single(SignIn("5550100", "wrong")).Text);
        // An empty password is refused locally, before any request is sent.
        Assert.Equal("Error", Assert.Single(SignIn("5550100", "")).Text);
    }

    [Fact]
    public void StudentsWindowSavesTheVideoListForThePlayer()
    {
        string prefs = null;
        Run(() =>
        {
            // Deleting the file first ensures that the file read back was written by this
            // LoadPage.
            File.Delete(Path.Combine(School.Dir, "Solleren/prefs.edu"));
            new LoadPage(School.Key, School.Student).Dispose();
            OfflineVideos player = new OfflineVideos(School.Key, School.Student);
            prefs = (string)typeof(OfflineVideos).GetMethod("getPrefs", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(player, new object[] { Path.Combine(School.Dir, "Solleren/prefs.edu") });
            player.Dispose();
        });
        JObject list = JObject.Parse(prefs);
        Assert.Equal("Chemistry", (string)list["DisableSubject"]);
        // Both subjects are saved, and the disabled one is named separately in DisableSubject.
        Assert.Equal(new[] { "Physics", "Chemistry" }, list["result"].Select(v => (string)v["subject_name"]));
    }

    [Fact]
    public void PlayerPlaysAnAllowedVideo()
    {
        List<Form> opened = new List<Form>();
        // Opening the video twice must still play the allowed video and raise no dialog.
        Assert.Equal("Sample lesson: Physics", Play("allowed", opened, opens: 2));
        Assert.Empty(opened);
    }

    [Theory]
    [InlineData("unlisted", true)]
    [InlineData("disabled", true)]
    [InlineData("allowed", false)]
    public void PlayerRefusesAVideoThatIsNotAllowed(string name, bool prefs)
    {
        List<Form> opened = new List<Form>();
        // Covers a video absent from the list, a video in the disabled subject, and an allowed
        // video with prefs.edu deleted. Each case must leave the URL empty and show exactly one
        // Error box.
        Assert.Equal("", Play(name, opened, prefs));
        Assert.Equal("Error", Assert.Single(opened).Text);
    }
}
