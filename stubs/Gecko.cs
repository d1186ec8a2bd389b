// Stand-in for the Gecko browser engine, which does not run here: the browser control only shows the address it was sent to.
using System.Windows.Forms;

namespace Gecko
{
    public static class Xpcom
    {
        public static void Initialize(string binDirectory)
        {
        }
    }

    public class GeckoWebBrowser : Label
    {
        public void Navigate(string url)
        {
            Text = url;
        }
    }
}
