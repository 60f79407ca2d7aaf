using System;
using System.ComponentModel;
using System.Drawing;
using System.IO.Ports;
using System.Windows.Forms;

namespace OxyScan300
{
    partial class Form1
    {
        private IContainer components;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem toolStripMenuItemDO, toolStripMenuItemTDG;
        private StatusStrip statusStrip1;
        private ToolStripProgressBar toolStripProgressBar1;
        private CustomTabControl customTabControl1;
        private TabControl tabControl1;
        private TabPage tabPage1, tabPage4, tabPage_display, tabPage7, tabPage_alarm, tabPage_logging, tabPage_network;
        private PictureBox pictureBox_LAB, pictureBox_OD;
        private GroupBox groupBox_cal;
        private ProgressBar progressBar_cal;
        private TrackBar trackBar_contrast, trackBar_vol, trackBar_pitch;
        private DateTimePicker dateTimePicker1, dateTimePicker_DL_start, dateTimePicker_DL_stop;
        private Button button_device, button_settings, button_remote, button_pH, button_mV, button_Celsius,
            button_Fahrenheit, button_mBar, button_inHg, button_Sat, button_mmHg, button_apo_on, button_apo_off,
            button_acc_on, button_acc_off, button_sendtime, button_systime, button_bl_on, button_bl_off,
            button_bl_auto, button_F2_save, button_F2_log, button_man_temp, button_salinity, button_DO100,
            button_cal_ok, button_cal_stop, button_alarm_on, button_alarm_off, button_DL_prg, button_DL_start,
            button_DL_stop, buttonTCPen;
        private Label label_device, label_screen, label_hide_tabs, label_apo, label_contrast, label_vol, label_pitch,
            label_man_temp, label_salinity, label_cal, label_cal_prog, label_DA1, label_DA2, label_FA1, label_FA2,
            label_RC1, label_RC2, label_RC3, label_RC4, label_DL_start, label_DL_stop, labelIP;
        private ComboBox comboBox_apo, comboBox_bl, comboBox_alarm_interval, comboBox_DA1, comboBox_DA2,
            comboBox_DAS1, comboBox_DAS2, comboBox_DAU1, comboBox_DAU2, comboBox_DAI1, comboBox_DAI2,
            comboBox_FA1, comboBox_FA2, comboBox_FAS1, comboBox_FAS2, comboBox_FAU1, comboBox_FAU2,
            comboBox_RC1, comboBox_RC2, comboBox_RC3, comboBox_RC4, comboBox_RCU1, comboBox_RCU2, comboBox_RCU3,
            comboBox_RCU4, comboBox_DL_interval;
        private NumericUpDown numericUpDown_man_temp, numericUpDown_salinity, numericUpDown_A1, numericUpDown_A2,
            numericUpDown_FA1, numericUpDown_FA2, numericUpDown_RCON1, numericUpDown_RCON2, numericUpDown_RCON3,
            numericUpDown_RCON4, numericUpDown_RCOFF1, numericUpDown_RCOFF2, numericUpDown_RCOFF3,
            numericUpDown_RCOFF4, numericUpDown1;
        private Timer timer2, timer3, timer4, timer_mirror;
        private SerialPort serialPort1;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private static T Place<T>(Control parent, T control, string text, int x, int y, int width = 80, int height = 24) where T : Control
        {
            control.Text = text;
            control.SetBounds(x, y, width, height);
            parent.Controls.Add(control);
            return control;
        }

        private static ComboBox Combo(Control parent, int x, int y, int width, EventHandler changed, params object[] items)
        {
            ComboBox combo = Place(parent, new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList }, "", x, y, width);
            combo.Items.AddRange(items);
            if (changed != null) combo.SelectedIndexChanged += changed;
            return combo;
        }

        private static NumericUpDown Number(Control parent, int x, int y, decimal minimum, decimal maximum, EventHandler changed)
        {
            NumericUpDown number = Place(parent, new NumericUpDown { DecimalPlaces = 3, Minimum = minimum, Maximum = maximum }, "", x, y, 90);
            number.ValueChanged += changed;
            return number;
        }

        private static Button Btn(Control parent, string text, int x, int y, EventHandler click, int width = 80)
        {
            Button button = Place(parent, new Button(), text, x, y, width, 28);
            if (click != null) button.Click += click;
            return button;
        }

        private static DateTimePicker Picker(Control parent, int x, int y)
        {
            return Place(parent, new DateTimePicker { Format = DateTimePickerFormat.Custom, CustomFormat = "dd.MM.yyyy HH:mm:ss" }, "", x, y, 170);
        }

        private static TrackBar Slider(Control parent, int y, int maximum, EventHandler scroll)
        {
            TrackBar slider = Place(parent, new TrackBar { Maximum = maximum, TickFrequency = maximum > 20 ? 10 : 1 }, "", 110, y, 260, 45);
            slider.Scroll += scroll;
            return slider;
        }

        private void InitializeComponent()
        {
            components = new Container();
            timer2 = new Timer(components) { Interval = 500 };
            timer2.Tick += timer2_Tick;
            timer3 = new Timer(components) { Interval = 1000, Enabled = true };
            timer3.Tick += timer3_Tick;
            timer4 = new Timer(components) { Interval = 100 };
            timer4.Tick += timer4_Tick;
            timer_mirror = new Timer(components) { Interval = 500 };
            timer_mirror.Tick += timer_mirror_Tick;
            serialPort1 = new SerialPort(components) { ReadTimeout = 3000, NewLine = "\n" };

            SuspendLayout();
            Text = "DO meter settings";
            ClientSize = new Size(1000, 690);
            Load += Form1_Load;

            toolStripMenuItemDO = new ToolStripMenuItem("DO");
            toolStripMenuItemTDG = new ToolStripMenuItem("TDG");
            menuStrip1 = new MenuStrip();
            menuStrip1.Items.Add(new ToolStripMenuItem("Channel", null, toolStripMenuItemDO, toolStripMenuItemTDG));
            toolStripProgressBar1 = new ToolStripProgressBar { Maximum = 3 };
            statusStrip1 = new StatusStrip();
            statusStrip1.Items.Add(toolStripProgressBar1);

            button_device = Btn(this, "Device", 10, 40, button_device_Click, 90);
            button_settings = Btn(this, "Settings", 10, 80, button19_Click, 90);
            button_remote = Btn(this, "Remote", 10, 120, button_remote_Click, 90);

            customTabControl1 = Place(this, new CustomTabControl(), "", 110, 30, 880, 630);
            tabPage1 = new TabPage("Device");
            tabPage4 = new TabPage("Settings");
            customTabControl1.TabPages.AddRange(new[] { tabPage1, tabPage4 });

            // Device page: the meter's picture (a blank placeholder), its mirrored screen and identity.
            label_screen = Place(tabPage1, new Label { BackColor = Color.Honeydew, Font = new Font(FontFamily.GenericMonospace, 12) }, "", 40, 60, 240, 60);
            pictureBox_LAB = Place(tabPage1, new PictureBox { BackColor = Color.LightSteelBlue, Visible = false }, "", 20, 20, 280, 540);
            pictureBox_LAB.MouseDown += pictureBox_LAB_MD;
            pictureBox_LAB.MouseUp += pictureBox_LAB_MU;
            pictureBox_OD = Place(tabPage1, new PictureBox { BackColor = Color.LightGray, Visible = false }, "", 20, 20, 280, 540);
            pictureBox_OD.MouseDown += pictureBox_OD_MD;
            pictureBox_OD.MouseUp += pictureBox_OD_MU;
            label_device = Place(tabPage1, new Label(), "", 330, 20, 500, 120);

            // Settings page
            label_hide_tabs = Place(tabPage4, new Label { Visible = false }, "", 0, 0, 880, 26);
            tabControl1 = Place(tabPage4, new TabControl(), "", 0, 0, 870, 620);
            tabPage_display = new TabPage("Display");
            tabPage7 = new TabPage("Calibration");
            tabPage_alarm = new TabPage("Alarm");
            tabPage_logging = new TabPage("Data logging");
            tabPage_network = new TabPage("Network");
            tabControl1.TabPages.AddRange(new[] { tabPage_display, tabPage7, tabPage_alarm, tabPage_logging, tabPage_network });
            tabControl1.SelectedIndexChanged += device_settings_tab_changed;

            // Display
            TabPage page = tabPage_display;
            button_pH = Btn(page, "pH", 10, 10, button_pH_Click);
            button_mV = Btn(page, "mV", 95, 10, button_mV_Click);
            button_Celsius = Btn(page, "°C", 200, 10, null);
            button_Fahrenheit = Btn(page, "°F", 285, 10, null);
            button_mBar = Btn(page, "mbar", 390, 10, null);
            button_inHg = Btn(page, "inHg", 475, 10, null);
            button_Sat = Btn(page, "% Sat", 580, 10, button_Sat_Click);
            button_mmHg = Btn(page, "mmHg", 665, 10, button_mmHg_Click);
            button_apo_on = Btn(page, "Auto off on", 10, 50, button_apo_on_Click, 100);
            button_apo_off = Btn(page, "Auto off off", 115, 50, button_apo_off_Click, 100);
            label_apo = Place(page, new Label(), "Off after", 230, 55);
            comboBox_apo = Combo(page, 315, 52, 90, null);
            comboBox_bl = Combo(page, 315, 232, 90, null);
            for (int minutes = 1; minutes <= 30; minutes++)
            {
                comboBox_apo.Items.Add(minutes + " min");
                comboBox_bl.Items.Add(minutes + " min");
            }
            comboBox_apo.SelectedIndexChanged += comboBox_apo_SelectedIndexChanged;
            comboBox_bl.SelectedIndexChanged += comboBox_bl_SelectedIndexChanged;
            Place(page, new Label(), "Contrast", 10, 95);
            trackBar_contrast = Slider(page, 90, 14, trackBar_contrast_Scroll);
            label_contrast = Place(page, new Label(), "", 380, 95, 40);
            button_acc_on = Btn(page, "Accessory on", 10, 145, button_acc_on_Click, 100);
            button_acc_off = Btn(page, "Accessory off", 115, 145, button_acc_off_Click, 100);
            dateTimePicker1 = Picker(page, 10, 190);
            button_sendtime = Btn(page, "Send time", 190, 188, button_sendtime_Click, 90);
            button_systime = Btn(page, "PC time sync", 285, 188, button_systime_Click, 100);
            button_bl_on = Btn(page, "Light on", 10, 230, button_bl_on_Click);
            button_bl_off = Btn(page, "Light off", 95, 230, button_bl_off_Click);
            button_bl_auto = Btn(page, "Light auto", 180, 230, button_bl_auto_Click, 100);
            button_F2_save = Btn(page, "F2: save", 10, 270, button20_Click);
            button_F2_log = Btn(page, "F2: log", 95, 270, button21_Click);
            Place(page, new Label(), "Volume", 10, 315);
            trackBar_vol = Slider(page, 310, 100, trackBar_vol_Scroll);
            label_vol = Place(page, new Label(), "", 380, 315, 40);
            Place(page, new Label(), "Pitch", 10, 365);
            trackBar_pitch = Slider(page, 360, 100, trackBar_pitch_Scroll);
            label_pitch = Place(page, new Label(), "", 380, 365, 40);

            // Calibration
            page = tabPage7;
            button_man_temp = Btn(page, "Manual temp.", 10, 10, button_man_temp_Click, 110);
            label_man_temp = Place(page, new Label(), "°C", 130, 15, 40);
            numericUpDown_man_temp = Number(page, 175, 12, -50, 150, numericUpDown_man_temp_ValueChanged);
            button_salinity = Btn(page, "Salinity", 10, 45, button_salinity_Click, 110);
            label_salinity = Place(page, new Label(), "g/l", 130, 50, 40);
            numericUpDown_salinity = Number(page, 175, 47, 0, 100, numericUpDown_salinity_ValueChanged);
            button_DO100 = Btn(page, "DO 100 %", 10, 85, button19_Click_1, 110);
            groupBox_cal = Place(page, new GroupBox { Visible = false }, "Calibration", 10, 125, 500, 200);
            label_cal = Place(groupBox_cal, new Label(), "", 10, 20, 480, 90);
            label_cal_prog = Place(groupBox_cal, new Label { Visible = false }, "", 10, 118, 90);
            progressBar_cal = Place(groupBox_cal, new ProgressBar { Visible = false }, "", 110, 115, 370, 20);
            button_cal_ok = Btn(groupBox_cal, "OK", 10, 155, button_cal_ok_Click);
            button_cal_stop = Btn(groupBox_cal, "Cancel", 100, 155, button31_Click);
            button_cal_ok.Visible = button_cal_stop.Visible = false;

            // Alarm
            page = tabPage_alarm;
            object[] units = { "mg/l", "% Sat", "°C", "mbar" };
            object[] signs = { "<", ">" };
            object[] sources = { "Off", "DO", "Temperature", "Pressure" };
            object[] relays = { "Off", "On at", "Off at" };
            object[] inputs = { "Input 1", "Input 2", "Input 3", "Input 4" };
            button_alarm_on = Btn(page, "Alarm on", 10, 10, button_alarm_on_Click);
            button_alarm_off = Btn(page, "Alarm off", 95, 10, button_alarm_off_Click);
            comboBox_alarm_interval = Combo(page, 190, 12, 100, comboBox_alarm_interval_SelectedIndexChanged, "1 s", "5 s", "10 s", "30 s", "1 min", "5 min");
            string[] rows = { "DA1", "DA2", "FA1", "FA2", "RC1", "RC2", "RC3", "RC4" };
            for (int row = 0; row < rows.Length; row++)
                Place(page, new Label(), rows[row], 10, 55 + row * 30, 40);
            comboBox_DA1 = Combo(page, 55, 52, 110, comboBox1_SelectedIndexChanged, "Off", "Output 2", "Output 1", "Output 1+2");
            label_DA1 = Place(page, new Label(), "Alarm at", 175, 55, 70);
            comboBox_DAS1 = Combo(page, 250, 52, 45, comboBox_DAS1_SelectedIndexChanged, signs);
            numericUpDown_A1 = Number(page, 300, 52, -100000, 100000, numericUpDown_A1_ValueChanged);
            comboBox_DAU1 = Combo(page, 395, 52, 80, comboBox_DAU1_SelectedIndexChanged, units);
            comboBox_DAI1 = Combo(page, 480, 52, 90, comboBox_DAI1_SelectedIndexChanged, inputs);
            comboBox_DA2 = Combo(page, 55, 82, 110, comboBox_DA2_SelectedIndexChanged, "Off", "Output 2", "Output 1", "Output 1+2");
            label_DA2 = Place(page, new Label(), "Alarm at", 175, 85, 70);
            comboBox_DAS2 = Combo(page, 250, 82, 45, comboBox_DAS2_SelectedIndexChanged, signs);
            numericUpDown_A2 = Number(page, 300, 82, -100000, 100000, numericUpDown_A2_ValueChanged);
            comboBox_DAU2 = Combo(page, 395, 82, 80, comboBox_DAU2_SelectedIndexChanged, units);
            comboBox_DAI2 = Combo(page, 480, 82, 90, comboBox_DAI2_SelectedIndexChanged, inputs);
            comboBox_FA1 = Combo(page, 55, 112, 110, comboBox12_SelectedIndexChanged, sources);
            label_FA1 = Place(page, new Label(), "Alarm at", 175, 115, 70);
            comboBox_FAS1 = Combo(page, 250, 112, 45, comboBox_FAS1_SelectedIndexChanged, signs);
            numericUpDown_FA1 = Number(page, 300, 112, -100000, 100000, numericUpDown_FA1_ValueChanged);
            comboBox_FAU1 = Combo(page, 395, 112, 80, comboBox_FAU1_SelectedIndexChanged, units);
            comboBox_FA2 = Combo(page, 55, 142, 110, comboBox_FA2_SelectedIndexChanged, sources);
            label_FA2 = Place(page, new Label(), "Alarm at", 175, 145, 70);
            comboBox_FAS2 = Combo(page, 250, 142, 45, comboBox_FAS2_SelectedIndexChanged, signs);
            numericUpDown_FA2 = Number(page, 300, 142, -100000, 100000, numericUpDown_FA2_ValueChanged);
            comboBox_FAU2 = Combo(page, 395, 142, 80, comboBox_FAU2_SelectedIndexChanged, units);
            comboBox_RC1 = Combo(page, 55, 172, 110, comboBox_RC1_SelectedIndexChanged, relays);
            label_RC1 = Place(page, new Label(), "", 175, 175, 70);
            numericUpDown_RCON1 = Number(page, 250, 172, -100000, 100000, numericUpDown_RCON1_ValueChanged_1);
            numericUpDown_RCOFF1 = Number(page, 345, 172, -100000, 100000, numericUpDown_RCOFF1_ValueChanged);
            comboBox_RCU1 = Combo(page, 440, 172, 80, comboBox_RCU1_SelectedIndexChanged, units);
            comboBox_RC2 = Combo(page, 55, 202, 110, comboBox_RC2_SelectedIndexChanged, relays);
            label_RC2 = Place(page, new Label(), "", 175, 205, 70);
            numericUpDown_RCON2 = Number(page, 250, 202, -100000, 100000, numericUpDown_RCON2_ValueChanged);
            numericUpDown_RCOFF2 = Number(page, 345, 202, -100000, 100000, numericUpDown_RCOFF2_ValueChanged);
            comboBox_RCU2 = Combo(page, 440, 202, 80, comboBox_RCU2_SelectedIndexChanged, units);
            comboBox_RC3 = Combo(page, 55, 232, 110, comboBox_RC3_SelectedIndexChanged, relays);
            label_RC3 = Place(page, new Label(), "", 175, 235, 70);
            numericUpDown_RCON3 = Number(page, 250, 232, -100000, 100000, numericUpDown_RCON3_ValueChanged);
            numericUpDown_RCOFF3 = Number(page, 345, 232, -100000, 100000, numericUpDown_RCOFF3_ValueChanged);
            comboBox_RCU3 = Combo(page, 440, 232, 80, comboBox_RCU3_SelectedIndexChanged, units);
            comboBox_RC4 = Combo(page, 55, 262, 110, comboBox_RC4_SelectedIndexChanged, relays);
            label_RC4 = Place(page, new Label(), "", 175, 265, 70);
            numericUpDown_RCON4 = Number(page, 250, 262, -100000, 100000, numericUpDown_RCON4_ValueChanged);
            numericUpDown_RCOFF4 = Number(page, 345, 262, -100000, 100000, numericUpDown_RCOFF4_ValueChanged);
            comboBox_RCU4 = Combo(page, 440, 262, 80, comboBox_RCU4_SelectedIndexChanged, units);
            // Remote-control codes 0-7, 9 and 10: learn and test.
            string[] codes = { "0", "1", "2", "3", "4", "5", "6", "7", "9", "10" };
            EventHandler[] learn = { button14_Click_1, button11_Click_1, button18_Click, button17_Click_1, button23_Click_1, button22_Click, button27_Click, button26_Click, button7_Click_2, button10_Click };
            EventHandler[] test = { button12_Click_1, button13_Click_1, button16_Click_1, button15_Click, button21_Click_1, button20_Click_1, button25_Click, button24_Click, button8_Click, button9_Click };
            for (int n = 0; n < codes.Length; n++)
            {
                Btn(page, "Learn " + codes[n], 10 + n * 80, 310, learn[n], 76);
                Btn(page, "Test " + codes[n], 10 + n * 80, 342, test[n], 76);
            }

            // Data logging
            page = tabPage_logging;
            button_DL_prg = Btn(page, "Program", 10, 10, null);
            button_DL_start = Btn(page, "Start", 95, 10, null);
            button_DL_stop = Btn(page, "Stop", 180, 10, null);
            comboBox_DL_interval = Combo(page, 10, 50, 100, null, "1 s", "2 s", "5 s", "10 s", "30 s", "1 min", "5 min", "10 min", "30 min", "1 h");
            label_DL_start = Place(page, new Label(), "Start", 10, 93);
            dateTimePicker_DL_start = Picker(page, 95, 90);
            label_DL_stop = Place(page, new Label(), "Stop", 10, 128);
            dateTimePicker_DL_stop = Picker(page, 95, 125);

            // Network
            page = tabPage_network;
            buttonTCPen = Btn(page, "OFF", 10, 10, null);
            Place(page, new Label(), "TCP port", 100, 15, 60);
            numericUpDown1 = Place(page, new NumericUpDown { Maximum = 65535 }, "", 165, 12, 90);
            labelIP = Place(page, new Label(), "", 10, 50, 300);

            label_hide_tabs.BringToFront();
            label_screen.BringToFront();
            Controls.Add(menuStrip1);
            Controls.Add(statusStrip1);
            MainMenuStrip = menuStrip1;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
