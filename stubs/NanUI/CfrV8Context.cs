// Stand-in for ChromiumFX's remote script context and tasks (Chromium.Remote: CfrV8Context,
// CfrTaskRunner, CfrTask) and the function-call event data (Chromium.Remote.Event): a window's page
// context, whose tasks run on the window's UI thread.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Chromium.Remote
{
    /// <summary>A page's script context. Enter makes it the thread's current context until Exit.</summary>
    public class CfrV8Context
    {
        [ThreadStatic]
        private static Stack<CfrV8Context> entered;

        internal CfrV8Context(Control window)
        {
            TaskRunner = new CfrTaskRunner(window);
        }

        /// <summary>Runs tasks on the page's thread (the window's UI thread).</summary>
        public CfrTaskRunner TaskRunner { get; }

        /// <summary>The context entered last on this thread (during a page call, the page's), or null.</summary>
        public static CfrV8Context GetCurrentContext()
        {
            return entered != null && entered.Count > 0 ? entered.Peek() : null;
        }

        /// <summary>Makes this the thread's current context.</summary>
        public void Enter()
        {
            (entered ?? (entered = new Stack<CfrV8Context>())).Push(this);
        }

        /// <summary>Returns to the context entered before.</summary>
        public void Exit()
        {
            entered.Pop();
        }
    }

    /// <summary>Posts tasks to a page's thread.</summary>
    public class CfrTaskRunner
    {
        private readonly Control window;

        internal CfrTaskRunner(Control window)
        {
            this.window = window;
        }

        /// <summary>Runs the task's Execute on the window's UI thread, after the caller's current work.</summary>
        public void PostTask(CfrTask task)
        {
            window.BeginInvoke(new Action(task.Run));
        }
    }

    /// <summary>Work posted to a page's thread.</summary>
    public class CfrTask
    {
        /// <summary>Raised when the task runs.</summary>
        public event EventHandler Execute;

        internal void Run()
        {
            Execute?.Invoke(this, EventArgs.Empty);
        }
    }
}

namespace Chromium.Remote.Event
{
    /// <summary>A page call of a C# function: its arguments and its return value.</summary>
    public class CfrV8HandlerExecuteEventArgs : EventArgs
    {
        /// <summary>The arguments the page passed.</summary>
        public CfrV8Value[] Arguments { get; internal set; }

        internal CfrV8Value ReturnValue { get; private set; }

        /// <summary>The value the page call returns.</summary>
        public void SetReturnValue(CfrV8Value returnValue)
        {
            ReturnValue = returnValue;
        }
    }

    /// <summary>
    /// A handler of JSFunction.Execute made from a method, usable where
    /// EventHandler&lt;CfrV8HandlerExecuteEventArgs&gt; is (the program adds handlers in both forms).
    /// </summary>
    public sealed class CfrV8HandlerExecuteEventHandler
    {
        private readonly EventHandler<CfrV8HandlerExecuteEventArgs> handler;

        /// <summary>Wraps the method.</summary>
        public CfrV8HandlerExecuteEventHandler(EventHandler<CfrV8HandlerExecuteEventArgs> handler)
        {
            this.handler = handler;
        }

        /// <summary>The wrapped method as an event handler.</summary>
        public static implicit operator EventHandler<CfrV8HandlerExecuteEventArgs>(CfrV8HandlerExecuteEventHandler wrapper)
        {
            return wrapper.handler;
        }
    }
}
