using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace BribeBex.Tests
{
    /// <summary>
    /// Runs a screen as the installer runs it (Application.Run) and does each step when the screen it names is the one in
    /// front. Every DesignedMessageBox is answered through its own button (OK, else いいえ) and its text kept in Messages;
    /// a step named "DesignedMessageBox" waits for the next one. A step's failure, or 40 s, ends the run.
    /// </summary>
    sealed class Ui
    {
        public readonly List<string> Messages = new List<string>();
        readonly Queue<(string form, Action<Form> act)> steps;
        readonly HashSet<Form> answered = new HashSet<Form>();
        readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
        bool busy;
        string front;
        Exception error;
        static Ui current;

        /// <summary>
        /// One UI thread for the whole run: Mono's WinForms posts (BackgroundWorker, BeginInvoke) go to the thread that
        /// first used it.
        /// </summary>
        static readonly BlockingCollection<Action> jobs = new BlockingCollection<Action>();

        static Ui()
        {
            Application.ThreadException += (s, e) => current.error = current.error ?? e.Exception;
            var thread = new Thread(() => { foreach (var job in jobs.GetConsumingEnumerable()) job(); }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        Ui((string, Action<Form>)[] steps) => this.steps = new Queue<(string, Action<Form>)>(steps);

        public static Ui Run(Func<Form> screen, params (string form, Action<Form> act)[] steps)
        {
            var ui = current = new Ui(steps);
            var done = new ManualResetEventSlim();
            jobs.Add(() =>
            {
                using (var timer = new System.Windows.Forms.Timer { Interval = 100 })
                {
                    timer.Tick += ui.Tick;
                    timer.Start();
                    try { Application.Run(screen()); } catch (Exception e) { ui.error = e; }
                }
                done.Set();
            });
            Assert.True(done.Wait(60000), "screens did not close");
            Assert.Null(ui.error);
            Assert.True(ui.steps.Count == 0, $"screen not reached: {ui.steps.FirstOrDefault().form} (in front: {ui.front}; messages: {string.Join(" / ", ui.Messages)})");
            return ui;
        }

        void Tick(object sender, EventArgs e)
        {
            var top = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible);
            if (top is BaseForm && !(top is DesignedMessageBox) && (error != null || clock.Elapsed.TotalSeconds > 40))
            {
                front = front ?? top.Name;
                Exit(top);
            }
            else if (top is DesignedMessageBox box)
            {
                if (!answered.Add(box)) return;
                if (steps.Count > 0 && steps.Peek().form == box.Name) steps.Dequeue();
                Messages.Add(box.Controls["lblMessage"].Text);
                (box.Controls["btnOk"].Visible ? (Button)box.Controls["btnOk"] : (Button)box.Controls["btnNo"]).PerformClick();
            }
            else if (top != null && !busy && steps.Count > 0 && steps.Peek().form == top.Name)
            {
                var act = steps.Dequeue().act;
                busy = true;
                top.BeginInvoke(new Action(() =>
                {
                    busy = false;
                    try { act(top); } catch (Exception ex) { error = ex; }
                }));
            }
        }

        /// <summary>
        /// Ends the run the way the finished screens unwind (openDialog): the screen closes with returnValue set and a
        /// returnValueFormName that no screen has, so each screen below closes in turn.
        /// </summary>
        public static void Exit(Form form)
        {
            var screen = (BaseForm)form;
            BaseForm.returnValueFormName = null;
            BaseForm.isCloseClick = false;
            screen.returnValue = screen.isFormBack = true;
            screen.Close();
        }

        /// <summary>A screen's control by its field name (not every screen names its controls).</summary>
        public static T Find<T>(Form form, string field) where T : Control =>
            (T)form.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);

        /// <summary>Clicks a button as a user can: only while the screen enables it (Mono's PerformClick does not check).</summary>
        public static void Click(Form form, string button)
        {
            var target = Find<Button>(form, button);
            Assert.True(target.Enabled, button + " is disabled");
            target.PerformClick();
        }

        public static void Type(Form form, string box, string text) => Find<TextBox>(form, box).Text = text;

        /// <summary>Calls a screen's own event handler (link labels have no PerformClick).</summary>
        public static void Call(Form form, string handler) =>
            form.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, null });
    }
}
