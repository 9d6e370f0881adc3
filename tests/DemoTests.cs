/*
 * Tests demo mode, which is switched on by a marker file that Ui.Demo creates and removes.
 * Declaration order matters here: the demo field is initialized before the form, so the form is
 * built with the file already present. Dispose closes the form before the file is deleted. The
 * tests check that demo readings are generated on each monitor tab and that GPIO submits never
 * reach the driver.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace FD_Util.Tests
{
    public class DemoTests : IDisposable
    {
        readonly IDisposable demo = Ui.Demo();
        readonly Form1 form = Ui.Open();

        public void Dispose()
        {
            form.Close();
            demo.Dispose();
        }

        [Fact]
        public void Demo_watchdog_counts_down_by_the_clock_and_stop_keeps_the_time_left()
        {
            Ui.ShowPage(form, "MainPages", 1);
            Label shown = Ui.Get<Label>(form, "lblWdtSec");
            Ui.Get<TextBox>(form, "edtWdtSec").Text = "3";
            Ui.Click(Ui.Get<Label>(form, "lblWdtStart"));

            // Starting from 3, the display reaches "2" within 2.5 s of real time, and the lamp
            // index follows the shown second.
            Assert.True(Ui.WaitFor(() => shown.Text == "2", 2500));
            Assert.Equal(2, Ui.Get<int>(form, "mLastLight"));
            Assert.True(Ui.WaitFor(() => shown.Text == "1", 1500));
            Assert.Equal(1, Ui.Get<int>(form, "mLastLight"));

            // After stop, pumping messages for 1.1 s leaves both the remaining seconds and the
            // label unchanged. The allowed range of 1 to 2 lets the stop land on either side of a
            // tick.
            Ui.Click(Ui.Get<Label>(form, "lblWdtStop"));
            int kept = Ui.Get<int>(form, "WdtRemainderSec");
            Ui.Pump(1100);
            Assert.InRange(kept, 1, 2);
            Assert.Equal(kept, Ui.Get<int>(form, "WdtRemainderSec"));
            Assert.Equal("1", shown.Text);
        }

        [Fact]
        public void Demo_mode_shows_generated_readings_and_leaves_the_driver_alone()
        {
            // These pins are preset low. Submitting with every output selected and set high still
            // leaves them at 0, because demo mode skips the driver writes.
            byte[] stubOutputs = { 0x11, 0x13, 0x15, 0x17 };
            foreach (byte pin in stubOutputs)
                Ui.Driver("FDGpio_Write", pin, (byte)0);
            Label submit = Ui.Get<Label>(form, "lblSubmit");
            Ui.Click(Ui.Find(form, "SELECT ALL"));
            foreach (Label output in Ui.Get<Array>(form, "btnGpOut"))
                Ui.Call(output, "SetHigh");
            Ui.Click(submit);
            foreach (byte pin in stubOutputs)
                Assert.Equal(0, Ui.Read<byte>("FDGpio_Read", pin));

            Ui.ShowPage(form, "HwControlPages", 1);
            Ui.Get<TextBox>(form, "edtSmbusAddr").Text = "50";
            Ui.Get<TextBox>(form, "edtSmbusOffset").Text = "1C";
            Ui.Click(submit);
            // In demo mode an SMBus read returns "80" and does not use the driver.
            Assert.Equal("80", Ui.Get<TextBox>(form, "edtSmbusValue").Text);

            Ui.ShowPage(form, "MainPages", 1);
            Ui.ShowPage(form, "MonitorPages", 1);
            double[] volts = Ui.Texts(Ui.Get<TextBox[]>(form, "edtVoltageValues"))
                .Select(t => double.Parse(t.Replace(" V", ""), CultureInfo.CurrentCulture)).ToArray();
            // Each generated voltage falls in [base, base+1]. For example, the first rail lies
            // between 11.5 and 12.5 V.
            double[] bases = { 11.5, -12.5, 2.3, 4.5, 2.3, 2.3, 0 };
            for (int i = 0; i < bases.Length; ++i)
                Assert.InRange(volts[i], bases[i], bases[i] + 1);

            Ui.ShowPage(form, "MonitorPages", 2);
            string[] fans = Ui.Texts(Ui.Get<TextBox[]>(form, "edtFanTemperatureValues"));
            Assert.InRange(int.Parse(fans[0].Replace(" RPM", "")), 4523, 4978);
            Assert.EndsWith(" °C", fans[3]);

            Ui.ShowPage(form, "MonitorPages", 3);
            // The first two CPU fields are skipped. The remaining fields and the memory total are
            // fixed demo values, and the total is formatted with group separators.
            Assert.Equal(new[] { "1500", "D", "6", "F" }, Ui.Texts(Ui.Get<TextBox[]>(form, "edtCpuValues")).Skip(2));
            Assert.Equal(2097152.ToString("0,0") + " KB", Ui.Get<TextBox[]>(form, "edtMemValues")[0].Text.Trim());

            Ui.ShowPage(form, "MonitorPages", 4);
            Assert.Equal(new[] { "FAT32", "FAT" }, Ui.Get<ListView>(form, "lViewHddInfo").Items.Cast<ListViewItem>().Select(r => Ui.Row(r)[3]));

            Ui.ShowPage(form, "MonitorPages", 5);
            ListView drives = Ui.Get<ListView>(form, "listviewDrive");
            Assert.Equal(new[] { "ST3250620A", "WD400B-00DKA0" }, drives.Items.Cast<ListViewItem>().Select(r => r.Text));
            // Selecting the second drive and pumping once lets the selection handler fill the
            // attribute list with that drive's IDs.
            drives.Items[1].Selected = true;
            Ui.Pump(0);
            Assert.Equal(new[] { "03", "05", "07", "09", "0B" },
                Ui.Get<ListView>(form, "listviewSmart").Items.Cast<ListViewItem>().Select(r => r.Text));
        }
    }
}
