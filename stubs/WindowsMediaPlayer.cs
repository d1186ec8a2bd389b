// Stand-in for the Windows Media Player control, which does not run here: the player only shows the file it was given to play.
using System.ComponentModel;
using System.Windows.Forms;

namespace AxWMPLib
{
    public class AxWindowsMediaPlayer : Label, ISupportInitialize
    {
        public AxWindowsMediaPlayer()
        {
            TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
        }

        public AxHost.State OcxState { get; set; }

        public string URL
        {
            get { return Text; }
            set { Text = value; }
        }

        public void close()
        {
            URL = "";
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }
}

namespace WMPLib
{
    public enum WMPPlayState
    {
        wmppsUndefined
    }
}
