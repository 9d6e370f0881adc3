using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FD_Util.Tests
{
    /// <summary>
    /// Drives Form1 as a user would, reaching its private members by reflection.
    /// </summary>
    static class Ui
    {
        const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static;
        const string DemoFile = "viadevelop.xyz";

        public static T Get<T>(object o, string name)
        {
            Type t = o as Type ?? o.GetType();
            FieldInfo f = t.GetField(name, Any);
            return (T)(f != null ? f.GetValue(o) : t.GetProperty(name, Any).GetValue(o));
        }

        public static object Call(object o, string name, params object[] args)
        {
            Type t = o as Type ?? o.GetType();
            return t.GetMethod(name, Any).Invoke(o is Type ? null : o, args);
        }

        /// <summary>Calls one of Form1's driver imports; out values come back in args.</summary>
        public static int Driver(string name, params object[] args)
        {
            return (int)typeof(Form1).GetMethod(name, Any).Invoke(null, args);
        }

        /// <summary>Calls a driver import whose last argument is an out value, and returns that value.</summary>
        public static T Read<T>(string name, params object[] args)
        {
            object[] all = args.Concat(new object[] { default(T) }).ToArray();
            Assert.Equal(Form1.FD_S_OK, Driver(name, all));
            return (T)all[all.Length - 1];
        }

        public static void Click(Control c)
        {
            Call(c, "OnClick", EventArgs.Empty);
            Pump(0);
        }

        public static void Pump(int ms)
        {
            var sw = Stopwatch.StartNew();
            do
            {
                Application.DoEvents();
                Thread.Sleep(10);
            } while (sw.ElapsedMilliseconds < ms);
        }

        public static bool WaitFor(Func<bool> done, int ms)
        {
            var sw = Stopwatch.StartNew();
            while (!done() && sw.ElapsedMilliseconds < ms)
                Pump(20);
            return done();
        }

        /// <summary>
        /// Runs an action that may show a MessageBox, closes the box from a timer, and returns its
        /// text, or null when none was shown.
        /// </summary>
        public static string CloseMessageBox(Action action)
        {
            string text = null;
            var timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                    if (f.GetType().Name == "MessageBoxForm")
                    {
                        text = Get<string>(f, "msgbox_text");
                        f.Close();
                    }
            };
            timer.Start();
            try
            {
                action();
                Pump(300);
            }
            finally
            {
                timer.Dispose();
            }
            return text;
        }

        /// <summary>Builds and shows the main form as the program's start does.</summary>
        public static Form1 Open()
        {
            var form = new Form1();
            form.Show();
            Pump(50);
            return form;
        }

        public static void WithForm(Action<Form1> body)
        {
            Form1 form = Open();
            try { body(form); }
            finally { form.Close(); }
        }

        /// <summary>Switches the program into its demo mode while in use.</summary>
        public static IDisposable Demo()
        {
            File.WriteAllText(DemoFile, "");
            return new Cleanup(() => File.Delete(DemoFile));
        }

        public static void ShowPage(Form1 form, string pages, int index)
        {
            object list = Get<object>(form, pages);
            Click(Get<Label>(Call(list, "get_Item", index), "Label"));
        }

        /// <summary>The selected tab's title, when its page is on screen.</summary>
        public static string SelectedTab(Form1 form, string pages)
        {
            object page = Call(Get<object>(form, pages), "SelectedTab");
            return Get<Panel>(page, "Panel").Visible ? Get<Label>(page, "Label").Text : null;
        }

        public static Control Find(Control root, string text)
        {
            foreach (Control c in root.Controls)
            {
                Control found = c.Text == text ? c : Find(c, text);
                if (found != null)
                    return found;
            }
            return null;
        }

        public static string[] Texts(Array boxes)
        {
            return boxes.Cast<Control>().Select(c => c.Text).ToArray();
        }

        public static string[] Row(ListViewItem item)
        {
            return item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text.TrimEnd('\0')).ToArray();
        }

        sealed class Cleanup : IDisposable
        {
            readonly Action action;
            public Cleanup(Action action) { this.action = action; }
            public void Dispose() { action(); }
        }
    }
}
