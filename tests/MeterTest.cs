/*
 * Base class for the UI tests. Each test gets a fresh Meter on a fixed port, and Start() creates
 * and shows the real Form1. Helpers reach the form's private fields by reflection, click buttons,
 * switch tabs, answer message boxes, and read or edit the tab-separated records the meter holds.
 * No message loop runs, so every action is followed by Pump, which processes pending messages for
 * a fixed time. Parallel runs are off because all tests share one port.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Windows.Forms;
using MeterStandIn;
using OxyScan300;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Each test gets a new meter stand-in on the port that App.config names, and the real Form1
    /// once Start() shows it.
    /// </summary>
    public abstract class MeterTest : IDisposable
    {
        protected readonly Meter meter = new Meter("/tmp/meter-tests");
        protected Form1 form;
        /// <summary>
        /// Loads Form1's own resource strings, so expected texts match what the form displays.
        /// </summary>
        protected static readonly ResourceManager strings = new ResourceManager(typeof(Form1));

        protected void Start()
        {
            form = new Form1();
            form.Show();
            Pump(200);
        }

        public void Dispose()
        {
            if (form != null)
                form.Dispose();
            meter.Dispose();
        }

        protected T Get<T>(string name)
        {
            // Looks up private instance fields only. A wrong name makes GetField return null and
            // the call throw.
            return (T)typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        protected void Click(string name)
        {
            Get<Button>(name).PerformClick();
            Pump(100);
        }

        protected void ShowTab(int index)
        {
            Get<TabControl>("tabControl1").SelectedIndex = index;
            Pump(100);
        }

        /// <summary>Clicks a button that has no field of its own, by its text.</summary>
        protected void Press(string page, string text)
        {
            // Clicks every control on the page whose text matches, casting each to Button.
            foreach (Control control in Get<TabPage>(page).Controls)
                if (control.Text == text)
                    ((Button)control).PerformClick();
            Pump(100);
        }

        /// <summary>Runs the action, answers OK to each message box it shows and returns their texts.</summary>
        protected List<string> AnswerOk(Action action)
        {
            List<string> shown = new List<string>();
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                // While the action pumps messages, each tick closes the first visible form other
                // than Form1. It records that form's msgbox_text field, or its title when the
                // field is absent.
                timer.Tick += (sender, e) =>
                {
                    foreach (Form open in Application.OpenForms)
                        if (open != form && open.Visible)
                        {
                            FieldInfo text = open.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                            shown.Add(text == null ? open.Text : (string)text.GetValue(open));
                            open.DialogResult = DialogResult.OK;
                            break;
                        }
                };
                timer.Start();
                action();
            }
            return shown;
        }

        /// <summary>Field i of the record that the stand-in holds.</summary>
        protected string Held(string code, int i)
        {
            // Index i counts from 0 across the tab-separated fields stored under the code.
            return meter.Records[code].Split('\t')[i];
        }

        protected void Hold(string code, int i, string value)
        {
            string[] fields = meter.Records[code].Split('\t');
            fields[i] = value;
            meter.Records[code] = string.Join("\t", fields);
        }

        protected static void Pump(int milliseconds)
        {
            DateTime until = DateTime.Now.AddMilliseconds(milliseconds);
            while (DateTime.Now < until)
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        protected static void WaitFor(Func<bool> done)
        {
            // Polls up to 500 times, pumping 20 ms each, which is about ten seconds. It then
            // asserts, so a timeout fails the test.
            for (int i = 0; i < 500 && !done(); i++)
                Pump(20);
            Assert.True(done());
        }
    }
}
