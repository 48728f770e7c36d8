// Stand-in for the .NET Compact Framework assembly Microsoft.WindowsCE.Forms: MessageWindow and
// Message as the program's MessageListener uses them. The window is a real hidden window that
// gets its messages through the program's message loop. The red button and the power button are
// instrument hardware whose CE drivers post messages 30000 and 30005 to it; as their stand-in,
// F12 pressed in the program posts 30000 and F11 posts 30005 to the window.
using System;
using System.Threading;
using System.Windows.Forms;

namespace Microsoft.WindowsCE.Forms
{
	public struct Message
	{
		public int Msg;
	}

	public class MessageWindow : IDisposable
	{
		private const int WM_KEYDOWN = 0x100;
		private Window mobjWindow;
		private KeyFilter mobjFilter;

		public MessageWindow()
		{
			mobjWindow = new Window(this);
			CreateParams objParams = new CreateParams();
			objParams.Caption = "";
			mobjWindow.CreateHandle(objParams);
			mobjFilter = new KeyFilter(this, SynchronizationContext.Current);
			Application.AddMessageFilter(mobjFilter);
		}

		public IntPtr Hwnd
		{
			get { return mobjWindow.Handle; }
		}

		protected virtual void WndProc(ref Message m)
		{
		}

		public void Dispose()
		{
			Application.RemoveMessageFilter(mobjFilter);
			mobjWindow.DestroyHandle();
		}

		private class Window : NativeWindow
		{
			private MessageWindow mobjOwner;

			public Window(MessageWindow pobjOwner)
			{
				mobjOwner = pobjOwner;
			}

			public void Deliver(ref System.Windows.Forms.Message m)
			{
				WndProc(ref m);
			}

			protected override void WndProc(ref System.Windows.Forms.Message m)
			{
				Message msg = new Message();
				msg.Msg = m.Msg;
				mobjOwner.WndProc(ref msg);
				base.WndProc(ref m);
			}
		}

		private class KeyFilter : IMessageFilter
		{
			private MessageWindow mobjOwner;
			private SynchronizationContext mobjContext;

			public KeyFilter(MessageWindow pobjOwner, SynchronizationContext pobjContext)
			{
				mobjOwner = pobjOwner;
				mobjContext = pobjContext;
			}

			public bool PreFilterMessage(ref System.Windows.Forms.Message m)
			{
				if (m.Msg != WM_KEYDOWN || mobjContext == null)
					return false;
				Keys key = (Keys)(int)m.WParam & Keys.KeyCode;
				if (key != Keys.F12 && key != Keys.F11)
					return false;
				int intMsg = key == Keys.F12 ? 30000 : 30005;
				mobjContext.Post(delegate
				{
					System.Windows.Forms.Message objMsg = System.Windows.Forms.Message.Create(mobjOwner.Hwnd, intMsg, IntPtr.Zero, IntPtr.Zero);
					mobjOwner.mobjWindow.Deliver(ref objMsg);
				}, null);
				return true;
			}
		}
	}
}
