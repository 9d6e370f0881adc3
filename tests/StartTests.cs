/*
 * Tests program start-up, page navigation, the information page and the refusal of a second start.
 * RunProgram calls Main by reflection, and Main blocks in the message loop until a timer on the
 * same thread checks the visible form and closes it. Demo tests wrap their work in Ui.Demo, so the
 * form is built in demo mode.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace FD_Util.Tests
{
    public class StartTests
    {
        static readonly Type Program = typeof(Form1).Assembly.GetType("FD_Util.Program");

        /// <summary>Runs the program's Main; the check runs on its first tick, then closes it.</summary>
        static void RunProgram(Action<Form1> check)
        {
            Exception failure = null;
            // A Windows Forms timer fires on the thread that is blocked in Main, so the check runs
            // inside the program's own message loop.
            var timer = new Timer { Interval = 300 };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                Form1 form = Application.OpenForms.OfType<Form1>().Last(f => f.Visible);
                // The failure is stored rather than thrown inside the tick, so the form always
                // closes and Main returns. The failure is rethrown afterwards.
                try { check(form); }
                catch (Exception ex) { failure = ex; }
                form.Close();
            };
            timer.Start();
            Ui.Call(Program, "Main");
            timer.Dispose();
            if (failure != null)
                throw failure;
        }

        [Fact]
        public void Demo_start_opens_control_page_on_gpio_tab_with_demo_board_name()
        {
            using (Ui.Demo())
                RunProgram(form =>
                {
                    Assert.Equal("EPIA demo", Ui.Get<Label>(form, "lblBoard").Text);
                    Assert.Equal("CONTROL", Ui.SelectedTab(form, "MainPages"));
                    Assert.Equal("GPIO", Ui.SelectedTab(form, "HwControlPages"));
                    Assert.Equal(16, Ui.Get<Array>(form, "btnGpOut").Length);
                });
        }

        [Fact]
        public void Main_pages_tabs_and_arrows_navigate_and_monitor_strip_scrolls()
        {
            using (Ui.Demo())
                Ui.WithForm(form =>
                {
                    Ui.ShowPage(form, "MainPages", 2);
                    Assert.Equal("INFORMATION", Ui.SelectedTab(form, "MainPages"));
                    Ui.ShowPage(form, "MainPages", 0);
                    Assert.Equal("CONTROL", Ui.SelectedTab(form, "MainPages"));
                    // Navigation wraps around. Up from CONTROL (index 0) gives INFORMATION (index
                    // 2), and two downs from there give CONTROL and then MONITOR.
                    Ui.Click(Ui.Get<Label>(form, "lblUp"));
                    Assert.Equal("INFORMATION", Ui.SelectedTab(form, "MainPages"));
                    Ui.Click(Ui.Get<Label>(form, "lblDown"));
                    Ui.Click(Ui.Get<Label>(form, "lblDown"));
                    Assert.Equal("MONITOR", Ui.SelectedTab(form, "MainPages"));

                    object monitor = Ui.Get<object>(form, "MonitorPages");
                    // Reads the titles of the visible monitor tabs, which form a window of three
                    // over the six tabs.
                    Func<string> shown = () => string.Join("|", Enumerable.Range(0, 6)
                        .Select(i => Ui.Get<Label>(Ui.Call(monitor, "get_Item", i), "Label"))
                        .Where(l => l.Visible).Select(l => l.Text));
                    Assert.Equal("Watchdog Timer|Voltage|Fan/Temperature", shown());
                    // Four next-clicks would move the window past the last tab, so it stops at
                    // tabs 3 to 5. One prev-click then shows tabs 2 to 4.
                    for (int i = 0; i < 4; ++i)
                        Ui.Click(Ui.Get<Label>(monitor, "btnMoveNext"));
                    Assert.Equal("CPU/Memory Info|HDD Info|Drive S.M.A.R.T.", shown());
                    Ui.Click(Ui.Get<Label>(monitor, "btnMovePrev"));
                    Assert.Equal("Fan/Temperature|CPU/Memory Info|HDD Info", shown());
                });
        }

        [Fact]
        public void Information_page_shows_version_os_release_date_and_copyright()
        {
            using (Ui.Demo())
                Ui.WithForm(form =>
                {
                    Ui.ShowPage(form, "MainPages", 2);
                    Panel page = Ui.Get<Panel>(Ui.Call(Ui.Get<object>(form, "MainPages"), "get_Item", 2), "Panel");
                    string[] lines = page.Controls[0].Controls.Cast<Control>().Select(c => c.Text).ToArray();
                    Type resources = typeof(Form1).Assembly.GetType("FD_Util.Properties.Resources");

                    Assert.EndsWith(" Version: " + typeof(Form1).Assembly.GetName().Version, lines[0]);
                    Assert.Equal("Support OS: Ubuntu", lines[1]);
                    Assert.Equal(Ui.Get<string>(resources, "strReleaseDate"), lines[2]);
                    Assert.Equal(Ui.Get<string>(resources, "strViaCopyright"), lines[3]);
                    Assert.All(lines, l => Assert.False(string.IsNullOrEmpty(l)));
                });
        }

        [Fact]
        public void Driver_start_names_the_board_and_refuses_a_second_start_until_the_first_closes()
        {
            Form1 first = Ui.Open();
            try
            {
                // Outside demo mode the board name comes from the driver.
                Assert.Equal("Stand-in board", Ui.Get<Label>(first, "lblBoard").Text);
                // Starting again while a form is open shows a message containing "already
                // initialized" and adds no visible form. Once the first form closes, a new form
                // starts normally.
                string message = Ui.CloseMessageBox(() => Ui.Call(Program, "Main"));
                Assert.Contains("already initialized", message);
                Assert.Single(Application.OpenForms.OfType<Form1>(), f => f.Visible);
            }
            finally { first.Close(); }

            Ui.WithForm(again => Assert.Equal("Stand-in board", Ui.Get<Label>(again, "lblBoard").Text));
        }
    }
}
