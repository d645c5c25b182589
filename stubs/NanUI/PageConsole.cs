// Part of the stand-in for the NanUI web view: the page console, which plays the pages' part. A
// line Window.function(arg, ...) calls that window's registered function on its UI thread; scripts
// run by C# (js[Window] ...), callback calls (fn:name(...)), page loads (load[Window] ...) and
// return values (=> ...) are printed. Bootstrap.Load starts reading lines from standard input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Chromium.Remote;
using Chromium.Remote.Event;
using NetDimension.NanUI.JSBridge;

namespace NetDimension.NanUI
{
    /// <summary>The page console: calls page functions and records what the pages are sent.</summary>
    public static class PageConsole
    {
        private static readonly Regex token = new Regex(@"\G\s*(""(?:[^""\\]|\\.)*""|fn:\w+|true|false|null|undefined|-?\d+(?:\.\d+)?(?:[eE][+-]?\d+)?|[\[\]{},:])");
        private static readonly object sync = new object();
        private static readonly List<string> lines = new List<string>();
        private static readonly List<Formium> windows = new List<Formium>();
        private static bool started;

        /// <summary>A copy of every line printed so far.</summary>
        public static List<string> Lines
        {
            get { lock (sync) { return new List<string>(lines); } }
        }

        /// <summary>Forgets the lines printed so far.</summary>
        public static void Clear()
        {
            lock (sync)
            {
                lines.Clear();
            }
        }

        /// <summary>The first line, already printed or printed within timeoutMs, that matches; null when none does.</summary>
        public static string WaitFor(Func<string, bool> match, int timeoutMs)
        {
            var deadline = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            lock (sync)
            {
                for (int seen = 0; ; seen = Math.Min(seen, lines.Count))
                {
                    for (; seen < lines.Count; seen++)
                    {
                        if (match(lines[seen]))
                        {
                            return lines[seen];
                        }
                    }
                    var left = deadline - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero)
                    {
                        return null;
                    }
                    Monitor.Wait(sync, left);
                }
            }
        }

        /// <summary>
        /// Calls Window.function(arg, ...) (Window: the type name of the open window; arguments JSON
        /// values, fn:name a callback) on the window's UI thread, prints => and the return value, and
        /// returns the value as JSON text ("undefined" when none was set).
        /// </summary>
        public static string Call(string line)
        {
            var call = Regex.Match(line, @"^\s*(\w+)\.(\w+)\((.*)\)\s*;?\s*$", RegexOptions.Singleline);
            if (!call.Success)
            {
                throw new FormatException("Not Window.function(arg, ...): " + line);
            }
            Formium window;
            lock (sync)
            {
                window = windows.LastOrDefault(w => w.GetType().Name == call.Groups[1].Value);
            }
            if (window == null)
            {
                throw new InvalidOperationException("No open window " + call.Groups[1].Value);
            }
            var function = window.GlobalObject.GetFunction(call.Groups[2].Value);
            if (function == null)
            {
                throw new InvalidOperationException(call.Groups[1].Value + " has no function " + call.Groups[2].Value);
            }
            string result;
            try
            {
                result = (string)window.Invoke(new Func<string>(() => Run(window, function, call.Groups[3].Value)));
            }
            catch (TargetInvocationException ex)
            {
                // Mono wraps the handler's exception; the caller sees the original one.
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
            Print("=> " + result);
            return result;
        }

        /// <summary>Runs the function in the window's context; its return value as JSON text.</summary>
        private static string Run(Formium window, JSFunction function, string arguments)
        {
            window.Context.Enter();
            try
            {
                var e = new CfrV8HandlerExecuteEventArgs { Arguments = ReadArguments(arguments) };
                function.Call(e);
                return e.ReturnValue == null ? "undefined" : e.ReturnValue.ToJson();
            }
            finally
            {
                window.Context.Exit();
            }
        }

        /// <summary>Records a line, and writes it to standard output once the console runs.</summary>
        internal static void Print(string line)
        {
            lock (sync)
            {
                lines.Add(line);
                Monitor.PulseAll(sync);
                if (started)
                {
                    Console.Out.WriteLine(line);
                    Console.Out.Flush();
                }
            }
        }

        /// <summary>Makes a new window callable until it is disposed.</summary>
        internal static void Open(Formium window)
        {
            lock (sync)
            {
                windows.Add(window);
            }
            window.Disposed += (s, e) =>
            {
                lock (sync)
                {
                    windows.Remove(window);
                }
            };
        }

        /// <summary>Starts reading calls from standard input (once); a failing call prints error: and the reason.</summary>
        internal static void Start()
        {
            lock (sync)
            {
                if (started)
                {
                    return;
                }
                started = true;
                Console.OutputEncoding = new UTF8Encoding(false);
                Console.InputEncoding = new UTF8Encoding(false);
            }
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null)
                {
                    try
                    {
                        if (line.Trim().Length > 0)
                        {
                            Call(line);
                        }
                    }
                    catch (Exception ex)
                    {
                        Print("error: " + ex.GetBaseException().Message);
                    }
                }
            });
            reader.IsBackground = true;
            reader.Start();
        }

        /// <summary>Reads JSON values separated by commas; fn:name is a callback function.</summary>
        private static CfrV8Value[] ReadArguments(string text)
        {
            var tokens = new Queue<string>();
            int end = 0;
            for (var m = token.Match(text); m.Success; m = m.NextMatch())
            {
                tokens.Enqueue(m.Groups[1].Value);
                end = m.Index + m.Length;
            }
            if (text.Substring(end).Trim().Length > 0)
            {
                throw new FormatException("Cannot read the arguments from: " + text.Substring(end));
            }
            var values = new List<CfrV8Value>();
            while (tokens.Count > 0)
            {
                if (values.Count > 0)
                {
                    Expect(tokens, ",");
                }
                values.Add(ReadValue(tokens));
            }
            return values.ToArray();
        }

        private static CfrV8Value ReadValue(Queue<string> tokens)
        {
            var next = tokens.Count > 0 ? tokens.Dequeue() : "end";
            switch (next)
            {
                case "true": return CfrV8Value.CreateBool(true);
                case "false": return CfrV8Value.CreateBool(false);
                case "null": return CfrV8Value.CreateNull();
                case "undefined": return CfrV8Value.CreateUndefined();
                case "[":
                    var array = CfrV8Value.CreateArray(0);
                    for (int i = 0; !Take(tokens, "]"); i++)
                    {
                        if (i > 0)
                        {
                            Expect(tokens, ",");
                        }
                        array.SetValue(i, ReadValue(tokens));
                    }
                    return array;
                case "{":
                    var obj = CfrV8Value.CreateObject(new CfrV8Accessor());
                    for (int i = 0; !Take(tokens, "}"); i++)
                    {
                        if (i > 0)
                        {
                            Expect(tokens, ",");
                        }
                        var key = ReadValue(tokens).StringValue;
                        Expect(tokens, ":");
                        obj.SetValue(key, ReadValue(tokens), 0);
                    }
                    return obj;
            }
            double number;
            if (next.StartsWith("\""))
            {
                return CfrV8Value.CreateString(Regex.Unescape(next.Substring(1, next.Length - 2)));
            }
            if (next.StartsWith("fn:"))
            {
                return CfrV8Value.CreateFunction(next.Substring(3));
            }
            if (double.TryParse(next, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
            {
                return CfrV8Value.CreateDouble(number);
            }
            throw new FormatException("Unexpected " + next + " in the arguments");
        }

        private static bool Take(Queue<string> tokens, string expected)
        {
            if (tokens.Count > 0 && tokens.Peek() == expected)
            {
                tokens.Dequeue();
                return true;
            }
            return false;
        }

        private static void Expect(Queue<string> tokens, string expected)
        {
            if (!Take(tokens, expected))
            {
                throw new FormatException("Expected " + expected + " in the arguments");
            }
        }
    }
}
