using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace PTPatchFileManager
{
	public class UIController
	{
		/// <summary>
		/// User32 API call for obtaining a handle to the active window
		/// </summary>
		/// <returns>Handle to the current active window</returns>
		[DllImport("user32.dll")]
		static extern IntPtr GetActiveWindow();

		/// <summary>
		/// Creates the patch fail attempt message if the patch fails twice.
		///
		/// note: This function should never be called unless the patch failed and should be called
		/// within the 'right hook'
		/// </summary>
		/// <returns>The users intended UI action (this value is replaced in the batch file)</returns>
		public string ShowPatchFailMessage()
		{
			using (PatchFailMessage patchFailMsg = new PatchFailMessage())
			{
				patchFailMsg.ShowDialog(new WindowWrapper(GetActiveWindow()));
				return patchFailMsg.WillReboot ? "Reboot" : "Dont_Reboot";
			}
		}
	}
}
