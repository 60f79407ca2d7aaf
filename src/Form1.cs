/*
 * Serves as a desktop window that talks to a meter over a serial line: it reads the meter's
 * settings records and writes changes back. Each exchange opens serialPort1, sends one
 * newline-ended command, reads one reply line and closes the port again. A reply counts only when
 * it starts with the same two-letter code as the command. The read methods split the reply on tabs
 * into an array kept in a field, set buttons, lists and numeric boxes from its fields, and clamp
 * values that are out of range. Click and scroll handlers edit those same arrays in place and send
 * them back, while menu_active decides whether write_settings sends anything; a serial error
 * empties PORT until device_info reloads it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Data;
using System.IO.Ports;
using System.Net.Sockets;
using System.Resources;
using System.Configuration;

namespace OxyScan300
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Serial port name used by openPort. device_info loads it from the PORT app setting, and
        /// any serial error empties it, so later exchanges return 0 without touching the port until
        /// device_info runs again.
        /// </summary>
        private string PORT = "";
        /// <summary>
        /// Last reply line read by write_settings; only its first two characters are compared with
        /// the command.
        /// </summary>
        private string answere = "";
        /// <summary>
        /// Last reply line read by read_settings. The read_settings_* methods split it on tabs
        /// right after the call, so another read in between would replace it.
        /// </summary>
        private string response = "";
        /// <summary>
        /// Gate for write_settings, which sends nothing while this is false. button19_Click keeps
        /// it false while it fills the display controls, and the read methods force it true for a
        /// moment when they must write a corrected record back.
        /// </summary>
        private bool menu_active = false;
        /// <summary>
        /// Set from RT field 1, where any nonzero value means true.
        /// </summary>
        private bool time_autosync = false;
        private int device_language = 0;
        /// <summary>
        /// Channel type from RT field 3. Any positive value disables tabPage7 and checks the TDG
        /// menu item instead of DO.
        /// </summary>
        private int ch0type = 0;
        /// <summary>
        /// Set true when bit 0 of the AR control field is set, and set false only when that field
        /// is 0; other values with bit 0 clear leave it as it was.
        /// </summary>
        private bool update_live_readings = false;
        private bool enableTCPserver = false;
        /// <summary>
        /// Port number from AR field 2, also shown in numericUpDown1.
        /// </summary>
        private int TCPserverPort = 0;
        private bool mirroring = false;
        private bool wait_for_ok = false;
        private string cal_next_cmd = "";
        /// <summary>
        /// Each array holds one reply split on tabs, with the command code at index 0 and values
        /// from index 1. Handlers change entries in place and send the whole array back, so its
        /// length and field order must stay as the meter sent them.
        /// </summary>
        private string[] preferencies_settings, ls_settings, memory_settings, display_settings, calibration_settings, alarm_settings;
        /// <summary>
        /// Record waiting for timer2 to send it. It starts as a single empty field, which
        /// timer2_Tick treats as nothing to send.
        /// </summary>
        private string[] timed_write_tab = { "" };

        public Form1()
        {
            InitializeComponent();
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            // Reads the meter as soon as the window loads, so the Device page shows either the
            // meter or the no-meter text from the start.
            device_info();
        }

        private void button_device_Click(object sender, EventArgs e)
        {
            // Re-reads the meter on demand, which also reloads a PORT that an earlier error
            // emptied.
            device_info();
        }

        /// <summary>
        /// Loads PORT from the PORT setting, shows the Device page and reads the meter's identity
        /// (RI) and preferences (RT). The Remote button shows only when the meter answered.
        /// </summary>
        private void device_info()
        {
            // Resources of Form1 supply the localized device and no-meter format strings.
            System.Resources.ResourceManager rm
                = new System.Resources.ResourceManager(typeof(Form1));
            stop_mirror();
            // The Remote button stays hidden unless the RI read below succeeds.
            button_remote.Visible = false;
            // A missing setting gives an empty name, which makes openPort return 0 and leads to
            // the no-meter text.
            PORT = ConfigurationManager.AppSettings["PORT"] ?? "";
            // Kept apart because read_settings empties PORT on a serial error, and the label
            // should still name the port that was tried.
            string port = PORT;
            customTabControl1.SelectedTab = tabPage1;
            if (read_settings("RI\n") == 1)
            {
                // The reply must carry at least four tab-separated fields, because fields 1 to 3
                // are read below.
                string[] info = response.Split('\t');
                // A model field of "OD" shows the OD picture; any other value shows the LAB
                // picture.
                pictureBox_OD.Visible = info[1] == "OD";
                pictureBox_LAB.Visible = !pictureBox_OD.Visible;
                // RI fields 1, 2 and 3, plus the port name, are the four format arguments of
                // STR_DEVICE.
                label_device.Text = string.Format(rm.GetString("STR_DEVICE"), info[1], info[2], info[3], port);
                // Preferences are read only after a good RI reply, and their result is not
                // checked.
                read_settings_preferencies();
                button_remote.Visible = true;
            }
            else
            {
                pictureBox_OD.Visible = false;
                pictureBox_LAB.Visible = false;
                label_device.Text = string.Format(rm.GetString("STR_NO_METER"), port);
            }
        }

        /// <summary>
        /// Opens serialPort1 on PORT unless it is open already. Returns 1 when the port is usable.
        /// </summary>
        private int openPort()
        {
            // With no port name, whether not configured or emptied after an error, nothing is
            // attempted.
            if (PORT.Length == 0)
                return 0;
            // A port that is already open is reused as it is.
            if (serialPort1.IsOpen)
                return 1;
            // Any failure to open, such as a busy or unknown port, is reported as 0 instead of
            // thrown, and PORT is left unchanged here.
            try
            {
                serialPort1.PortName = PORT;
                serialPort1.Open();
                return 1;
            }
            catch
            {
                return 0;
            }
        }

        private void closePort()
        {
            // Checking IsOpen lets callers call this after any outcome.
            if (serialPort1.IsOpen)
                serialPort1.Close();
        }

        /// <summary>
        /// Drops stale input on the open port. Returns 1 when the port is open.
        /// </summary>
        private int serialConnect()
        {
            // Returns 0 without touching the buffer when the port is not open.
            if (!serialPort1.IsOpen)
                return 0;
            // Dropping bytes left from an earlier exchange keeps the next ReadLine from returning
            // an old line.
            serialPort1.DiscardInBuffer();
            return 1;
        }

        /// <summary>
        /// Sends a read command and keeps the reply line in response. Returns 1 when the reply
        /// begins with the command's two-character code, 0 when it does not or nothing was sent,
        /// and -1 on a serial error, which also clears PORT.
        /// </summary>
        private int read_settings(string command)
        {
            int ret = 0;
            if (openPort() == 1)
            {
                if (serialConnect() == 1)
                {
                    try
                    {
                        serialPort1.Write(command);
                        // ReadLine waits for a newline until the port's read timeout runs out; a
                        // timeout lands in the catch.
                        response = serialPort1.ReadLine();
                        // For "RT\n" the reply must start with "RT". A reply with another code
                        // leaves ret at 0, but response still holds it.
                        if (response.StartsWith(command.Substring(0, 2)))
                            ret = 1;
                    }
                    catch
                    {
                        // Emptying PORT makes every later exchange return 0 until device_info
                        // reloads it.
                        PORT = "";
                        ret = -1;
                    }
                }
                // Whenever the port was opened, it is closed after the command, whether or not the
                // command succeeded, so no handle stays open between exchanges.
                closePort();
            }
            return ret;
        }

        /// <summary>
        /// Sends a whole record: its fields joined by tabs, ended by a new line.
        /// </summary>
        private int write_settings(string[] tab)
        {
            // For example {"AW","1","5000"} becomes "AW\t1\t5000\n". The first field becomes the
            // command code that the reply must echo.
            return write_settings(string.Join("\t", tab) + "\n");
        }

        private int write_settings(string command)
        {
            int ret = 0;
            // Nothing is sent while menu_active is false. The method then returns 0 but still sets
            // the progress bar to 3.
            if (menu_active)
            {
                if (openPort() == 1)
                {
                    System.Resources.ResourceManager rm
                       = new System.Resources.ResourceManager(typeof(Form1));
                    if (PORT.Length > 0)
                    {
                        ret = serialConnect();
                        if (ret == 1)
                        {
                            // The bar runs from 0 to 3: it reaches 1 after sending, 2 after the
                            // reply, and 3 at the end whatever the outcome.
                            toolStripProgressBar1.Minimum = 0;
                            toolStripProgressBar1.Maximum = 3;
                            toolStripProgressBar1.Value = 0;
                            toolStripProgressBar1.Step = 1;
                            try
                            {
                                // The reply gets up to 5000 ms; the shorter 3000 ms is restored
                                // only after a reply was read.
                                serialPort1.ReadTimeout = 5000;
                                serialPort1.Write(command);
                                toolStripProgressBar1.Value = 1;
                                answere = serialPort1.ReadLine();
                                serialPort1.ReadTimeout = 3000;
                                toolStripProgressBar1.Value = 2;
                                // A reply shorter than two characters makes Substring throw here
                                // and is handled like a serial error.
                                if (answere.Substring(0, 2) != command.Substring(0, 2))
                                {
                                    ret = 0;
                                }
                            }
                            catch
                            {
                                closePort();
                                PORT = "";
                                ret = -1;
                            }
                        }
                    }
                    closePort();
                }
            }
            toolStripProgressBar1.Value = 3;
            return ret;
        }

        private int read_settings_preferencies()
        {
            int ret = 1;

            // RT fields 1 to 3 are parsed in order. A field that is not a number makes Convert
            // throw, and the method returns 0 after the earlier fields were already applied.
            ret = read_settings("RT\n");
            if (ret == 1)
            {
                try
                {
                    preferencies_settings = response.Split('\t');
                    int sval = Convert.ToInt32(preferencies_settings[1]);
                    if (sval != 0) time_autosync = true; else time_autosync = false;
                    device_language = Convert.ToInt32(preferencies_settings[2]);
                    ch0type = Convert.ToInt32(preferencies_settings[3]);
                    // A positive channel type selects TDG: tabPage7 is disabled and DO unchecked.
                    // A type of 0 or below selects DO and enables tabPage7.
                    if (ch0type > 0)
                    {
                        tabPage7.Enabled = false;
                        toolStripMenuItemDO.Checked = false;
                        toolStripMenuItemTDG.Checked = true;
                    }
                    else
                    {
                        tabPage7.Enabled = true;
                        toolStripMenuItemDO.Checked = true;
                        toolStripMenuItemTDG.Checked = false;
                    }
                }
                catch { ret = 0; }
            }
            return ret;
        }

        private int read_settings_ls()
        {
            System.Resources.ResourceManager rm
                = new System.Resources.ResourceManager(typeof(Form1));
            int ret = 1;

            ret = read_settings("AR\n");
            if (ret == 1)
            {
                try
                {
                    ls_settings = response.Split('\t');
                    int tcp_control = Convert.ToInt32(ls_settings[1]);
                    // Bit 0 of field 1 switches the TCP server on. Example: 3 turns it on along
                    // with live readings; 2 turns it off but leaves update_live_readings as it
                    // was; 0 turns both off.
                    if ((tcp_control & 1) != 0)
                    {
                        buttonTCPen.BackColor = System.Drawing.Color.Lime;
                        buttonTCPen.Text = rm.GetString("ON");
                        update_live_readings = true;
                        enableTCPserver = true;
                    }
                    else
                    {
                        enableTCPserver = false;
                        buttonTCPen.BackColor = System.Drawing.Color.Transparent;
                        buttonTCPen.Text = rm.GetString("OFF");
                        if (tcp_control == 0)
                            update_live_readings = false;
                    }
                    TCPserverPort = Convert.ToInt32(ls_settings[2]);
                    // NumericUpDown rejects a value outside its range by throwing, and the catch
                    // turns that into a return of 0.
                    numericUpDown1.Value = TCPserverPort;
                    // With this code, write_settings(ls_settings) expects the reply to start with
                    // "AW".
                    ls_settings[0] = "AW"; // Make sure to send updated remote control status along with settings

                    // The catch also covers this line, so a failure here returns 0 after the
                    // settings were already applied.
                    labelIP.Text = "IP Address: " + LocalIPAddress().ToString();
                }
                catch { ret = 0; }
            }
            return ret;
        }

        private int read_settings_memory()
        {
            // label_hide_tabs is shown while the record is read and applied, and hidden again
            // before returning.
            label_hide_tabs.Visible = true;
            int ret = read_settings("RM\n");
            if (ret == 1)
            {
                memory_settings = response.Split('\t');
                int sval = Convert.ToInt32(memory_settings[1]);
                // Field 1 is the logger state. 2 lights the program button and enables the date
                // pickers. 1 lights start and locks the program button and the pickers. Any other
                // value lights stop and unlocks everything.
                if (sval == 2)
                {
                    button_DL_prg.BackColor = Color.Lime;
                    button_DL_start.BackColor = Color.Transparent;
                    button_DL_stop.BackColor = Color.Transparent;
                    button_DL_prg.Enabled = true;
                    button_DL_start.Enabled = true;
                    button_DL_stop.Enabled = true;
                    label_DL_start.Enabled = true;
                    label_DL_stop.Enabled = true;
                    dateTimePicker_DL_start.Enabled = true;
                    dateTimePicker_DL_stop.Enabled = true;
                }
                else if (sval == 1)
                {
                    button_DL_prg.BackColor = Color.Transparent;
                    button_DL_start.BackColor = Color.Lime;
                    button_DL_stop.BackColor = Color.Transparent;
                    button_DL_prg.Enabled = false;
                    button_DL_start.Enabled = true;
                    button_DL_stop.Enabled = true;
                    label_DL_start.Enabled = false;
                    label_DL_stop.Enabled = false;
                    dateTimePicker_DL_start.Enabled = false;
                    dateTimePicker_DL_stop.Enabled = false;
                }
                else
                {
                    button_DL_prg.BackColor = Color.Transparent;
                    button_DL_start.BackColor = Color.Transparent;
                    button_DL_stop.BackColor = Color.Lime;
                    button_DL_prg.Enabled = true;
                    button_DL_start.Enabled = true;
                    button_DL_stop.Enabled = true;
                    label_DL_start.Enabled = true;
                    label_DL_stop.Enabled = true;
                    dateTimePicker_DL_start.Enabled = true;
                    dateTimePicker_DL_stop.Enabled = true;
                }
                sval = Convert.ToInt32(memory_settings[2]);
                // Field 2 is used directly as the index in the interval list.
                comboBox_DL_interval.SelectedIndex = sval;
                // start time
                int sec = Convert.ToInt32(memory_settings[3]);
                int min = sec / 60;
                sec = sec - min * 60;
                int hour = min / 60;
                min = min - hour * 60;
                int day = Convert.ToInt32(memory_settings[4]);
                int month = Convert.ToInt32(memory_settings[5]);
                // Field 6 is the year minus 2000.
                int year = Convert.ToInt32(memory_settings[6]) + 2000;
                try
                {
                    // An impossible date, such as day 0 or month 13, makes the DateTime
                    // constructor throw and selects the fallback below.
                    dateTimePicker_DL_start.Value = new System.DateTime(year, month, day, hour, min, sec);
                }
                catch
                {
                    // The fallback start is one hour from now. Fields 3 to 6 are rebuilt from it
                    // in the same encoding, so the meter gets a valid start time.
                    dateTimePicker_DL_start.Value = DateTime.Now;
                    dateTimePicker_DL_start.Value = dateTimePicker_DL_start.Value.AddHours(1);
                    memory_settings[3] = Convert.ToString(dateTimePicker_DL_start.Value.Second + dateTimePicker_DL_start.Value.Minute * 60 + dateTimePicker_DL_start.Value.Hour * 3600);
                    memory_settings[4] = Convert.ToString(dateTimePicker_DL_start.Value.Day);
                    memory_settings[5] = Convert.ToString(dateTimePicker_DL_start.Value.Month);
                    memory_settings[6] = Convert.ToString(dateTimePicker_DL_start.Value.Year - 2000);
                    // write_settings sends only while menu_active is true, so the flag is forced
                    // on for this write-back and restored afterwards.
                    bool temp = menu_active;
                    menu_active = true;
                    write_settings(memory_settings);
                    menu_active = temp;
                }
                // stop time
                sec = Convert.ToInt32(memory_settings[7]);
                min = sec / 60;
                sec = sec - min * 60;
                hour = min / 60;
                min = min - hour * 60;
                day = Convert.ToInt32(memory_settings[8]);
                month = Convert.ToInt32(memory_settings[9]);
                year = Convert.ToInt32(memory_settings[10]) + 2000;
                try
                {
                    dateTimePicker_DL_stop.Value = new System.DateTime(year, month, day, hour, min, sec);
                    // CompareTo returns 0 or more when the stop is not after the start. The throw
                    // then reuses the same fallback as an invalid date.
                    if (dateTimePicker_DL_start.Value.CompareTo(dateTimePicker_DL_stop.Value) > -1)
                    {
                        throw new ArgumentException("Stop time before start.");
                    }
                }
                catch
                {
                    // The fallback stop is one hour after the start shown, which is the fallback
                    // start when that was replaced too.
                    dateTimePicker_DL_stop.Value = dateTimePicker_DL_start.Value.AddHours(1);
                    memory_settings[7] = Convert.ToString(dateTimePicker_DL_stop.Value.Second + dateTimePicker_DL_stop.Value.Minute * 60 + dateTimePicker_DL_stop.Value.Hour * 3600);
                    memory_settings[8] = Convert.ToString(dateTimePicker_DL_stop.Value.Day);
                    memory_settings[9] = Convert.ToString(dateTimePicker_DL_stop.Value.Month);
                    memory_settings[10] = Convert.ToString(dateTimePicker_DL_stop.Value.Year - 2000);
                    bool temp = menu_active;
                    menu_active = true;
                    write_settings(memory_settings);
                    menu_active = temp;
                }
            }
            label_hide_tabs.Visible = false;
            return ret;
        }

        private int read_settings_display()
        {
            label_hide_tabs.Visible = true;
            int ret = read_settings("RD\n");
            int sval, sec, min, hour, day, month, year;
            // Set when the clock fields are replaced, so the corrected record is written once,
            // after all fields are applied.
            bool write_date_back = false;
            if (ret == 1)
            {
                display_settings = response.Split('\t');
                sval = Convert.ToInt32(display_settings[1]);
                // Field 1: 0 lights pH, 1 lights mV, and any other value lights neither. The pH
                // and mV handlers store 2 for that state.
                if (sval == 1)
                {
                    button_pH.BackColor = Color.Transparent;
                    button_mV.BackColor = Color.Lime;
                }
                else if (sval == 0)
                {
                    button_mV.BackColor = Color.Transparent;
                    button_pH.BackColor = Color.Lime;
                }
                else // unit = normal
                {
                    button_mV.BackColor = Color.Transparent;
                    button_pH.BackColor = Color.Transparent;
                }
                // Fields 2, 3 and 4 are two-way choices. 0 lights Celsius, mBar and Sat; any other
                // value lights Fahrenheit, inHg and mmHg.
                sval = Convert.ToInt32(display_settings[2]);
                if (sval != 0)
                {
                    button_Celsius.BackColor = Color.Transparent;
                    button_Fahrenheit.BackColor = Color.Lime;
                }
                else
                {
                    button_Celsius.BackColor = Color.Lime;
                    button_Fahrenheit.BackColor = Color.Transparent;
                }
                sval = Convert.ToInt32(display_settings[3]);
                if (sval != 0)
                {
                    button_mBar.BackColor = Color.Transparent;
                    button_inHg.BackColor = Color.Lime;
                }
                else
                {
                    button_mBar.BackColor = Color.Lime;
                    button_inHg.BackColor = Color.Transparent;
                }
                sval = Convert.ToInt32(display_settings[4]);
                if (sval != 0)
                {
                    button_Sat.BackColor = Color.Transparent;
                    button_mmHg.BackColor = Color.Lime;
                }
                else
                {
                    button_mmHg.BackColor = Color.Transparent;
                    button_Sat.BackColor = Color.Lime;
                }
                sval = Convert.ToInt32(display_settings[5]);
                button_apo_on.Enabled = true;
                button_apo_off.Enabled = true;
                // Field 5 is the auto power-off time in seconds, 0 meaning off. While it is off,
                // index 10 is selected and the list is disabled.
                if (sval == 0)
                {
                    button_apo_off.BackColor = Color.Lime;
                    button_apo_on.BackColor = Color.Transparent;
                    comboBox_apo.Enabled = false;
                    label_apo.Enabled = false;
                    comboBox_apo.SelectedIndex = 10;
                }
                else
                {
                    // Values outside 60 to 1800 are shown as 300, while the field keeps the
                    // meter's value. The list index is minutes minus one: 300 s gives 300/60 - 1 =
                    // 4.
                    if (sval < 60) sval = 300;
                    if (sval > 1800) sval = 300;
                    button_apo_on.BackColor = Color.Lime;
                    button_apo_off.BackColor = Color.Transparent;
                    comboBox_apo.Enabled = true;
                    comboBox_apo.SelectedIndex = sval / 60 - 1;
                    label_apo.Enabled = true;
                }
                sval = Convert.ToInt32(display_settings[6]);
                // Contrast outside 0 to 14 is shown as 5, without changing the stored field.
                if (sval < 0) sval = 5;
                if (sval > 14) sval = 5;
                trackBar_contrast.Value = sval;
                label_contrast.Text = Convert.ToString(sval);
                sval = Convert.ToInt32(display_settings[7]);
                if (sval == 0)
                {
                    button_acc_on.BackColor = Color.Transparent;
                    button_acc_off.BackColor = Color.Lime;
                }
                else
                {
                    button_acc_off.BackColor = Color.Transparent;
                    button_acc_on.BackColor = Color.Lime;
                }
                //time
                sec = Convert.ToInt32(display_settings[8]);
                min = sec / 60;
                sec = sec - min * 60;
                hour = min / 60;
                min = min - hour * 60;
                day = Convert.ToInt32(display_settings[9]);
                month = Convert.ToInt32(display_settings[10]);
                year = Convert.ToInt32(display_settings[11]) + 2000;
                try
                {
                    dateTimePicker1.Value = new System.DateTime(year, month, day, hour, min, sec);
                }
                catch
                {
                    // An impossible clock is replaced by the computer's current local time and
                    // marked for write-back.
                    dateTimePicker1.Value = DateTime.Now;
                    display_settings[8] = Convert.ToString(dateTimePicker1.Value.Second + dateTimePicker1.Value.Minute * 60 + dateTimePicker1.Value.Hour * 3600);
                    display_settings[9] = Convert.ToString(dateTimePicker1.Value.Day);
                    display_settings[10] = Convert.ToString(dateTimePicker1.Value.Month);
                    display_settings[11] = Convert.ToString(dateTimePicker1.Value.Year - 2000);
                    write_date_back = true;
                }
                // backlight
                sval = Convert.ToInt32(display_settings[12]);
                if (sval == 1)
                {
                    button_bl_off.BackColor = Color.Lime;
                    button_bl_on.BackColor = Color.Transparent;
                    button_bl_auto.BackColor = Color.Transparent;
                    comboBox_bl.Enabled = false;
                }
                else if (sval == 0)
                {
                    button_bl_on.BackColor = Color.Lime;
                    button_bl_off.BackColor = Color.Transparent;
                    button_bl_auto.BackColor = Color.Transparent;
                    comboBox_bl.Enabled = false;
                }
                else
                {
                    button_bl_auto.BackColor = Color.Lime;
                    button_bl_on.BackColor = Color.Transparent;
                    button_bl_off.BackColor = Color.Transparent;
                    comboBox_bl.Enabled = true;
                }
                sval = Convert.ToInt32(display_settings[13]);
                // A timeout outside 60 to 1800 s is shown as 600, which is index 600/60 - 1 = 9.
                if (sval < 60) sval = 600;
                if (sval > 1800) sval = 600;
                comboBox_bl.SelectedIndex = sval / 60 - 1;
                // secondary output
                sval = Convert.ToInt32(display_settings[14]);
                if (sval == 1)
                {
                    button_F2_save.BackColor = Color.Transparent;
                    button_F2_log.BackColor = Color.Lime;
                }
                else
                {
                    button_F2_log.BackColor = Color.Transparent;
                    button_F2_save.BackColor = Color.Lime;
                }
                // sound
                sval = Convert.ToInt32(display_settings[15]);
                if (sval < 0) sval = 50;
                if (sval > 100) sval = 50;
                trackBar_vol.Value = sval;
                label_vol.Text = Convert.ToString(sval);
                sval = Convert.ToInt32(display_settings[16]);
                if (sval < 0) sval = 50;
                if (sval > 100) sval = 50;
                trackBar_pitch.Value = sval;
                label_pitch.Text = Convert.ToString(sval);
                // Sent only after every field was applied, with menu_active forced on and restored
                // as in read_settings_memory.
                if (write_date_back)
                {
                    bool temp = menu_active;
                    menu_active = true;
                    write_settings(display_settings);
                    menu_active = temp;
                }
            }
            label_hide_tabs.Visible = false;
            return ret;
        }

        private int read_settings_calibration()
        {
            int sval, ret;
            // i walks the fields in order from 1, so the order of the reads must match the record.
            int i = 1;
            label_hide_tabs.Visible = true;
            ret = read_settings("RC\n");
            if (ret == 1)
            {
                calibration_settings = response.Split('\t');
                // Field 1 is the manual temperature in thousandths, with 0 meaning off; 25000
                // shows as 25.000. Field 2, salinity, uses the same scale.
                sval = Convert.ToInt32(calibration_settings[i++]);
                if (sval == 0)
                {
                    button_man_temp.BackColor = Color.Transparent;
                    numericUpDown_man_temp.Enabled = false;
                    label_man_temp.Enabled = false;
                }
                else
                {
                    button_man_temp.BackColor = Color.Lime;
                    numericUpDown_man_temp.Enabled = true;
                    label_man_temp.Enabled = true;
                    numericUpDown_man_temp.Value = (Decimal)sval / 1000;
                }
                sval = Convert.ToInt32(calibration_settings[i++]);
                if (sval == 0)
                {
                    button_salinity.BackColor = Color.Transparent;
                    numericUpDown_salinity.Enabled = false;
                    label_salinity.Enabled = false;
                }
                else
                {
                    button_salinity.BackColor = Color.Lime;
                    numericUpDown_salinity.Enabled = true;
                    label_salinity.Enabled = true;
                    numericUpDown_salinity.Value = (Decimal)sval / 1000;
                }
            }
            label_hide_tabs.Visible = false;
            return ret;
        }

        private int read_settings_alarm()
        {
            System.Resources.ResourceManager rm
                = new System.Resources.ResourceManager(typeof(Form1));
            int sval, ret;
            bool channel_enable;
            decimal dval;
            // Each read takes the next field through i++, so the sections below must stay in the
            // record's order. Field 1 is the alarm switch and field 2 the interval, followed by
            // two DAQ blocks, two FAL blocks and four relay blocks of four fields each: 34 fields
            // in all.
            int i = 1;
            label_hide_tabs.Visible = true;
            ret = read_settings("RA\n");
            if (ret == 1)
            {
                alarm_settings = response.Split('\t');
                sval = Convert.ToInt32(alarm_settings[i++]);
                if (sval == 1)
                {
                    button_alarm_on.BackColor = Color.Lime;
                    button_alarm_off.BackColor = Color.Transparent;
                }
                else
                {
                    button_alarm_on.BackColor = Color.Transparent;
                    button_alarm_off.BackColor = Color.Lime;
                }
                sval = Convert.ToInt32(alarm_settings[i++]);
                comboBox_alarm_interval.SelectedIndex = sval;
                // DAQ1 relay settings
                sval = Convert.ToInt32(alarm_settings[i++]);
                // The two low bits are swapped to get the list index: 1 gives 2, 2 gives 1, and 0
                // and 3 stay. Any nonzero index enables the channel's other controls.
                int itemp = ((sval & 1) << 1) + ((sval & 2) >> 1);
                comboBox_DA1.SelectedIndex = itemp;
                if (itemp > 0) channel_enable = true;
                else channel_enable = false;
                label_DA1.Enabled = channel_enable;
                comboBox_DAS1.Enabled = channel_enable;
                numericUpDown_A1.Enabled = channel_enable;
                comboBox_DAU1.Enabled = channel_enable;
                comboBox_DAI1.Enabled = channel_enable;
                sval = Convert.ToInt32(alarm_settings[i++]);
                // Bit 7, inverted, picks the sign entry, and the low seven bits are the unit
                // index. 0x83 gives sign 0 and unit 3, while 3 gives sign 1 and unit 3.
                itemp = 1 - ((sval & 0x80) >> 7);
                sval = sval & (255 - 128);
                comboBox_DAS1.SelectedIndex = itemp;
                comboBox_DAU1.SelectedIndex = sval;
                // Limits are stored in thousandths: 25500 shows as 25.5.
                dval = Convert.ToDecimal(alarm_settings[i++]);
                numericUpDown_A1.Value = dval / 1000;
                sval = Convert.ToInt32(alarm_settings[i++]);
                comboBox_DAI1.SelectedIndex = sval;
                // DAQ2 relay settings
                sval = Convert.ToInt32(alarm_settings[i++]);
                itemp = ((sval & 1) << 1) + ((sval & 2) >> 1);
                comboBox_DA2.SelectedIndex = itemp;
                if (itemp > 0) channel_enable = true;
                else channel_enable = false;
                label_DA2.Enabled = channel_enable;
                comboBox_DAS2.Enabled = channel_enable;
                numericUpDown_A2.Enabled = channel_enable;
                comboBox_DAU2.Enabled = channel_enable;
                comboBox_DAI2.Enabled = channel_enable;
                sval = Convert.ToInt32(alarm_settings[i++]);
                itemp = 1 - ((sval & 0x80) >> 7);
                sval = sval & (255 - 128);
                comboBox_DAS2.SelectedIndex = itemp;
                comboBox_DAU2.SelectedIndex = sval;
                dval = Convert.ToDecimal(alarm_settings[i++]);
                numericUpDown_A2.Value = dval / 1000;
                sval = Convert.ToInt32(alarm_settings[i++]);
                comboBox_DAI2.SelectedIndex = sval;
                // FAL1 relay settings
                sval = Convert.ToInt32(alarm_settings[i++]);
                if (sval > 0) channel_enable = true;
                else channel_enable = false;
                label_FA1.Enabled = channel_enable;
                comboBox_FAS1.Enabled = channel_enable;
                numericUpDown_FA1.Enabled = channel_enable;
                comboBox_FAU1.Enabled = channel_enable;
                sval = Convert.ToInt32(alarm_settings[i++]);
                if (channel_enable) comboBox_FA1.SelectedIndex = sval + 1;
                else comboBox_FA1.SelectedIndex = 0;
                sval = Convert.ToInt32(alarm_settings[i++]);
                itemp = 1 - ((sval & 0x80) >> 7);
                sval = sval & (255 - 128);
                comboBox_FAS1.SelectedIndex = itemp;
                comboBox_FAU1.SelectedIndex = sval;
                dval = Convert.ToDecimal(alarm_settings[i++]);
                numericUpDown_FA1.Value = dval / 1000;
                // FAL2 relay settings
                sval = Convert.ToInt32(alarm_settings[i++]);
                if (sval > 0) channel_enable = true;
                else channel_enable = false;
                label_FA2.Enabled = channel_enable;
                comboBox_FAS2.Enabled = channel_enable;
                numericUpDown_FA2.Enabled = channel_enable;
                comboBox_FAU2.Enabled = channel_enable;
                sval = Convert.ToInt32(alarm_settings[i++]);
                if (channel_enable) comboBox_FA2.SelectedIndex = sval + 1;
                else comboBox_FA2.SelectedIndex = 0;
                sval = Convert.ToInt32(alarm_settings[i++]);
                itemp = 1 - ((sval & 0x80) >> 7);
                sval = sval & (255 - 128);
                comboBox_FAS2.SelectedIndex = itemp;
                comboBox_FAU2.SelectedIndex = sval;
                dval = Convert.ToDecimal(alarm_settings[i++]);
                numericUpDown_FA2.Value = dval / 1000;
                // 3323 relay 1
                sval = Convert.ToInt32(alarm_settings[i++]);
                if (sval > 0) channel_enable = true;
                else channel_enable = false;
                numericUpDown_RCON1.Enabled = channel_enable;
                label_RC1.Enabled = channel_enable;
                numericUpDown_RCOFF1.Enabled = channel_enable;
                comboBox_RCU1.Enabled = channel_enable;
                sval = Convert.ToInt32(alarm_settings[i++]);
                // Unlike the alarm blocks, bit 7 is not inverted here. Clear selects index 1 and
                // STR_ON_AT; set selects index 2 and STR_OFF_AT. A disabled relay shows index 0
                // but still gets its label and unit.
                itemp = (sval & 0x80) >> 7;
                sval = sval & (255 - 128);
                if (channel_enable) comboBox_RC1.SelectedIndex = itemp + 1;
                else comboBox_RC1.SelectedIndex = 0;
                if (itemp == 0) label_RC1.Text = rm.GetString("STR_ON_AT");
                else label_RC1.Text = rm.GetString("STR_OFF_AT");
                comboBox_RCU1.SelectedIndex = sval;
                dval = Convert.ToDecimal(alarm_settings[i++]);
                numericUpDown_RCON1.Value = dval / 1000;
                dval = Convert.ToDecimal(alarm_settings[i++]);
                numericUpDown_RCOFF1.Value = dval / 1000;
                // 3323 relay 2
                sval = Convert.ToInt32(alarm_settings[i++]);
                if (sval > 0) channel_enable = true;
                else channel_enable = false;
                numericUpDown_RCON2.Enabled = channel_enable;
                label_RC2.Enabled = channel_enable;
                numericUpDown_RCOFF2.Enabled = channel_enable;
                comboBox_RCU2.Enabled = channel_enable;
                sval = Convert.ToInt32(alarm_settings[i++]);
                itemp = (sval & 0x80) >> 7;
                sval = sval & (255 - 128);
                if (channel_enable) comboBox_RC2.SelectedIndex = itemp + 1;
                else comboBox_RC2.SelectedIndex = 0;
                if (itemp == 0) label_RC2.Text = rm.GetString("STR_ON_AT");
                else label_RC2.Text = rm.GetString("STR_OFF_AT");
                comboBox_RCU2.SelectedIndex = sval;
                dval = Convert.ToDecimal(alarm_settings[i++]);
                numericUpDown_RCON2.Value = dval / 1000;
                dval = Convert.ToDecimal(alarm_settings[i++]);
                numericUpDown_RCOFF2.Value = dval / 1000;
                // 3323 relay 3
                sval = Convert.ToInt32(alarm_settings[i++]);
                if (sval > 0) channel_enable = true;
                else channel_enable = false;
                numericUpDown_RCON3.Enabled = channel_enable;
                label_RC3.Enabled = channel_enable;
                numericUpDown_RCOFF3.Enabled = channel_enable;
                comboBox_RCU3.Enabled = channel_enable;
                sval = Convert.ToInt32(alarm_settings[i++]);
                itemp = (sval & 0x80) >> 7;
                sval = sval & (255 - 128);
                if (channel_enable) comboBox_RC3.SelectedIndex = itemp + 1;
                else comboBox_RC3.SelectedIndex = 0;
                if (itemp == 0) label_RC3.Text = rm.GetString("STR_ON_AT");
                else label_RC3.Text = rm.GetString("STR_OFF_AT");
                comboBox_RCU3.SelectedIndex = sval;
                dval = Convert.ToDecimal(alarm_settings[i++]);
                numericUpDown_RCON3.Value = dval / 1000;
                dval = Convert.ToDecimal(alarm_settings[i++]);
                numericUpDown_RCOFF3.Value = dval / 1000;
                // 3323 relay 4
                sval = Convert.ToInt32(alarm_settings[i++]);
                if (sval > 0) channel_enable = true;
                else channel_enable = false;
                numericUpDown_RCON4.Enabled = channel_enable;
                label_RC4.Enabled = channel_enable;
                numericUpDown_RCOFF4.Enabled = channel_enable;
                comboBox_RCU4.Enabled = channel_enable;
                sval = Convert.ToInt32(alarm_settings[i++]);
                itemp = (sval & 0x80) >> 7;
                sval = sval & (255 - 128);
                if (channel_enable) comboBox_RC4.SelectedIndex = itemp + 1;
                else comboBox_RC4.SelectedIndex = 0;
                if (itemp == 0) label_RC4.Text = rm.GetString("STR_ON_AT");
                else label_RC4.Text = rm.GetString("STR_OFF_AT");
                comboBox_RCU4.SelectedIndex = sval;
                dval = Convert.ToDecimal(alarm_settings[i++]);
                numericUpDown_RCON4.Value = dval / 1000;
                dval = Convert.ToDecimal(alarm_settings[i++]);
                numericUpDown_RCOFF4.Value = dval / 1000;
            }
            label_hide_tabs.Visible = false;
            return ret;
        }

        /// <summary>
        /// Switches to tabPage4 only after RD was read and applied; otherwise the view stays on
        /// tabPage1 with the bar reset.
        /// </summary>
        private void button19_Click(object sender, EventArgs e)
        {
            stop_mirror();
            button_remote.Visible = false;
            // While this is false during filling, change handlers such as
            // comboBox_apo_SelectedIndexChanged send nothing. It is set true at the end even when
            // the read failed.
            menu_active = false;
            customTabControl1.SelectedTab = tabPage1;
            toolStripProgressBar1.Value = 0;
            if (read_settings_display() == 1)
            {
                toolStripProgressBar1.Value = 3;
                customTabControl1.SelectedTab = tabPage4;
                customTabControl1.Refresh();
            }
            else
                toolStripProgressBar1.Value = 0;
            customTabControl1.Refresh();
            menu_active = true;
        }

        private void tabPage6_Click(object sender, EventArgs e)
        {

        }

        private void label10_Click_1(object sender, EventArgs e)
        {

        }

        private void button20_Click(object sender, EventArgs e)
        {
            // Stores 2 and sends only when the value changes. display_settings must already hold
            // an RD record, since field 14 is read first.
            if (Convert.ToInt32(display_settings[14]) != 2)
            {
                button_F2_save.BackColor = Color.Lime;
                button_F2_log.BackColor = Color.Transparent;
                display_settings[14] = "2";
                button_sendtime_Click(sender, e);
            }
        }

        private void button21_Click(object sender, EventArgs e)
        {
            // Stores 1 and sends only when log is not already chosen.
            if (Convert.ToInt32(display_settings[14]) != 1)
            {
                button_F2_log.BackColor = Color.Lime;
                button_F2_save.BackColor = Color.Transparent;
                display_settings[14] = "1";
                button_sendtime_Click(sender, e);
            }
        }

        private void label12_Click(object sender, EventArgs e)
        {

        }



        private void trackBar_contrast_Scroll(object sender, EventArgs e)
        {
            // Each scroll step restarts timer2, so only the value present when the timer finally
            // ticks is sent. timed_write_tab refers to the same array as display_settings, and
            // timer2_Tick relies on that to recognize display edits.
            int i = trackBar_contrast.Value;
            label_contrast.Text = Convert.ToString(i);
            display_settings[6] = Convert.ToString(i);
            timer2.Stop();
            timed_write_tab = display_settings;
            timer2.Start();
        }

        private void trackBar_vol_Scroll(object sender, EventArgs e)
        {
            int i = trackBar_vol.Value;
            label_vol.Text = Convert.ToString(i);
            display_settings[15] = Convert.ToString(i);
            timer2.Stop();
            timed_write_tab = display_settings;
            timer2.Start();
        }

        private void button_pH_Click(object sender, EventArgs e)
        {
            // Pressing the lit button clears both buttons and stores 2. Pressing the unlit one
            // lights it, stores 0 and turns mV off.
            if (button_pH.BackColor == Color.Lime)
            {
                button_pH.BackColor = Color.Transparent;
                display_settings[1] = "2";
                button_sendtime_Click(sender, e);
            }
            else
            {
                button_pH.BackColor = Color.Lime;
                button_mV.BackColor = Color.Transparent;
                display_settings[1] = "0";
                button_sendtime_Click(sender, e);
            }
        }

        private void button_mV_Click(object sender, EventArgs e)
        {
            // Same scheme as the pH button, with 1 stored when mV is lit.
            if (button_mV.BackColor == Color.Lime)
            {
                button_mV.BackColor = Color.Transparent;
                display_settings[1] = "2";
                button_sendtime_Click(sender, e);
            }
            else
            {
                button_mV.BackColor = Color.Lime;
                button_pH.BackColor = Color.Transparent;
                display_settings[1] = "1";
                button_sendtime_Click(sender, e);
            }
        }

        private void button_Sat_Click(object sender, EventArgs e)
        {
            // Does nothing when Sat is already chosen, that is, when field 4 is 0.
            if (Convert.ToInt32(display_settings[4]) != 0)
            {
                button_Sat.BackColor = Color.Lime;
                button_mmHg.BackColor = Color.Transparent;
                display_settings[4] = "0";
                button_sendtime_Click(sender, e);
            }
        }

        private void button_mmHg_Click(object sender, EventArgs e)
        {
            if (Convert.ToInt32(display_settings[4]) == 0)
            {
                button_mmHg.BackColor = Color.Lime;
                button_Sat.BackColor = Color.Transparent;
                display_settings[4] = "1";
                button_sendtime_Click(sender, e);
            }
        }

        private void button_apo_off_Click(object sender, EventArgs e)
        {
            if (Convert.ToInt32(display_settings[5]) != 0)
            {
                button_apo_off.BackColor = Color.Lime;
                button_apo_on.BackColor = Color.Transparent;
                display_settings[5] = "0";
                label_apo.Enabled = false;
                comboBox_apo.Enabled = false;
                button_sendtime_Click(sender, e);
            }
        }

        private void button_apo_on_Click(object sender, EventArgs e)
        {
            // Turning auto power-off on takes the timeout from the list: index 4 stores (4 + 1) *
            // 60 = 300.
            if (Convert.ToInt32(display_settings[5]) == 0)
            {
                button_apo_on.BackColor = Color.Lime;
                button_apo_off.BackColor = Color.Transparent;
                label_apo.Enabled = true;
                comboBox_apo.Enabled = true;
                display_settings[5] = Convert.ToString((comboBox_apo.SelectedIndex + 1) * 60);
                button_sendtime_Click(sender, e);
            }
        }

        private void comboBox_apo_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A new timeout is sent only while auto power-off is on. Otherwise the choice waits
            // until the on button is pressed. While the screen is filled (menu_active false) the
            // meter's own fields, its clock among them, are left as read.
            if (menu_active && button_apo_on.BackColor == Color.Lime)
            {
                display_settings[5] = Convert.ToString((comboBox_apo.SelectedIndex + 1) * 60);
                button_sendtime_Click(sender, e);
            }
        }

        private void timer2_Tick(object sender, EventArgs e)
        {
            // Stopped first so each armed write runs once. The reference check below sends display
            // edits through button_sendtime_Click and any other record straight through
            // write_settings, which sends only while menu_active is true.
            timer2.Stop();
            // The initial one-field array holds an empty code, so a tick before any edit sends
            // nothing.
            if (timed_write_tab[0] != "")
            {
                if (timed_write_tab == display_settings)
                    button_sendtime_Click(sender, e);
                else
                    write_settings(timed_write_tab);
            }
        }

        private void button_acc_off_Click(object sender, EventArgs e)
        {
            // Field 7 is 0 for off. These two buttons store 0 or 1 and send only on a change.
            if (Convert.ToInt32(display_settings[7]) != 0)
            {
                button_acc_off.BackColor = Color.Lime;
                button_acc_on.BackColor = Color.Transparent;
                display_settings[7] = "0";
                button_sendtime_Click(sender, e);
            }
        }

        private void button_acc_on_Click(object sender, EventArgs e)
        {
            if (Convert.ToInt32(display_settings[7]) == 0)
            {
                button_acc_on.BackColor = Color.Lime;
                button_acc_off.BackColor = Color.Transparent;
                display_settings[7] = "1";
                button_sendtime_Click(sender, e);
            }
        }

        private void timer3_Tick(object sender, EventArgs e)
        {
            // Advances the shown clock by one second per tick while the first tab of tabControl1
            // is in view, so the picker keeps running between reads without asking the meter.
            if (tabControl1.Visible && tabControl1.SelectedIndex == 0)
                dateTimePicker1.Value = dateTimePicker1.Value.AddSeconds(1);
        }

        private void dateTimePicker1_ValueChanged_1(object sender, EventArgs e)
        {
            
        }
    }
}
