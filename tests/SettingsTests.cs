/*
 * Covers each Settings sub-tab. Edits in the form must reach the meter's RC, RA, RM and AR
 * records, and held values must appear when a tab is read. Several numbers travel as thousandths.
 * Reopening a tab re-reads its record, which the alarm test uses to prove a round trip.
 */
using System;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
    public class SettingsTests : MeterTest
    {
        void ShowSettingsTab(int index)
        {
            Start();
            Click("button_settings");
            ShowTab(index);
        }

        [Fact]
        public void CalibrationSettingsReachTheMeter()
        {
            // Held in thousandths: 25000 reads as 25.000 °C, and 35.5 g/l becomes 35500.
            Hold("RC", 1, "25000");
            ShowSettingsTab(1);
            Assert.Equal(25m, Get<NumericUpDown>("numericUpDown_man_temp").Value);
            Click("button_man_temp");
            Assert.Equal("0", Held("RC", 1));
            Click("button_salinity");
            Get<NumericUpDown>("numericUpDown_salinity").Value = 35.5m;
            WaitFor(() => Held("RC", 2) == "35500");
        }

        [Fact]
        public void AlarmChangesReachTheMeterAndReadBack()
        {
            ShowSettingsTab(2);
            Click("button_alarm_off");
            Assert.Equal("0", Held("RA", 1));
            // Index 2, Output 1, is expected to store 1 in RA field 3.
            Get<ComboBox>("comboBox_DA1").SelectedIndex = 2;
            Assert.Equal("1", Held("RA", 3));
            Get<ComboBox>("comboBox_FA2").SelectedIndex = 2;
            Get<ComboBox>("comboBox_FAS2").SelectedIndex = 0;
            Assert.Equal("1", Held("RA", 16));
            Assert.Equal("128", Held("RA", 17));
            Get<ComboBox>("comboBox_RC4").SelectedIndex = 1;
            Get<ComboBox>("comboBox_RC1").SelectedIndex = 2;
            Get<NumericUpDown>("numericUpDown_RCON4").Value = 7.25m;
            WaitFor(() => Held("RA", 33) == "7250");

            // Leaving and returning re-reads RA, so the asserts below check what the meter kept,
            // not what the controls still show.
            ShowTab(0);
            ShowTab(2);
            Assert.Equal(2, Get<ComboBox>("comboBox_FA2").SelectedIndex);
            Assert.Equal(0, Get<ComboBox>("comboBox_FAS2").SelectedIndex);
            Assert.Equal(1, Get<ComboBox>("comboBox_RC4").SelectedIndex);
            Assert.Equal(strings.GetString("STR_ON_AT"), Get<Label>("label_RC4").Text);
            Assert.Equal(2, Get<ComboBox>("comboBox_RC1").SelectedIndex);
            Assert.Equal(7.25m, Get<NumericUpDown>("numericUpDown_RCON4").Value);

            // Off reaches the meter too.
            Get<ComboBox>("comboBox_FA2").SelectedIndex = 0;
            Get<ComboBox>("comboBox_RC4").SelectedIndex = 0;
            Assert.Equal("0", Held("RA", 15));
            Assert.Equal("0", Held("RA", 31));
        }

        [Fact]
        public void RemoteCodesAreLearnedAndTested()
        {
            ShowSettingsTab(2);
            Press("tabPage_alarm", "Test 3");
            // Before learning, testing code 3 gets UR0. After a learn it gets UR1.
            Assert.Equal("UR0", Get<string>("answere"));
            Assert.Equal(new[] { strings.GetString("STR_RC_LEARN_INFO"), strings.GetString("STR_RC_LEARN_OK") },
                AnswerOk(() => Press("tabPage_alarm", "Learn 3")));
            Assert.Contains("3", meter.Learned);
            Press("tabPage_alarm", "Test 3");
            Assert.Equal("UR1", Get<string>("answere"));

            // Out of range, the learn is refused, and the second message box carries the not-OK
            // text.
            meter.RemoteInRange = false;
            Assert.Equal(strings.GetString("STR_RC_LEARN_NOK"), AnswerOk(() => Press("tabPage_alarm", "Learn 10"))[1]);
            Assert.DoesNotContain("10", meter.Learned);
        }

        [Fact]
        public void InvalidLoggingTimesAreCorrectedAndWrittenBack()
        {
            // Month 13 makes the held start invalid. The form is expected to move the start to
            // about an hour ahead, set the stop one hour later, and write both back.
            Hold("RM", 5, "13");
            Hold("RM", 10, "20");
            ShowSettingsTab(3);
            DateTime start = Get<DateTimePicker>("dateTimePicker_DL_start").Value;
            Assert.InRange(start, DateTime.Now.AddMinutes(59), DateTime.Now.AddMinutes(61));
            Assert.Equal(start.Month.ToString(), Held("RM", 5));
            DateTime stop = start.AddHours(1);
            Assert.Equal(stop, Get<DateTimePicker>("dateTimePicker_DL_stop").Value);
            // RM field 7 holds the stop time in seconds since midnight, so 13:45:10 gives 49510.
            Assert.Equal((stop.Hour * 3600 + stop.Minute * 60 + stop.Second).ToString(), Held("RM", 7));
            Assert.Equal((stop.Year - 2000).ToString(), Held("RM", 10));
        }

        [Fact]
        public void NetworkTabShowsTcpServerPortAndAddress()
        {
            Hold("AR", 1, "0");
            Hold("AR", 2, "8080");
            ShowSettingsTab(4);
            // AR field 1 at 0 shows the TCP button as off, and field 2 sets the port box.
            Assert.Equal(strings.GetString("OFF"), Get<Button>("buttonTCPen").Text);
            Assert.Equal(8080m, Get<NumericUpDown>("numericUpDown1").Value);
            Assert.StartsWith("IP Address: ", Get<Label>("labelIP").Text);
        }
    }
}
