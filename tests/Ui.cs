using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using BaseData;
using Newtonsoft.Json;

namespace Tests
{
    /// <summary>
    /// The one UI thread of the test run: an STA thread running a message loop until the process
    /// ends. Create forms, Show() them and touch them through Invoke, so that their handles,
    /// Invoke/BeginInvoke and async continuations all land on this thread.
    /// </summary>
    public static class Ui
    {
        private static readonly Control marshal = Start();

        /// <summary>
        /// Runs action on the UI thread and returns when it is done; its exception is thrown here.
        /// </summary>
        public static void Invoke(Action action)
        {
            Invoke<object>(() =>
            {
                action();
                return null;
            });
        }

        /// <summary>
        /// Runs func on the UI thread and returns its result; its exception is thrown here.
        /// </summary>
        public static T Invoke<T>(Func<T> func)
        {
            try
            {
                return (T)marshal.Invoke(func);
            }
            catch (TargetInvocationException ex)
            {
                // Mono wraps the exception; the test sees the original one.
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }

        /// <summary>
        /// Makes a form on the UI thread and shows it.
        /// </summary>
        public static T Show<T>(Func<T> make) where T : Form
        {
            return Invoke(() =>
            {
                T form = make();
                form.Show();
                return form;
            });
        }

        /// <summary>
        /// Answers every message box that comes up with answer, on the UI thread, until the returned
        /// timer is disposed there.
        /// </summary>
        public static System.Windows.Forms.Timer AnswerMessageBoxes(Action<Form> answer)
        {
            return Invoke(() =>
            {
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
                timer.Tick += (s, e) =>
                {
                    foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                    {
                        answer(box);
                    }
                };
                timer.Start();
                return timer;
            });
        }

        private static Control Start()
        {
            Control control = null;
            bool exiting = false;
            var ready = new ManualResetEvent(false);
            var thread = new Thread(() =>
            {
                control = new Control();
                // Reading Handle creates the window, so Invoke works from the start.
                var handle = control.Handle;
                ready.Set();
                // Application.Exit in the code under test (e.g. RepairMdReg's Main) ends this loop
                // too under Mono; it runs again until the process ends.
                while (!exiting)
                {
                    Application.Run();
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Name = "UI";
            thread.Start();
            ready.WaitOne();
            // Ends the loop before the runtime stops the thread, so no window is torn down mid-call.
            AppDomain.CurrentDomain.ProcessExit += (s, e) =>
            {
                exiting = true;
                control.BeginInvoke(new Action(Application.ExitThread));
                thread.Join(2000);
            };
            return control;
        }
    }

    /// <summary>
    /// The settings (SysConfig) and, when given, a data file's bytes (or that it is missing) as they
    /// are now; Dispose puts them back, the settings in memory and in their file.
    /// </summary>
    public sealed class Saved : IDisposable
    {
        private readonly string settings = JsonConvert.SerializeObject(SysConfig.GetSysConfig());
        private readonly string file;
        private readonly byte[] bytes;

        public Saved(string file = null)
        {
            this.file = file;
            bytes = file != null && File.Exists(file) ? File.ReadAllBytes(file) : null;
        }

        public void Dispose()
        {
            SysConfig.SaveSysConfig(JsonConvert.DeserializeObject<SysConfigModel>(settings));
            if (bytes != null)
            {
                File.WriteAllBytes(file, bytes);
            }
            else if (file != null)
            {
                File.Delete(file);
            }
        }
    }
}
