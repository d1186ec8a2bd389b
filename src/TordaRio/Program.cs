/*
 * Starts Gecko's XPCOM runtime from the app folder, then runs Login as the main form.
 */
using System.Windows.Forms;
using Gecko;
using System;

namespace TordaRio
{
	static class Program
	{
		[STAThread]
		static void Main()
		{
			Xpcom.Initialize(AppDomain.CurrentDomain.BaseDirectory);
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new Login());
		}
	}
}
