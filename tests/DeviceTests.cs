/*
 * Checks what Form1 shows on the Device and Settings pages. Each test edits the meter's held
 * records before Start() and reads the form's private fields afterwards. The cases are identity
 * and channel type, the TDG channel, a silent port, display settings in both directions, clock
 * sync and a failed tab read.
 */
using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
    public class DeviceTests : MeterTest
    {
        [Fact]
        public void StartShowsTheMetersIdentityAndChannelType()
        {
            Start();
            Assert.Same(Get<TabPage>("tabPage1"), Get<TabControl>("customTabControl1").SelectedTab);
            Assert.Contains("000417", Get<Label>("label_device").Text);
            Assert.True(Get<PictureBox>("pictureBox_OD").Visible);
            Assert.True(Get<ToolStripMenuItem>("toolStripMenuItemDO").Checked);
            Assert.True(Get<TabPage>("tabPage7").Enabled);
            Assert.True(Get<Button>("button_remote").Visible);
        }

        [Fact]
        public void TdgChannelDisablesTheCalibrationTab()
        {
            // RT field 3 set to 1 should make the form check TDG and disable the Calibration tab.
            Hold("RT", 3, "1");
            Start();
            Assert.True(Get<ToolStripMenuItem>("toolStripMenuItemTDG").Checked);
            Assert.False(Get<ToolStripMenuItem>("toolStripMenuItemDO").Checked);
            Assert.False(Get<TabPage>("tabPage7").Enabled);
        }

        [Fact]
        public void PortWithNoMeterLeavesTheDevicePageWithoutRemote()
        {
            // With the meter disposed before Start, no answer comes back. The form stays on the
            // Device page, hides Remote and shows the port path.
            meter.Dispose();
            Start();
            Assert.Same(Get<TabPage>("tabPage1"), Get<TabControl>("customTabControl1").SelectedTab);
            Assert.False(Get<Button>("button_remote").Visible);
            Assert.Contains("/tmp/meter-tests", Get<Label>("label_device").Text);
        }

        [Fact]
        public void SettingsReadsTheDisplayRecord()
        {
            // RD fields 1 and 6 are expected to select mV and set contrast 11 when Settings reads
            // the record.
            Hold("RD", 1, "1");
            Hold("RD", 6, "11");
            Start();
            Click("button_settings");
            Assert.Same(Get<TabPage>("tabPage4"), Get<TabControl>("customTabControl1").SelectedTab);
            Assert.Equal(Color.Lime, Get<Button>("button_mV").BackColor);
            Assert.Equal(11, Get<TrackBar>("trackBar_contrast").Value);
            Assert.Equal(new System.DateTime(2026, 12, 14, 12, 0, 0), Get<DateTimePicker>("dateTimePicker1").Value);
        }

        [Fact]
        public void DisplayEditReachesTheMeter()
        {
            Start();
            Click("button_settings");
            Click("button_mV");
            Assert.Equal("1", Held("RD", 1));
            Click("button_bl_on");
            Assert.Equal("0", Held("RD", 12));
        }

        [Fact]
        public void ClockAutoSyncWritesPreferencesThenThePcTime()
        {
            Start();
            Click("button_settings");
            Click("button_systime");
            Assert.Equal("1", Held("RT", 1));
            // RD field 11 holds the year minus 2000.
            Assert.Equal((System.DateTime.Now.Year - 2000).ToString(), Held("RD", 11));
        }

        [Fact]
        public void FailedTabReadGoesBackToTheDevicePage()
        {
            Start();
            Click("button_settings");
            // The meter goes away after Settings has opened. The next tab read then fails, and the
            // form is expected to fall back to the Device page.
            meter.Dispose();
            ShowTab(2);
            Assert.Same(Get<TabPage>("tabPage1"), Get<TabControl>("customTabControl1").SelectedTab);
            Assert.False(Get<Button>("button_remote").Visible);
        }
    }
}
