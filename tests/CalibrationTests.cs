/*
 * Drives the DO 100 % calibration on the Calibration sub-tab against the meter on the test port.
 * It covers a full run, a refused precheck and a cancel mid-run. Each test checks the panel's
 * label, progress bar and visibility against the meter's own reading and progress.
 */
using System.Windows.Forms;
using Xunit;

namespace Tests
{
    public class CalibrationTests : MeterTest
    {
        /// <summary>
        /// Settings must be open before tab index 1, the Calibration page, can be selected and DO
        /// 100 % clicked.
        /// </summary>
        void StartDo100()
        {
            Start();
            Click("button_settings");
            ShowTab(1);
            Click("button_DO100");
        }

        [Fact]
        public void Do100CalibrationRunsToTheEnd()
        {
            StartDo100();
            Assert.Equal(strings.GetString("STR_CAL_DO100").Replace("\\n", "\n"), Get<Label>("label_cal").Text);
            Click("button_cal_ok");
            WaitFor(() => Get<ProgressBar>("progressBar_cal").Value == 100);
            Assert.Equal(strings.GetString("STR_CAL_DONE"), Get<Label>("label_cal").Text);
            Assert.Equal(100, meter.Reading);
            Click("button_cal_ok");
            Assert.False(Get<GroupBox>("groupBox_cal").Visible);
        }

        [Fact]
        public void RefusedPrecheckShowsWhyAndOkClosesThePanel()
        {
            // With the reading at 50, the panel is expected to show the low-DO text instead of the
            // start prompt, and the meter's progress stays at -1.
            meter.Reading = 50;
            StartDo100();
            Assert.Equal(strings.GetString("STR_CAL_DO_LOW"), Get<Label>("label_cal").Text);
            Click("button_cal_ok");
            Assert.False(Get<GroupBox>("groupBox_cal").Visible);
            Assert.Equal(-1, meter.Progress);
        }

        [Fact]
        public void CancelDuringARunAbortsIt()
        {
            StartDo100();
            Click("button_cal_ok");
            // The run's progress lines wait in the port while the stand-in runs on.
            for (int i = 0; i < 100 && meter.Progress < 20; i++)
                System.Threading.Thread.Sleep(50);
            // The cancel has to land mid-run. Progress outside 20 to 90 would mean the run had not
            // started or had nearly finished.
            Assert.InRange(meter.Progress, 20, 90);
            Click("button_cal_stop");
            WaitFor(() => meter.Progress == -1);
            Assert.False(Get<GroupBox>("groupBox_cal").Visible);
            Assert.False(Get<Timer>("timer4").Enabled);
        }
    }
}
