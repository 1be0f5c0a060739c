/*
 * Shows a topmost splash form modally on its own thread and lets another thread close it.
 * ShowSplash acts only on its first call; HideSplash waits for the window handle, then queues
 * Close on the splash thread.
 */
using System.Windows.Forms;
using System.Threading;
using System.Reflection;

namespace PowerGui.Controls
{
	public class SplashForm : Form
	{
		Thread localUiThread;

		public void ShowSplash()
		{
			if (localUiThread != null)
				return;

			localUiThread = new Thread(delegate() {
				this.TopMost=true;
				this.ShowDialog();
			});
			localUiThread.Name = "SplashForm";
			localUiThread.Priority = ThreadPriority.AboveNormal;
			localUiThread.Start();
		}

		public void HideSplash()
		{
			if (localUiThread == null)
				return;

			// Wait until the splash thread has created the window, since BeginInvoke needs a handle.
			while (!this.IsHandleCreated && localUiThread.IsAlive)
				Thread.Sleep(10);
			if (!this.IsHandleCreated)
				return;

			this.BeginInvoke(new MethodInvoker(delegate() {
				if (this.IsDisposed)
					return;
				this.Close();
			}));
		}
	}
}
