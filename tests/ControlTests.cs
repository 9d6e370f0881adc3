/*
 * Tests the control page of Form1 through reflection helpers in Ui. Each test builds and shows a
 * fresh form when its field initializer runs, and closes it in Dispose. A test presses buttons or
 * fills boxes, clicks the shared submit label, and then compares the form's state with values read
 * back from the driver imports. The key-press handlers are called directly with their event
 * arguments.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace FD_Util.Tests
{
    public class ControlTests : IDisposable
    {
        readonly Form1 form = Ui.Open();

        public void Dispose() { form.Close(); }

        /// <summary>Presses a GPIO button at height y: the top band selects, the bottom band flips the level.</summary>
        static void Press(Label button, int y)
        {
            // A left-button mouse-down at the given height comes before the click, so the click
            // handler can act on where the press landed.
            Ui.Call(button, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 20, y, 0));
            Ui.Click(button);
        }

        static bool IsHigh(Label button) { return (bool)Ui.Call(button, "IsHigh"); }

        [Fact]
        public void Gpio_submit_writes_selected_outputs_and_reads_selected_inputs()
        {
            Label[] ins = Ui.Get<Array>(form, "btnGpIn").Cast<Label>().ToArray();
            Label[] outs = Ui.Get<Array>(form, "btnGpOut").Cast<Label>().ToArray();
            Func<Label, byte> pin = b => Ui.Get<byte>(b, "PinId");
            // The outs[3] pin is preset low, so a pin that is high on screen but unselected can be
            // told apart from one that was written.
            Ui.Driver("FDGpio_Write", pin(outs[3]), (byte)0);
            Ui.Driver("FDGpio_Write", pin(outs[5]), (byte)1);

            // Height 40 flips an output's level, while height 20 below does not; only outs[2] and
            // outs[3] end up high.
            Press(outs[2], 40);
            Press(outs[3], 40);
            Press(outs[4], 20);
            // At the same height an input button stays low, so its level cannot be set by hand.
            Press(ins[2], 40);
            Assert.True(IsHigh(outs[2]) && IsHigh(outs[3]));
            Assert.False(IsHigh(outs[4]) || IsHigh(ins[2]));

            // Height 5 selects instead, so outs[2] and ins[2] are selected and outs[3] stays
            // unselected although it shows high.
            Press(outs[2], 5);
            Press(ins[2], 5);
            Ui.Click(Ui.Get<Label>(form, "lblSubmit"));

            // After submit the selected input shows the level read from the driver, only the
            // selected output pin was written (1), and the unselected outs[3] pin keeps its preset
            // 0.
            Assert.True(IsHigh(ins[2]));
            Assert.Equal(1, Ui.Read<byte>("FDGpio_Read", pin(outs[2])));
            Assert.Equal(0, Ui.Read<byte>("FDGpio_Read", pin(outs[3])));
            Assert.False(IsHigh(ins[5]));

            Ui.Click(Ui.Find(form, "SELECT ALL"));
            Assert.All(ins.Concat(outs), b => Assert.True(Ui.Get<bool>(b, "Selected")));
            Ui.Click(Ui.Find(form, "CANCEL ALL SELECT"));
            Assert.All(ins.Concat(outs), b => Assert.False(Ui.Get<bool>(b, "Selected")));
        }

        [Fact]
        public void Smbus_writes_then_reads_back_a_byte_and_rejects_an_empty_field()
        {
            Ui.ShowPage(form, "HwControlPages", 1);
            var addr = Ui.Get<TextBox>(form, "edtSmbusAddr");
            var offset = Ui.Get<TextBox>(form, "edtSmbusOffset");
            var value = Ui.Get<TextBox>(form, "edtSmbusValue");
            // The read/write toggle is found as the only Label beside the address box, because it
            // is reached through the box's parent rather than by name.
            Label readWrite = addr.Parent.Controls.OfType<Label>().Single();
            Label submit = Ui.Get<Label>(form, "lblSubmit");

            // The lower-case "1c" is read as hex 0x1C, as the read-back below shows.
            addr.Text = "50";
            offset.Text = "1c";
            Ui.Click(readWrite);
            Assert.True(value.Enabled);
            value.Text = "A5";
            Ui.Click(submit);
            Assert.Equal(0xA5, Ui.Read<byte>("FDSmbus_ReadByte", (byte)0x50, (byte)0x1C));

            // An empty value box is refused with a message, and the byte on the device stays 0xA5.
            value.Text = "";
            Assert.Equal("Data is wrong!", Ui.CloseMessageBox(() => Ui.Click(submit)));
            Assert.Equal(0xA5, Ui.Read<byte>("FDSmbus_ReadByte", (byte)0x50, (byte)0x1C));

            // A second toggle returns to read mode and disables the value box; submit then fills
            // the box with the byte read back.
            Ui.Click(readWrite);
            Assert.False(value.Enabled);
            Ui.Click(submit);
            Assert.Equal("A5", value.Text);
        }

        [Fact]
        public void Lcd_arrows_set_the_driver_brightness_within_ten_steps_and_power_switches_it()
        {
            // Driver brightness 128 maps to level 5, and the form writes 127 back. The pairs
            // 5→127, 10→255 and 0→0 fit level*255/10 truncated.
            Ui.Driver("FDLcdBlt_SetBrightness", (byte)0x80);
            Ui.Driver("FDLcdBlt_SetSwitch", (byte)1);
            Ui.Call(form, "SetLcdStatus", true);
            Assert.Equal(5, form.BltBrightness);
            Assert.Equal(127, Ui.Read<byte>("FDLcdBlt_GetBrightness"));

            Ui.ShowPage(form, "HwControlPages", 2);
            Assert.False(Ui.Get<Label>(form, "lblSubmit").Visible);
            Label[] buttons = Ui.Get<PictureBox[]>(form, "PicBrightnessDegree")[0].Parent.Controls.OfType<Label>().ToArray();
            // Seven up-clicks from level 5 would pass 10, so the level is clamped at 10. The
            // twelve down-clicks below are clamped at 0.
            for (int i = 0; i < 7; ++i)
                Ui.Click(buttons[1]);
            Assert.Equal(10, form.BltBrightness);
            Assert.Equal(255, Ui.Read<byte>("FDLcdBlt_GetBrightness"));
            for (int i = 0; i < 12; ++i)
                Ui.Click(buttons[0]);
            Assert.Equal(0, form.BltBrightness);
            Assert.Equal(0, Ui.Read<byte>("FDLcdBlt_GetBrightness"));

            // The third label toggles the backlight switch, first 1→0 and then back to 1.
            Ui.Click(buttons[2]);
            Assert.Equal(0, Ui.Read<byte>("FDLcdBlt_GetSwitch"));
            Ui.Click(buttons[2]);
            Assert.Equal(1, Ui.Read<byte>("FDLcdBlt_GetSwitch"));
        }

        [Fact]
        public void Hex_boxes_take_hex_digits_upper_cased_and_the_timeout_box_digits_only()
        {
            // The hex-box handler upper-cases a hex letter and lets it through, and marks any
            // other letter as handled, which rejects it. The timeout handler rejects letters but
            // lets backspace through.
            var key = new KeyPressEventArgs('a');
            Ui.Call(form, "Edit_KeyPress", null, key);
            Assert.Equal('A', key.KeyChar);
            Assert.False(key.Handled);
            key = new KeyPressEventArgs('g');
            Ui.Call(form, "Edit_KeyPress", null, key);
            Assert.True(key.Handled);
            key = new KeyPressEventArgs('a');
            Ui.Call(form, "NumEdit_KeyPress", null, key);
            Assert.True(key.Handled);
            key = new KeyPressEventArgs('\b');
            Ui.Call(form, "NumEdit_KeyPress", null, key);
            Assert.False(key.Handled);
        }
    }
}
