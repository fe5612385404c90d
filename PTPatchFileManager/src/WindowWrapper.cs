using System;
using System.Windows.Forms;

namespace PTPatchFileManager
{
	/// <summary>
	/// Wraps a window handle so that it can own a dialog
	/// </summary>
	public class WindowWrapper : IWin32Window
	{
		private IntPtr m_handle;

		public WindowWrapper(IntPtr handle)
		{
			this.m_handle = handle;
		}

		/// <summary>
		/// Handle to the wrapped window
		/// </summary>
		public IntPtr Handle
		{
			get { return this.m_handle; }
		}
	}
}
