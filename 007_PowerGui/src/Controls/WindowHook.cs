using System;
using System.Runtime.InteropServices;

namespace PowerGui.Controls
{
	/// <summary>
	/// The kinds of thread hook a <see cref="WindowHook"/> installs (WH_*).
	/// </summary>
	public enum WindowHookType
	{
		CALLWNDPROC = 4,
		MOUSE = 7
	}

	/// <summary>
	/// Hook codes passed to a hook procedure.
	/// </summary>
	public static class HookProc
	{
		/// <summary>
		/// The hook holds a message to look at.
		/// </summary>
		public const int HC_ACTION = 0;
	}

	/// <summary>
	/// The call of a hook procedure; lParam points at the hook's structure.
	/// </summary>
	public class HookEventArgs : EventArgs
	{
		int code;
		IntPtr wParam;
		IntPtr lParam;
		bool handled;

		public HookEventArgs(int code, IntPtr wParam, IntPtr lParam)
		{
			this.code = code;
			this.wParam = wParam;
			this.lParam = lParam;
		}

		public int Code { get { return code; } }
		public IntPtr WParam { get { return wParam; } }
		public IntPtr LParam { get { return lParam; } }

		/// <summary>
		/// Set by a handler that has dealt with the message, for the handlers after it.
		/// </summary>
		public bool Handled
		{
			get { return handled; }
			set { handled = value; }
		}
	}

	/// <summary>
	/// A Windows hook on the calling thread (SetWindowsHookEx). It is installed while
	/// <see cref="EventHook"/> has handlers and removed when the last one goes.
	/// </summary>
	public class WindowHook
	{
		delegate int HookProcedure(int code, IntPtr wParam, IntPtr lParam);

		[DllImport("USER32")]
		extern static IntPtr SetWindowsHookEx(int idHook, HookProcedure lpfn, IntPtr hMod, int dwThreadId);

		[DllImport("USER32")]
		extern static bool UnhookWindowsHookEx(IntPtr hhk);

		[DllImport("USER32")]
		extern static int CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

		readonly WindowHookType type;
		// Kept in a field so the collector does not take the delegate while it is hooked.
		readonly HookProcedure procedure;
		IntPtr hook;
		EventHandler<HookEventArgs> handlers;

		public WindowHook(WindowHookType type)
		{
			this.type = type;
			procedure = new HookProcedure(CoreHookProc);
		}

		public event EventHandler<HookEventArgs> EventHook
		{
			add
			{
				if (handlers == null)
				{
#pragma warning disable 618
					hook = SetWindowsHookEx((int)type, procedure, IntPtr.Zero, AppDomain.GetCurrentThreadId());
#pragma warning restore 618
				}
				handlers += value;
			}
			remove
			{
				handlers -= value;
				if (handlers == null && hook != IntPtr.Zero)
				{
					UnhookWindowsHookEx(hook);
					hook = IntPtr.Zero;
				}
			}
		}

		int CoreHookProc(int code, IntPtr wParam, IntPtr lParam)
		{
			if (code >= 0 && handlers != null)
				handlers(this, new HookEventArgs(code, wParam, lParam));
			return CallNextHookEx(hook, code, wParam, lParam);
		}
	}
}
