// Stand-in for the NanUI JavaScript bridge (JSObject, JSFunction): the functions a window registers
// for its page, which the page console calls.
using System;
using System.Collections.Generic;
using Chromium.Remote.Event;

namespace NetDimension.NanUI.JSBridge
{
    /// <summary>A page object holding C# functions by name.</summary>
    public class JSObject
    {
        private readonly Dictionary<string, JSFunction> functions = new Dictionary<string, JSFunction>();

        /// <summary>Adds a function the page can call; a name can be added once.</summary>
        public JSFunction AddFunction(string name)
        {
            var function = new JSFunction();
            lock (functions)
            {
                functions.Add(name, function);
            }
            return function;
        }

        /// <summary>The function added under name, or null.</summary>
        internal JSFunction GetFunction(string name)
        {
            JSFunction function;
            lock (functions)
            {
                functions.TryGetValue(name, out function);
            }
            return function;
        }
    }

    /// <summary>A C# function the page calls.</summary>
    public class JSFunction
    {
        /// <summary>Raised for each call from the page; handlers read the arguments and set the return value.</summary>
        public event EventHandler<CfrV8HandlerExecuteEventArgs> Execute;

        internal void Call(CfrV8HandlerExecuteEventArgs e)
        {
            Execute?.Invoke(this, e);
        }
    }
}
