/*
 * Exposes a raw native window handle through the Windows Forms IWin32Window interface.
 */
namespace SFB
{
	using System;

	public class WindowWrapper : System.Windows.Forms.IWin32Window
	{
		private IntPtr _hwnd;

		public WindowWrapper(IntPtr handle)
		{
			_hwnd = handle;
		}

		public IntPtr Handle
		{
			get { return _hwnd; }
		}
	}
}
