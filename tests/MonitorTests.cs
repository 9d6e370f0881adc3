/*
 * Tests the monitor tabs against the real host and against fixed driver readings. The constructor
 * opens the monitor page, which is index 1 of the main pages, before each test. Host facts come
 * from uname and from the /proc files, so these tests need a Linux host. Error codes are passed to
 * the display methods directly to check their fallback texts.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace FD_Util.Tests
{
    public class MonitorTests : IDisposable
    {
        readonly Form1 form = Ui.Open();

        public MonitorTests() { Ui.ShowPage(form, "MainPages", 1); }

        public void Dispose() { form.Close(); }

        static string[] Trimmed(Array boxes)
        {
            // Strips padding and any trailing NUL characters that the displayed values may carry.
            return Ui.Texts(boxes).Select(t => t.Trim().TrimEnd('\0')).ToArray();
        }

        [Fact]
        public void Watchdog_counts_down_with_lamp_refreshes_stops_and_refuses_out_of_range_timeouts()
        {
            var seconds = Ui.Get<TextBox>(form, "edtWdtSec");
            Label start = Ui.Get<Label>(form, "lblWdtStart"), shown = Ui.Get<Label>(form, "lblWdtSec");
            // A timeout of 0 or 300 is refused as out of range, and an empty box is refused as bad
            // data. In all three cases the start label stays visible.
            foreach (string bad in new[] { "0", "300" })
            {
                seconds.Text = bad;
                Assert.Equal("Timeout second over range", Ui.CloseMessageBox(() => Ui.Click(start)));
            }
            seconds.Text = "";
            Assert.Equal("Data is wrong!", Ui.CloseMessageBox(() => Ui.Click(start)));
            Assert.True(start.Visible);

            // A valid start hides the start label and locks the seconds box until stop is clicked.
            seconds.Text = "3";
            Ui.Click(start);
            Assert.False(start.Visible || seconds.Enabled);
            Assert.True(Ui.WaitFor(() => shown.Text == "1", 3000));
            Assert.Equal(1, Ui.Get<int>(form, "mLastLight"));

            // Refresh resets the display to the full 3 seconds, and the driver timer reads at
            // least 2.
            Ui.Click(Ui.Get<Label>(form, "lblRefresh"));
            Assert.Equal("3", shown.Text);
            Assert.True(Ui.Read<int>("FDWdt_GetTimer") >= 2);

            // After stop the driver timer no longer changes over 1.1 s, and the controls are
            // usable again.
            Ui.Click(Ui.Get<Label>(form, "lblWdtStop"));
            int held = Ui.Read<int>("FDWdt_GetTimer");
            Ui.Pump(1100);
            Assert.Equal(held, Ui.Read<int>("FDWdt_GetTimer"));
            Assert.True(start.Visible && seconds.Enabled);
        }

        [Fact]
        public void Voltage_rows_show_each_rail_in_title_order()
        {
            Ui.ShowPage(form, "MonitorPages", 1);
            // Each rail is shown with four decimals and a " V" suffix, in the order of the row
            // titles.
            Assert.Equal(new[] { "12.0000 V", "-12.0000 V", "5.0000 V", "5.0000 V", "3.3000 V", "3.0000 V", "1.2000 V" },
                Trimmed(Ui.Get<TextBox[]>(form, "edtVoltageValues")));
        }

        [Fact]
        public void Fan_and_temperature_rows_show_speeds_and_degrees()
        {
            Ui.ShowPage(form, "MonitorPages", 2);
            Assert.Equal(new[] { "3000 RPM", "2000 RPM", "45.50 °C", "35.00 °C" },
                Trimmed(Ui.Get<TextBox[]>(form, "edtFanTemperatureValues")));
        }

        [Fact]
        public void Reading_errors_show_not_available_or_check_hardware()
        {
            // A not-supported code shows "N/A". A hardware error and a general failure both show
            // "Please check H/W.".
            Ui.Call(form, "ShowVoltage", 0, Form1.FD_E_FUNC_NOT_SUPPORT, 0.0);
            Ui.Call(form, "ShowVoltage", 1, Form1.FD_E_HARDWARE_ERROR, 0.0);
            Ui.Call(form, "ShowFanTemperature", 0, Form1.FD_E_FUNC_NOT_SUPPORT, 0.0);
            Ui.Call(form, "ShowFanTemperature", 3, Form1.FD_E_FAIL, 0.0);
            string[] volts = Ui.Texts(Ui.Get<TextBox[]>(form, "edtVoltageValues"));
            string[] fans = Ui.Texts(Ui.Get<TextBox[]>(form, "edtFanTemperatureValues"));
            Assert.Equal(new[] { "N/A", "Please check H/W." }, volts.Take(2));
            Assert.Equal(new[] { "N/A", "Please check H/W." }, new[] { fans[0], fans[3] });
        }

        [Fact]
        public void Cpu_and_memory_show_this_machine()
        {
            Ui.ShowPage(form, "MonitorPages", 3);
            // The first CPU field must match the host's machine type as reported by `uname -m`.
            var uname = Process.Start(new ProcessStartInfo("uname", "-m") { UseShellExecute = false, RedirectStandardOutput = true });
            string machine = uname.StandardOutput.ReadToEnd().Trim();
            // Each /proc/meminfo line maps its key to its first number. For example, "MemTotal:
            // 16384 kB" becomes MemTotal → 16384.
            var meminfo = File.ReadAllLines("/proc/meminfo").ToDictionary(l => l.Split(':')[0], l => long.Parse(l.Split(':')[1].Trim().Split(' ')[0]));

            string[] cpu = Trimmed(Ui.Get<TextBox[]>(form, "edtCpuValues"));
            Assert.Equal(machine, cpu[0]);
            Assert.Equal(new[] { "1000", "F", "6", "1" }, cpu.Skip(2));
            string[] memory = Trimmed(Ui.Get<TextBox[]>(form, "edtMemValues"));
            Assert.Equal(meminfo["MemTotal"].ToString("0,0") + " KB", memory[0]);
            // The third memory field is MemTotal plus SwapTotal, in KB with group separators.
            Assert.Equal((meminfo["MemTotal"] + meminfo["SwapTotal"]).ToString("0,0") + " KB", memory[2]);
        }

        [Fact]
        public void Hdd_info_lists_mounted_device_file_systems()
        {
            // Only mounts whose source is under /dev/ are expected as rows, in the same order as
            // /proc/mounts.
            string[][] mounts = File.ReadAllLines("/proc/mounts").Select(l => l.Split(' '))
                .Where(m => m[0].StartsWith("/dev/")).ToArray();
            Ui.ShowPage(form, "MonitorPages", 4);
            ListViewItem[] rows = Ui.Get<ListView>(form, "lViewHddInfo").Items.Cast<ListViewItem>().ToArray();

            Assert.NotEmpty(mounts);
            Assert.Equal(mounts.Select(m => m[1]), rows.Select(r => Ui.Row(r)[0]));
            string[] first = Ui.Row(rows[0]);
            // Size is whole MB, that is bytes shifted right by 20. For example, 1073741824 bytes
            // shows "1024 MB".
            Assert.Equal((new DriveInfo(mounts[0][1]).TotalSize >> 20) + " MB", first[1]);
            for (int i = 0; i < rows.Length; ++i)
                if (mounts[i][2].StartsWith("ext"))
                    Assert.Equal("LINUX", Ui.Row(rows[i])[3]);
        }

        [Fact]
        public void Smart_tab_lists_the_drives()
        {
            Ui.ShowPage(form, "MonitorPages", 5);
            ListViewItem[] rows = Ui.Get<ListView>(form, "listviewDrive").Items.Cast<ListViewItem>().ToArray();
            // Each drive row holds the model, the serial and the size in MB, and exactly two
            // drives are listed.
            Assert.Equal(new[] { "SIM-DISK-500", "SIM0000001", "476940 MB" }, Ui.Row(rows[0]));
            Assert.Equal(new[] { "SIM-DISK-120", "SIM0000002", "114473 MB" }, Ui.Row(rows[1]));
            Assert.Equal(2, rows.Length);
        }

        [Fact]
        public void Selecting_a_drive_lists_its_smart_attributes()
        {
            Ui.ShowPage(form, "MonitorPages", 5);
            ListView drives = Ui.Get<ListView>(form, "listviewDrive"), smart = Ui.Get<ListView>(form, "listviewSmart");
            Func<string> attributes = () => string.Join(";", smart.Items.Cast<ListViewItem>().Select(r => string.Join(",", Ui.Row(r))));

            drives.Items[0].Selected = true;
            Ui.Pump(0);
            // Each attribute row shows a two-digit hex ID, a name and three numbers. Changing the
            // selection replaces the list with the other drive's attributes.
            Assert.Equal("01,Raw Read Error Rate,117,6,99;05,Reallocated Sector Count,100,36,98;"
                + "09,Power On Hours,96,0,95;C2,Temperature Celsius,40,0,52", attributes());
            drives.Items[1].Selected = true;
            Ui.Pump(0);
            Assert.Equal("03,Spin Up Time,97,0,96;0C,Power Cycle Count,99,20,97;"
                + "C5,Current Pending Sector,100,0,100;C7,UDMA CRC Error Count,200,0,199", attributes());

            // An index with no drive behind it clears the attribute list.
            Ui.Call(form, "ShowSmartItem", 7u);
            Assert.Empty(smart.Items);
        }
    }
}
