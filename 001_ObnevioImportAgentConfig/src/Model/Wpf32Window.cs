/*
 * Wraps a WPF Window's native handle as a Windows Forms IWin32Window, so WinForms APIs can take a
 * WPF window as owner; the handle is read once, when it is wrapped.
 */
using System;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows;

namespace Obnevio.ImportAgent.Config.Model
{
	internal class Wpf32Window : System.Windows.Forms.IWin32Window
	{
		public IntPtr Handle { get; private set; }
		public Wpf32Window(Window wpfWindow)
		{
			this.Handle = new WindowInteropHelper(wpfWindow).Handle;
		}
	}
	public static class WindowExtensions
	{
		public static System.Windows.Forms.IWin32Window GetWin32Window(this Window parent)
		{
			return new Wpf32Window(parent);
		}
	}
}
