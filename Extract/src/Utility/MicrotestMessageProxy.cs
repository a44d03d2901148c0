using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using ExtractCore.Utility;

namespace Extract.Utility
{
    /// <summary>
    /// Talks to the practice system by registered window messages. A hidden window with the given
    /// name runs on its own STA thread with a message loop (the console host has none). Each
    /// registered message that arrives runs its action; WM_COPYDATA replies are handed to the
    /// data handler. SendMessage broadcasts a registered message with this window's handle as
    /// wParam, so the receiver knows where to send its WM_COPYDATA reply.
    /// </summary>
    public class MicrotestMessageProxy
    {
        public class CopyDataEventArgs : EventArgs
        {
            public string Data;

            public CopyDataEventArgs(string data)
            {
                Data = data;
            }
        }

        private const int WM_COPYDATA = 0x004A;
        private static readonly IntPtr HWND_BROADCAST = new IntPtr(0xFFFF);

        [StructLayout(LayoutKind.Sequential)]
        private struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int RegisterWindowMessage(string lpString);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        private class MessageWindow : NativeWindow
        {
            private MicrotestMessageProxy _owner;

            public MessageWindow(MicrotestMessageProxy owner, string name)
            {
                _owner = owner;
                CreateHandle(new CreateParams() { Caption = name });
            }

            protected override void WndProc(ref Message m)
            {
                if (m.Msg == WM_COPYDATA)
                {
                    var data = (COPYDATASTRUCT)Marshal.PtrToStructure(m.LParam, typeof(COPYDATASTRUCT));
                    string text = data.cbData > 0 ? Marshal.PtrToStringAnsi(data.lpData, data.cbData).TrimEnd('\0') : null;
                    _owner._copyDataHandler?.Invoke(_owner, new CopyDataEventArgs(text));
                    m.Result = new IntPtr(1);
                    return;
                }

                Action action;
                if (_owner._actions.TryGetValue(m.Msg, out action))
                {
                    action?.Invoke();
                    return;
                }

                base.WndProc(ref m);
            }
        }

        private EventHandler<CopyDataEventArgs> _copyDataHandler;
        private Dictionary<int, Action> _actions = new Dictionary<int, Action>();
        private Dictionary<string, int> _messageIds = new Dictionary<string, int>();
        private MessageWindow _window;

        public MicrotestMessageProxy(string windowName, EventHandler<CopyDataEventArgs> copyDataHandler)
        {
            _copyDataHandler = copyDataHandler;

            var created = new ManualResetEvent(false);
            var thread = new Thread(() =>
            {
                _window = new MessageWindow(this, windowName);
                created.Set();
                Application.Run();
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            created.WaitOne();
        }

        /// <summary>
        /// Registers each message name with the system; an action, where given, runs when that
        /// message arrives.
        /// </summary>
        public void RegisterMessages(Dictionary<string, Action> messages)
        {
            foreach (var message in messages)
            {
                int id = RegisterWindowMessage(message.Key);
                _messageIds[message.Key] = id;
                _actions[id] = message.Value;
                RLog.Debug("Registered message " + message.Key + ": " + id);
            }
        }

        public void SendMessage(string registeredMsgName)
        {
            int id;
            if (!_messageIds.TryGetValue(registeredMsgName, out id))
            {
                id = RegisterWindowMessage(registeredMsgName);
                _messageIds[registeredMsgName] = id;
            }
            PostMessage(HWND_BROADCAST, id, _window.Handle, IntPtr.Zero);
        }
    }
}
