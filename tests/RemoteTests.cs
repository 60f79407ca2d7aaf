/*
 * Tests remote mode, where Form1 mirrors the meter's screen into label_screen and turns mouse
 * presses on the meter picture into keys sent to the meter.
 */
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
    public class RemoteTests : MeterTest
    {
        void Mouse(string method, MouseButtons button, int x, int y)
        {
            // OnMouseDown and OnMouseUp are protected on Control, so reflection raises them on
            // pictureBox_OD with a built MouseEventArgs.
            typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(Get<PictureBox>("pictureBox_OD"), new object[] { new MouseEventArgs(button, 1, x, y, 0) });
            Pump(100);
        }

        [Fact]
        public void RemoteMirrorsTheScreenAndSendsKeys()
        {
            Start();
            Click("button_remote");
            WaitFor(() => Get<Label>("label_screen").Text.Contains("DO 98.7"));
            Mouse("OnMouseDown", MouseButtons.Left, 180, 300);
            WaitFor(() => meter.LastKey == "5");
            WaitFor(() => Get<Label>("label_screen").Text.Contains("Key 5"));
            // Release is expected to send R. A right press further left sends 9, so both position
            // and button pick the key.
            Mouse("OnMouseUp", MouseButtons.Left, 180, 300);
            WaitFor(() => meter.LastKey == "R");
            Mouse("OnMouseDown", MouseButtons.Right, 120, 300);
            WaitFor(() => meter.LastKey == "9");
            Mouse("OnMouseDown", MouseButtons.Left, 150, 450);
            WaitFor(() => meter.LastKey == "3");

            Click("button_settings");
            Assert.False(Get<bool>("mirroring"));
            Assert.False(Get<Timer>("timer_mirror").Enabled);
            Assert.Equal(Color.Lime, Get<Button>("button_pH").BackColor);
        }

        [Fact]
        public void RemoteOffSendsNoKeys()
        {
            Start();
            Click("button_remote");
            Click("button_remote");
            Assert.False(Get<bool>("mirroring"));
            Mouse("OnMouseDown", MouseButtons.Left, 180, 300);
            Mouse("OnMouseUp", MouseButtons.Left, 180, 300);
            Pump(300);
            // Remote was toggled on then off, so the meter must still report "-" as its last key.
            Assert.Equal("-", meter.LastKey);
        }
    }
}
