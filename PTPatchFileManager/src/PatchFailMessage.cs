using System.Drawing;
using System.Windows.Forms;

namespace PTPatchFileManager
{
	/// <summary>
	/// Tells the user that the patch failed twice and asks whether to restart the computer now
	/// </summary>
	public class PatchFailMessage : Form
	{
		public PatchFailMessage()
		{
			Label message = new Label()
			{
				Text = "The patch could not be applied after two attempts. Restarting the computer releases the files that are in use.\r\n\r\n"
					+ "Do you want to restart the computer now? Apply the patch again after the restart.",
				Location = new Point(12, 12),
				Size = new Size(360, 96)
			};
			Button rebootButton = new Button() { Text = "&Restart Now", DialogResult = DialogResult.Yes, Location = new Point(176, 118), Size = new Size(95, 25) };
			Button dontRebootButton = new Button() { Text = "Restart &Later", DialogResult = DialogResult.No, Location = new Point(277, 118), Size = new Size(95, 25) };

			this.Text = "Patch Failed";
			this.ClientSize = new Size(384, 155);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.CancelButton = dontRebootButton;
			this.Controls.AddRange(new Control[] { message, rebootButton, dontRebootButton });
		}

		/// <summary>
		/// True when the user chose to restart the computer now
		/// </summary>
		public bool WillReboot
		{
			get { return this.DialogResult == DialogResult.Yes; }
		}
	}
}
