using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;

namespace aqua.Tests.Server
{
    /// <summary>
    /// The desktop client's forms driven as a user drives them, on one UI thread of the test
    /// process (the client's AppDomain): values put into the editors, buttons clicked, modal
    /// dialogs answered from a timer of that thread while they run their own message loop.
    /// Needs a display (xvfb-run).
    /// </summary>
    internal static class ClientUi
    {
        private static readonly BlockingCollection<Action> _Work = new BlockingCollection<Action>();
        private static readonly List<Exception> _Errors = new List<Exception>();

        static ClientUi()
        {
            var thread = new Thread(() =>
            {
                // An exception in an event of the message loop (a timer answering a dialog) ends
                // up here instead of in a dialog; Run hands it on to the test.
                Application.ThreadException += (s, e) => _Errors.Add(e.Exception);
                foreach (Action action in _Work.GetConsumingEnumerable())
                {
                    action();
                }
            }) { IsBackground = true, Name = "Client UI" };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        /// <summary>Runs the user's steps on the UI thread and waits for them.</summary>
        public static void Run(Action _steps)
        {
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                _Work.Add(() =>
                {
                    try
                    {
                        _steps();
                        error = TakeErrors().FirstOrDefault();
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    done.Set();
                });
                if (!done.Wait(TimeSpan.FromMinutes(2)))
                {
                    throw new TimeoutException("The client's UI did not finish (a dialog left open?) " + string.Join(Environment.NewLine, _Errors)
                        + string.Join(", ", Application.OpenForms.Cast<Form>().ToList().Select(f => f.GetType().Name + " '" + f.Text + "'")));
                }
            }
            if (error != null)
            {
                ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        /// <summary>The exceptions the message loop caught since the last call.</summary>
        public static IList<Exception> TakeErrors()
        {
            var errors = _Errors.ToList();
            _Errors.Clear();
            return errors;
        }

        /// <summary>Lets the UI work until the condition holds.</summary>
        public static void WaitFor(Func<bool> _condition, int _timeoutMs = 30000)
        {
            var watch = Stopwatch.StartNew();
            while (!_condition())
            {
                if (watch.ElapsedMilliseconds > _timeoutMs)
                {
                    throw new TimeoutException("The client's UI did not get there in time");
                }
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Answers the next shown form that matches once it is up (also a modal one, which runs
        /// the UI thread's message loop itself).
        /// </summary>
        public static void WhenShown(Func<Form, bool> _match, Action<Form> _answer)
        {
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                Form form = Application.OpenForms.Cast<Form>().ToList().FirstOrDefault(f => f.Visible && _match(f));
                if (form != null)
                {
                    timer.Stop();
                    timer.Dispose();
                    Input(() => _answer(form));
                }
            };
            timer.Start();
        }

        /// <summary>
        /// The user's input as the message loop dispatches it: what it throws goes to the
        /// application's ThreadException handlers (the program's and the recorder above).
        /// </summary>
        public static void Input(Action _input)
        {
            try
            {
                _input();
            }
            catch (Exception e)
            {
                Application.OnThreadException(e);
            }
        }

        /// <summary>Answers the next message box by clicking the button; its caption goes into _shown.</summary>
        public static void AnswerMessageBox(string _button, List<string> _shown)
        {
            WhenShown(f => f.GetType().Name == "MessageBoxForm", f =>
            {
                _shown.Add(f.Text);
                Button(f, _button).PerformClick();
            });
        }

        /// <summary>
        /// Clicks with the mouse on a control (at a point of it, its middle by default), where it
        /// is seen inside its window: the press and release go to the control under the pointer,
        /// which takes the focus first (its window is not activated under Xvfb, with no window
        /// manager) and then acts as on a real click.
        /// </summary>
        public static void Click(Control _control, Point? _at = null)
        {
            Form form = _control.FindForm();
            Point screen = _control.PointToScreen(_at ?? new Point(_control.Width / 2, _control.Height / 2));
            Control target = form.ClientRectangle.Contains(form.PointToClient(screen)) ? form : null;
            for (Control child = target; child != null; child = child.GetChildAtPoint(child.PointToClient(screen), GetChildAtPointSkip.Invisible))
            {
                target = child;
            }
            if (target == null || (target != _control && !_control.Contains(target)))
            {
                throw new InvalidOperationException("'" + _control.Text + "' is not seen inside its window there");
            }
            if (target.CanSelect)
            {
                target.Focus();
            }
            Point point = target.PointToClient(screen);
            IntPtr at = (IntPtr)((point.Y << 16) | (point.X & 0xFFFF));
            Send(target, 0x201, (IntPtr)1, at);
            Send(target, 0x202, IntPtr.Zero, at);
        }

        /// <summary>Presses a key in the control of the form that has the focus (Tab moves it on).</summary>
        public static void Key(Control _form, Keys _key)
        {
            Send(Focused(_form), 0x100, (IntPtr)_key, IntPtr.Zero);
        }

        /// <summary>Types the text into the control of the form that has the focus.</summary>
        public static void Type(Control _form, string _text)
        {
            foreach (char c in _text)
            {
                Send(Focused(_form), 0x102, (IntPtr)c, IntPtr.Zero);
            }
        }

        private static Control Focused(Control _form) => All<Control>(_form).Last(c => c.Focused);

        /// <summary>A window message as the message loop hands it on: keys first through the pre-processing (dialog keys).</summary>
        private static void Send(Control _target, int _msg, IntPtr _wParam, IntPtr _lParam)
        {
            Message message = Message.Create(_target.Handle, _msg, _wParam, _lParam);
            if (_msg < 0x200 && _target.PreProcessControlMessage(ref message) == PreProcessControlState.MessageProcessed)
            {
                return;
            }
            typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(_target, new object[] { message });
        }

        /// <summary>The button (or panel button) of a form with the given text.</summary>
        public static Button Button(Control _root, string _text)
        {
            return All<Button>(_root).First(b => b.Text == _text);
        }

        public static IEnumerable<T> All<T>(Control _root) where T : Control
        {
            foreach (Control child in _root.Controls)
            {
                if (child is T found)
                {
                    yield return found;
                }
                foreach (T inner in All<T>(child))
                {
                    yield return inner;
                }
            }
        }

        /// <summary>A control of a form by the name of the form's field that holds it.</summary>
        public static T Field<T>(object _owner, string _name)
        {
            return (T)_owner.GetType().GetField(_name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(_owner);
        }
    }
}
