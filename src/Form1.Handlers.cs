/*
 * Event handlers of the main form that turn control changes into settings written to a connected
 * meter, press the meter's keys remotely while its screen is mirrored, and run a calibration
 * panel. Settings are kept as string arrays indexed by field (display_settings, alarm_settings,
 * calibration_settings, preferencies_settings): a handler updates one slot and passes the whole
 * array to write_settings, or, for sliders and spinners, points timed_write_tab at the array and
 * restarts timer2. While device_settings_tab_changed reloads a tab, menu_active is false, so the
 * handlers that check it do not write back the values being loaded. Mirroring keeps the port open:
 * timer_mirror polls the screen with RS and send_keypress writes single keys. Calibration sends a
 * precheck command, waits for OK, sends the stored next command, and lets timer4 read UP progress
 * lines until 100 % or a failed read.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Data;
using System.Drawing;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization;
using System.Windows.Forms.DataVisualization.Charting;
using System.Resources;

namespace OxyScan300
{
    public partial class Form1 : Form
    {
        
  /// <summary>
  /// Packs the picker's date and time into display_settings and writes the whole array. Other
  /// handlers call this after changing display fields, so every display change also resends the
  /// picker's current time.
  /// </summary>
  private void button_sendtime_Click(object sender, EventArgs e)
  {
   // Time of day in seconds since midnight, e.g. 13:05:30 gives 30 + 5*60 + 13*3600 = 47130.
   display_settings[8] = Convert.ToString((dateTimePicker1.Value.Second + dateTimePicker1.Value.Minute * 60) + (dateTimePicker1.Value.Hour * 3600));
   display_settings[9] = Convert.ToString(dateTimePicker1.Value.Day);
   display_settings[10] = Convert.ToString(dateTimePicker1.Value.Month);
   // The year is sent as an offset from 2000 (2024 gives 24); offsets of 100 or more are capped at
   // 99.
   int year_offset = dateTimePicker1.Value.Year - 2000;
   if (year_offset < 100)
    display_settings[11] = Convert.ToString(year_offset);
   else
    display_settings[11] = "99";

   write_settings(display_settings);
  }

  /// <summary>
  /// Toggles automatic time sync, with the button colour showing the state and
  /// preferencies_settings[1] holding it as "0" or "1".
  /// </summary>
  private void button_systime_Click(object sender, EventArgs e)
  {
   if (time_autosync)
   {
    button_systime.BackColor = Color.Transparent;
    time_autosync = false;
    preferencies_settings[1] = "0";
    write_settings(preferencies_settings);
   }
   else
   {
    button_systime.BackColor = Color.Lime;
    time_autosync = true;
    preferencies_settings[1] = "1";
    write_settings(preferencies_settings);

    // Turning sync on also pushes the PC clock to the picker and sends it at once.
    dateTimePicker1.Value = DateTime.Now;  // set datetimepicker to correct time as well as sending!
    button_sendtime_Click(sender, e);
   }
  }

  /// <summary>
  /// display_settings[12] holds the backlight mode: 1 off, 0 on, 2 auto. Clicking the mode already
  /// active does nothing; otherwise the display array is sent through button_sendtime_Click.
  /// </summary>
  private void button_bl_off_Click(object sender, EventArgs e)
  {
   if (Convert.ToInt32(display_settings[12]) != 1)
   {
    button_bl_off.BackColor = Color.Lime;
    button_bl_on.BackColor = Color.Transparent;
    button_bl_auto.BackColor = Color.Transparent;
    display_settings[12] = "1";
    // The timeout combo is used only in auto mode, so it is disabled here.
    comboBox_bl.Enabled = false;

    button_sendtime_Click(sender, e);
   }
  }

  private void button_bl_on_Click(object sender, EventArgs e)
  {
   if (Convert.ToInt32(display_settings[12]) != 0)
   {
    button_bl_on.BackColor = Color.Lime;
    button_bl_off.BackColor = Color.Transparent;
    button_bl_auto.BackColor = Color.Transparent;
    display_settings[12] = "0";
    comboBox_bl.Enabled = false;
    button_sendtime_Click(sender, e);
   }
  }

  private void button_bl_auto_Click(object sender, EventArgs e)
  {
   if (Convert.ToInt32(display_settings[12]) != 2)
   {
    button_bl_auto.BackColor = Color.Lime;
    button_bl_on.BackColor = Color.Transparent;
    button_bl_off.BackColor = Color.Transparent;
    display_settings[12] = "2";
    comboBox_bl.Enabled = true;
    // Auto mode also sends the timeout as (index + 1) minutes in seconds, e.g. index 2 gives 180.
    display_settings[13] = Convert.ToString((comboBox_bl.SelectedIndex + 1) * 60);
    button_sendtime_Click(sender, e);
   }
  }

  /// <summary>
  /// Writes the timeout immediately, with no menu_active check, so it also fires while the combo is
  /// being filled.
  /// </summary>
  private void comboBox_bl_SelectedIndexChanged(object sender, EventArgs e)
  {
   display_settings[13] = Convert.ToString((comboBox_bl.SelectedIndex + 1) * 60);
   button_sendtime_Click(sender, e);
  }

  /// <summary>
  /// Stopping and restarting timer2 restarts its interval on every slider move, and timed_write_tab
  /// records which settings array changed.
  /// </summary>
  private void trackBar_pitch_Scroll(object sender, EventArgs e)
  {
   int temp_int = trackBar_pitch.Value;
   label_pitch.Text = Convert.ToString(temp_int);
   display_settings[16] = Convert.ToString(temp_int);
   timer2.Stop();
   timed_write_tab = display_settings;
   timer2.Start();
  }

  private void pictureBox_OD_Click(object sender, EventArgs e)
  {

  }

  private void label_r_cal_Click(object sender, EventArgs e)
  {

  }

  /// <summary>
  /// The OD picture shares the LAB picture's hit map, so both images press the same keys.
  /// </summary>
  private void pictureBox_OD_Click_1(object sender, EventArgs e)
  {
   pictureBox_LAB_Click_1(sender, e);
  }

  private void button_r_cal_Click(object sender, EventArgs e)
  {
  }

  private void button_r_cal_Click_1(object sender, EventArgs e)
  {

  }

  private void panel1_MouseLeave(object sender, EventArgs e)
  {

  }

  private void panel1_MouseDown(object sender, EventArgs e)
  {
  }



  /// <summary>
  /// Releasing the mouse on the picture sends 'R' after the key sent on press; send_keypress drops
  /// it unless mirroring.
  /// </summary>
  private void pictureBox_LAB_MU(object sender, EventArgs e)
  {
      send_keypress('R');     
  }

  private void pictureBox_OD_MD(object sender, EventArgs e)
  {
      pictureBox_LAB_MD(sender, e);
  }

  private void pictureBox_OD_MU(object sender, EventArgs e)
  {
      pictureBox_LAB_MU(sender, e);
  }

  /// <summary>
  /// Maps a press on the keypad picture to a key character by pixel position. Nothing happens
  /// unless mirroring. The cast requires e to be MouseEventArgs and throws otherwise.
  /// </summary>
  private void pictureBox_LAB_MD(object sender, EventArgs e)
  {
   int x,y;
   MouseEventArgs me = (MouseEventArgs)e;
   Point coordinates = me.Location;

   if (mirroring)
   {
    x = coordinates.X;
    y = coordinates.Y;

    // Above y 405.07 the keys form one row of four columns, each about 58.2 pixels wide; presses
    // left of x 37.98 or right of x 272.16 send nothing.
    if (y < 405.071552)
    {
     if (x < 272.157449)
     {
      if (x > 212.6625648)
      {
       send_keypress('6');
       return;
      }
      if (x > 154.4335292)
      {
       send_keypress('5');
       return;
      }
      // The third column depends on the button: a left click sends '2', any other button sends
      // '9'.
      if (x > 96.2044936)
      {
       if (me.Button == MouseButtons.Left) send_keypress('2');
       else send_keypress('9');
       return;
      }
      if (x > 37.975458)
      {
       send_keypress('1');
       return;
      }
     }
    }
    else
    {
     // Below the row, keys are separate rectangles. '3' and '4' share a column and split at y
     // 468.36; a point in no rectangle sends nothing.
     if (x < 243.0429312 && x > 184.8138956 && y > 430.388524 && y < 506.33944)
     {
      send_keypress('7');
      return;
     }
     if (x < 124.0531628 && x > 63.29243 && y > 430.388524 && y < 506.33944)
     {
      send_keypress('0');
      return;
     }
     if (x < 184.8138956 && x > 124.0531628 && y > 405.071552 && y < 468.363982)
     {
      send_keypress('3');
      return;
     }
     if (x < 184.8138956 && x > 124.0531628 && y > 468.363982 && y < 531.656412)
     {
      send_keypress('4');
     }
    }
   }
  }

  private void pictureBox_LAB_Click_1(object sender, EventArgs e)
  {
      pictureBox_LAB_MD(sender, e);
  }

  private void label6_Click_1(object sender, EventArgs e)
  {

  }

  /// <summary>
  /// Toggles mirroring, but only when a port name is set.
  /// </summary>
  private void button_remote_Click(object sender, EventArgs e)
  {
   if (PORT != "")
   {
    if (mirroring)
     stop_mirror();
    else
    {
     mirrorDisplay();
     button_remote.BackColor = Color.Lime;
     button_remote.Refresh();
    }
   }
  }

  /// <summary>
  /// Starts mirroring the meter's screen: the port stays open and timer_mirror asks for it.
  /// </summary>
  private void mirrorDisplay()
  {
   if (openPort() == 1)
   {
    mirroring = true;
    timer_mirror.Start();
   }
  }

  /// <summary>
  /// Clears the flag after closePort so the port is closed only if mirroring was active. Always
  /// resets the button colour.
  /// </summary>
  private void stop_mirror()
  {
   timer_mirror.Stop();
   if (mirroring)
    closePort();
   mirroring = false;
   button_remote.BackColor = Color.Transparent;
  }

  /// <summary>
  /// Each tick sends RS and shows the second and third tab-separated fields of the reply as two
  /// lines; the first field is ignored.
  /// </summary>
  private void timer_mirror_Tick(object sender, EventArgs e)
  {
   // The meter answers RS with its two screen lines.
   try
   {
    openPort();
    serialConnect();
    serialPort1.Write("RS\n");
    string[] screen = serialPort1.ReadLine().Split('\t');
    label_screen.Text = screen[1] + "\n" + screen[2];
   }
   catch
   {
    // A timeout, a reply with fewer than three fields, or any other failure ends mirroring.
    stop_mirror();
   }
  }

  /// <summary>
  /// Sends one key as a line while mirroring; otherwise nothing is sent.
  /// </summary>
  private void send_keypress(char key)
  {
   if (mirroring && openPort() == 1)
   {
    try
    {
     // Char plus string concatenates, so a key such as '6' is sent as "6\n".
     serialPort1.Write(key + "\n");
    }
    catch
    {
     stop_mirror();
    }
   }
  }

  private void label7_Click_1(object sender, EventArgs e)
  {

  }

  private void label9_Click(object sender, EventArgs e)
  {

  }

  private void listBox3_SelectedIndexChanged(object sender, EventArgs e)
  {

  }

  /// <summary>
  /// Handles the first digital alarm mode. The combo index is written with its two low bits
  /// swapped: 1 becomes 2, 2 becomes 1, and 0 and 3 stay the same. Mode 0 disables the alarm's
  /// other controls.
  /// </summary>
  private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
  {
   int selected_index;
   bool enabled=true;

   if (menu_active)
   {
    selected_index = comboBox_DA1.SelectedIndex;
    // Only bits 0 and 1 survive, so an index of 4 or more also maps into 0..3.
    selected_index = ((selected_index & 1) << 1) + ((selected_index & 2) >> 1);
    alarm_settings[3] = Convert.ToString(selected_index);

    if (selected_index == 0)
     enabled = false;

    label_DA1.Enabled = enabled;
    comboBox_DAS1.Enabled = enabled;
    numericUpDown_A1.Enabled = enabled;
    comboBox_DAU1.Enabled = enabled;
    comboBox_DAI1.Enabled = enabled;

    write_settings(alarm_settings);
   }
  }

  private void groupBox2_Enter(object sender, EventArgs e)
  {

  }

  private void comboBox12_SelectedIndexChanged(object sender, EventArgs e)
  {
   int selected_index;
   bool enabled = true;

   // The flag is written before the source, so on index 0 slot 12 keeps its previous value.
   if (menu_active)
   {
    selected_index = comboBox_FA1.SelectedIndex;

    // Index 0 disables the channel and its controls. Index n sends n - 1 as the alarm source.
    if (selected_index == 0)
    {
     alarm_settings[11] = "0";
     enabled = false;
    }
    else
    {
     alarm_settings[11] = "1";
     enabled = true;
     alarm_settings[12] = Convert.ToString(selected_index - 1);
    }
    write_settings(alarm_settings);

    label_FA1.Enabled = enabled;
    comboBox_FAS1.Enabled = enabled;
    numericUpDown_FA1.Enabled = enabled;
    comboBox_FAU1.Enabled = enabled;
   }
  }

  private void groupBox3_Enter(object sender, EventArgs e)
  {

  }

  private void tabPage7_Click(object sender, EventArgs e)
  {

  }


  private void tabPage10_Click(object sender, EventArgs e)
  {

  }

  /// <summary>
  /// Leaving a tab during calibration first sends X and stops timer4. It then waits up to 3 s for
  /// one reply line and discards it, ignoring a timeout, before hiding the panel. After that the
  /// selected tab's settings are read from the meter.
  /// </summary>
  private void device_settings_tab_changed(object sender, EventArgs e)
  {
   if (timer4.Enabled)
   {
    serialPort1.Write("X");
    timer4.Enabled = false;

    serialPort1.ReadTimeout = 3000;
    try
    {
     serialPort1.ReadLine();
    }
    catch
    { }
    // timer4 is already disabled here, so button31_Click only hides the panel and does not send X
    // a second time.
    button31_Click(sender, e);
   }

   // Keeps the handlers that check menu_active from writing settings back while the read fills the
   // controls.
   menu_active = false;

   toolStripProgressBar1.Value = 0;

   switch(tabControl1.SelectedIndex)
   {
    // A read result of 1 sets the status bar to 3; any other result resets it and calls
    // device_info.
    case 0: if (read_settings_display() == 1) toolStripProgressBar1.Value = 3; else { toolStripProgressBar1.Value = 0; device_info(); }
     break;
    case 1: if (read_settings_calibration() == 1) toolStripProgressBar1.Value = 3; else { toolStripProgressBar1.Value = 0; device_info(); }
     break;
    case 2: if (read_settings_alarm() == 1) toolStripProgressBar1.Value = 3; else { toolStripProgressBar1.Value = 0; device_info(); }
     break;
    case 3: if (read_settings_memory() == 1) toolStripProgressBar1.Value = 3; else { toolStripProgressBar1.Value = 0; device_info(); }
     break;
    case 4: if (read_settings_ls() == 1) toolStripProgressBar1.Value = 3; else { toolStripProgressBar1.Value = 0; device_info(); }
     break;
   }
   menu_active = true;
  }

  /// <summary>
  /// Returns the last IPv4 address listed for this host, or null if there is none or the DNS lookup
  /// throws.
  /// </summary>
  IPAddress LocalIPAddress()
  {
   IPAddress address = null;

   try
   {
    foreach (IPAddress ipaddr in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
    {
     // "InterNetwork" is the name of AddressFamily.InterNetwork, the IPv4 family.
     if (ipaddr.AddressFamily.ToString() == "InterNetwork")
     {
      address = ipaddr;
     }
    }
   }
   catch 
   {
   }
   return address;
  }

  /// <summary>
  /// alarm_settings[1] is the master alarm flag; the on and off buttons write only when the flag
  /// actually changes.
  /// </summary>
  private void button_alarm_on_Click(object sender, EventArgs e)
  {
   if (Convert.ToInt32(alarm_settings[1]) == 0)
   {
    button_alarm_on.BackColor = Color.Lime;
    button_alarm_off.BackColor = Color.Transparent;
    alarm_settings[1] = "1";
    write_settings(alarm_settings);
   }
  }

  private void button_alarm_off_Click(object sender, EventArgs e)
  {
   if (Convert.ToInt32(alarm_settings[1]) != 0)
   {
    button_alarm_off.BackColor = Color.Lime;
    button_alarm_on.BackColor = Color.Transparent;
    alarm_settings[1] = "0";
    write_settings(alarm_settings);
   }
  }

  /// <summary>
  /// Writes the interval index directly, with no menu_active check.
  /// </summary>
  private void comboBox_alarm_interval_SelectedIndexChanged(object sender, EventArgs e)
  {
   alarm_settings[2] = Convert.ToString(comboBox_alarm_interval.SelectedIndex);
   write_settings(alarm_settings);
  }

  /// <summary>
  /// Sets the first relay's mode. Index 0 writes flag "0" and disables the relay's controls. Any
  /// other index writes flag "1" plus the unit index, to which 128 is added for mode 2. The unit
  /// combo calls this handler too, so mode and unit are always encoded together.
  /// </summary>
  private void comboBox_RC1_SelectedIndexChanged(object sender, EventArgs e)
  {
   ResourceManager rc_manager = new System.Resources.ResourceManager(typeof(Form1));
   if (menu_active)
   {
    int selected_index = comboBox_RC1.SelectedIndex;
    int temp_int;
    bool enabled = true;

    if (selected_index == 0)
    {
     alarm_settings[19] = "0";
     enabled = false;
    }
    else
    {
     alarm_settings[19] = "1";
     enabled = true;

     temp_int = comboBox_RCU1.SelectedIndex;
     // Mode 2 sets bit 128 on the unit index (unit 3 becomes 131) and shows the OFF label. Any
     // other non-zero mode is written without it and shows ON. Mode 0 disables the relay.
     if (selected_index == 2)
     {
      temp_int += 128;
      label_RC1.Text = rc_manager.GetString("STR_OFF_AT");
     }
     else
      label_RC1.Text = rc_manager.GetString("STR_ON_AT");
     alarm_settings[20] = Convert.ToString(temp_int);
    }
    write_settings(alarm_settings);
    numericUpDown_RCON1.Enabled = enabled;
    label_RC1.Enabled = enabled;
    numericUpDown_RCOFF1.Enabled = enabled;
    comboBox_RCU1.Enabled = enabled;
   }
  }

  private void comboBox_RCU1_SelectedIndexChanged(object sender, EventArgs e)
  {
   comboBox_RC1_SelectedIndexChanged(sender, e);
  }

  private void numericUpDown_RCON1_ValueChanged(object sender, EventArgs e)
  {

  }

  /// <summary>
  /// Same encoding as the first relay, using slots 23 and 24.
  /// </summary>
  private void comboBox_RC2_SelectedIndexChanged(object sender, EventArgs e)
  {
   ResourceManager rc_manager = new System.Resources.ResourceManager(typeof(Form1));
   if (menu_active)
   {
    int selected_index = comboBox_RC2.SelectedIndex;
    int temp_int;
    bool enabled = true;

    if (selected_index == 0)
    {
     alarm_settings[23] = "0";
     enabled = false;
    }
    else
    {
     alarm_settings[23] = "1";
     enabled = true;
     temp_int = comboBox_RCU2.SelectedIndex;
     if (selected_index == 2)
     {
      temp_int += 128;
      label_RC2.Text = rc_manager.GetString("STR_OFF_AT");
     }
     else
      label_RC2.Text = rc_manager.GetString("STR_ON_AT");
     alarm_settings[24] = Convert.ToString(temp_int);
    }
    write_settings(alarm_settings);
    numericUpDown_RCON2.Enabled = enabled;
    label_RC2.Enabled = enabled;
    numericUpDown_RCOFF2.Enabled = enabled;
    comboBox_RCU2.Enabled = enabled;
   }
  }

  private void comboBox_RCU2_SelectedIndexChanged(object sender, EventArgs e)
  {
   comboBox_RC2_SelectedIndexChanged(sender, e);
  }

  /// <summary>
  /// Scales a spinner value by 1000 and rounds it to a whole number, so 1.25 becomes 1250 before
  /// formatting.
  /// </summary>
  string string_from_updown(decimal value)
  {
   int temp = Convert.ToInt32(Convert.ToDouble(value) * 1000.0);
   return temp.ToString("#0.");
  }


  /// <summary>
  /// Each relay on and off spinner stores its scaled value in its own slot and restarts timer2, as
  /// the pitch slider does.
  /// </summary>
  private void numericUpDown_RCON1_ValueChanged_1(object sender, EventArgs e)
  {
   alarm_settings[21] = string_from_updown(numericUpDown_RCON1.Value);
   timer2.Stop();
   timed_write_tab = alarm_settings;
   timer2.Start();
  }

  private void numericUpDown_RCOFF1_ValueChanged(object sender, EventArgs e)
  {
   alarm_settings[22] = string_from_updown(numericUpDown_RCOFF1.Value);  
   timer2.Stop();
   timed_write_tab = alarm_settings;
   timer2.Start();
  }

  private void numericUpDown_RCON2_ValueChanged(object sender, EventArgs e)
  {
   alarm_settings[25] = string_from_updown(numericUpDown_RCON2.Value);
   timer2.Stop();
   timed_write_tab = alarm_settings;
   timer2.Start();
  }

  private void numericUpDown_RCOFF2_ValueChanged(object sender, EventArgs e)
  {
   alarm_settings[26] = string_from_updown(numericUpDown_RCOFF2.Value);
   timer2.Stop();
   timed_write_tab = alarm_settings;
   timer2.Start();
  }

  private void comboBox_DAU2_SelectedIndexChanged(object sender, EventArgs e)
  {
   comboBox_DAS2_SelectedIndexChanged(sender, e);
  }

  private void comboBox_DAU1_SelectedIndexChanged(object sender, EventArgs e)
  {
   comboBox_DAS1_SelectedIndexChanged(sender, e);
  }

  private void comboBox_DAI2_SelectedIndexChanged(object sender, EventArgs e)
  {
   if (menu_active)
   {
    alarm_settings[10] = Convert.ToString(comboBox_DAI2.SelectedIndex);
    write_settings(alarm_settings);
   }
  }

  private void comboBox_DAI1_SelectedIndexChanged(object sender, EventArgs e)
  {
   if (menu_active)
   {
    alarm_settings[6] = Convert.ToString(comboBox_DAI1.SelectedIndex);
    write_settings(alarm_settings);
   }
  }

  /// <summary>
  /// Encodes the second digital alarm's threshold as the unit index plus 128 when the direction
  /// index is 0; with direction index 1 the unit stays plain. For example, unit 2 with direction 0
  /// gives 130.
  /// </summary>
  private void comboBox_DAS2_SelectedIndexChanged(object sender, EventArgs e)
  {
   if (menu_active)
   {
    int temp_int;

    temp_int = comboBox_DAU2.SelectedIndex;

    temp_int += (1 - comboBox_DAS2.SelectedIndex) * 128;

    alarm_settings[8] = Convert.ToString(temp_int);
    write_settings(alarm_settings);
   }
  }

  /// <summary>
  /// Same encoding for the first digital alarm, stored in slot 4; its unit combo calls this
  /// handler.
  /// </summary>
  private void comboBox_DAS1_SelectedIndexChanged(object sender, EventArgs e)
  {
   if (menu_active)
   {
    int temp_int;

    temp_int = comboBox_DAU1.SelectedIndex;

    temp_int += (1 - comboBox_DAS1.SelectedIndex) * 128;

    alarm_settings[4] = Convert.ToString(temp_int);
    write_settings(alarm_settings);
   }
  }

  /// <summary>
  /// Same bit swap and disabling as the first digital alarm, using slot 7.
  /// </summary>
  private void comboBox_DA2_SelectedIndexChanged(object sender, EventArgs e)
  {
   if (menu_active)
   {
    int selected_index;
    bool enabled = true;

    selected_index = comboBox_DA2.SelectedIndex;
    selected_index = ((selected_index & 1) << 1) + ((selected_index & 2) >> 1);
    alarm_settings[7] = Convert.ToString(selected_index);

    if (selected_index == 0)
     enabled = false;

    label_DA2.Enabled = enabled;
    comboBox_DAS2.Enabled = enabled;
    numericUpDown_A2.Enabled = enabled;
    comboBox_DAU2.Enabled = enabled;
    comboBox_DAI2.Enabled = enabled;

    write_settings(alarm_settings);
   }
  }

  /// <summary>
  /// Same encoding as the first relay, using slots 27 and 28.
  /// </summary>
  private void comboBox_RC3_SelectedIndexChanged(object sender, EventArgs e)
  {
   ResourceManager rc_manager = new System.Resources.ResourceManager(typeof(Form1));
   if (menu_active)
   {
    int selected_index = comboBox_RC3.SelectedIndex;
    int temp_int;
    bool enabled = true;

    if (selected_index == 0)
    {
     alarm_settings[27] = "0";
     enabled = false;
    }
    else
    {
     alarm_settings[27] = "1";
     enabled = true;
     temp_int = comboBox_RCU3.SelectedIndex;
     if (selected_index == 2)
     {
      temp_int += 128;
      label_RC3.Text = rc_manager.GetString("STR_OFF_AT");
     }
     else
      label_RC3.Text = rc_manager.GetString("STR_ON_AT");
     alarm_settings[28] = Convert.ToString(temp_int);
    }
    write_settings(alarm_settings);
    numericUpDown_RCON3.Enabled = enabled;
    label_RC3.Enabled = enabled;
    numericUpDown_RCOFF3.Enabled = enabled;
    comboBox_RCU3.Enabled = enabled;
   }
  }

  /// <summary>
  /// Same encoding as the first relay, using slots 31 and 32.
  /// </summary>
  private void comboBox_RC4_SelectedIndexChanged(object sender, EventArgs e)
  {
   ResourceManager rc_manager = new System.Resources.ResourceManager(typeof(Form1));
   if (menu_active)
   {
    int selected_index = comboBox_RC4.SelectedIndex;
    int temp_int;
    bool enabled = true;

    if (selected_index == 0)
    {
     alarm_settings[31] = "0";
     enabled = false;
    }
    else
    {
     alarm_settings[31] = "1";
     enabled = true;
     temp_int = comboBox_RCU4.SelectedIndex;
     if (selected_index == 2)
     {
      temp_int += 128;
      label_RC4.Text = rc_manager.GetString("STR_OFF_AT");
     }
     else
      label_RC4.Text = rc_manager.GetString("STR_ON_AT");
     alarm_settings[32] = Convert.ToString(temp_int);
    }
    write_settings(alarm_settings);
    numericUpDown_RCON4.Enabled = enabled;
    label_RC4.Enabled = enabled;
    numericUpDown_RCOFF4.Enabled = enabled;
    comboBox_RCU4.Enabled = enabled;
   }
  }

  private void numericUpDown_RCON3_ValueChanged(object sender, EventArgs e)
  {
   alarm_settings[29] = string_from_updown(numericUpDown_RCON3.Value);
   timer2.Stop();
   timed_write_tab = alarm_settings;
   timer2.Start();
  }

  private void numericUpDown_RCON4_ValueChanged(object sender, EventArgs e)
  {
   alarm_settings[33] = string_from_updown(numericUpDown_RCON4.Value);
   timer2.Stop();
   timed_write_tab = alarm_settings;
   timer2.Start();
  }

  private void numericUpDown_RCOFF3_ValueChanged(object sender, EventArgs e)
  {
   alarm_settings[30] = string_from_updown(numericUpDown_RCOFF3.Value);
   timer2.Stop();
   timed_write_tab = alarm_settings;
   timer2.Start();
  }

  private void numericUpDown_RCOFF4_ValueChanged(object sender, EventArgs e)
  {
   alarm_settings[34] = string_from_updown(numericUpDown_RCOFF4.Value);
   timer2.Stop();
   timed_write_tab = alarm_settings;
   timer2.Start();
  }

  private void comboBox_RCU3_SelectedIndexChanged(object sender, EventArgs e)
  {
   comboBox_RC3_SelectedIndexChanged(sender, e);
  }

  private void comboBox_RCU4_SelectedIndexChanged(object sender, EventArgs e)
  {
   comboBox_RC4_SelectedIndexChanged(sender, e);
  }

  /// <summary>
  /// Asks for confirmation, sends the learn command, and reports success unless the third character
  /// of the reply in answere is "0". A reply shorter than three characters makes Substring throw.
  /// </summary>
  private void rc_learn(string command)
  {
   ResourceManager rc_manager = new System.Resources.ResourceManager(typeof(Form1));
   if (MessageBox.Show(rc_manager.GetString("STR_RC_LEARN_INFO"), "", MessageBoxButtons.OKCancel) == System.Windows.Forms.DialogResult.OK)
   {
    write_settings(command);
    if (answere.Substring(2, 1) != "0")
     MessageBox.Show(rc_manager.GetString("STR_RC_LEARN_OK"), "", MessageBoxButtons.OK);
    else
     MessageBox.Show(rc_manager.GetString("STR_RC_LEARN_NOK"), "", MessageBoxButtons.OK);
   }
  }

  /// <summary>
  /// The URT buttons send URT with a number directly; the URL buttons send URL with a number
  /// through rc_learn's confirmation.
  /// </summary>
  private void button12_Click_1(object sender, EventArgs e)
  {
   write_settings("URT0\n");
  }

  private void numericUpDown_A1_ValueChanged(object sender, EventArgs e)
  {
   alarm_settings[5] = string_from_updown(numericUpDown_A1.Value);
   timer2.Stop();
   timed_write_tab = alarm_settings;
   timer2.Start();
  }

  private void button14_Click_1(object sender, EventArgs e)
  {
   rc_learn("URL0\n");
  }

  private void button11_Click_1(object sender, EventArgs e)
  {
   rc_learn("URL1\n");
  }

  private void button18_Click(object sender, EventArgs e)
  {
   rc_learn("URL2\n");
  }

  private void button17_Click_1(object sender, EventArgs e)
  {
   rc_learn("URL3\n");
  }

  private void button23_Click(object sender, EventArgs e)
  {

  }

  private void button22_Click(object sender, EventArgs e)
  {
   rc_learn("URL5\n");
  }

  private void button27_Click(object sender, EventArgs e)
  {
   rc_learn("URL6\n");
  }

  private void button26_Click(object sender, EventArgs e)
  {
   rc_learn("URL7\n");
  }

  private void button13_Click_1(object sender, EventArgs e)
  {
   write_settings("URT1\n");
  }

  private void button16_Click_1(object sender, EventArgs e)
  {
   write_settings("URT2\n");
  }

  private void button15_Click(object sender, EventArgs e)
  {
   write_settings("URT3\n");
  }

  private void button21_Click_1(object sender, EventArgs e)
  {
   write_settings("URT4\n");
  }

  private void button20_Click_1(object sender, EventArgs e)
  {
   write_settings("URT5\n");
  }

  private void button25_Click(object sender, EventArgs e)
  {
   write_settings("URT6\n");
  }

  private void button24_Click(object sender, EventArgs e)
  {
   write_settings("URT7\n");
  }

  private void button23_Click_1(object sender, EventArgs e)
  {
   rc_learn("URL4\n");
  }

  private void button9_Click(object sender, EventArgs e)
  {
   write_settings("URT10\n");
  }

  /// <summary>
  /// First analog alarm threshold: same unit-plus-128 encoding as the digital alarms, stored in
  /// slot 13.
  /// </summary>
  private void comboBox_FAS1_SelectedIndexChanged(object sender, EventArgs e)
  {
   if (menu_active)
   {
    int temp_int;

    temp_int = comboBox_FAU1.SelectedIndex;

    temp_int += (1 - comboBox_FAS1.SelectedIndex) * 128;

    alarm_settings[13] = Convert.ToString(temp_int);
    write_settings(alarm_settings);
   }
  }

  private void comboBox_FAU1_SelectedIndexChanged(object sender, EventArgs e)
  {
   comboBox_FAS1_SelectedIndexChanged(sender, e);
  }

  private void numericUpDown_FA1_ValueChanged(object sender, EventArgs e)
  {
   alarm_settings[14] = string_from_updown(numericUpDown_FA1.Value);
   timer2.Stop();
   timed_write_tab = alarm_settings;
   timer2.Start();
  }

  /// <summary>
  /// Same enable and source encoding as the first analog alarm, using slots 15 and 16.
  /// </summary>
  private void comboBox_FA2_SelectedIndexChanged(object sender, EventArgs e)
  {
   if (menu_active)
   {
    int selected_index = comboBox_FA2.SelectedIndex;
    bool enabled = true;

    if (selected_index == 0)
    {
     alarm_settings[15] = "0";
     enabled = false;
    }
    else
    {
     alarm_settings[15] = "1";
     enabled = true;
     alarm_settings[16] = Convert.ToString(selected_index - 1);
    }
    write_settings(alarm_settings);
    label_FA2.Enabled = enabled;
    comboBox_FAS2.Enabled = enabled;
    numericUpDown_FA2.Enabled = enabled;
    comboBox_FAU2.Enabled = enabled;
   }
  }

  /// <summary>
  /// Same unit-plus-128 encoding, stored in slot 17.
  /// </summary>
  private void comboBox_FAS2_SelectedIndexChanged(object sender, EventArgs e)
  {
   if (menu_active)
   {
    int temp_int;

    temp_int = comboBox_FAU2.SelectedIndex;

    temp_int += (1 - comboBox_FAS2.SelectedIndex) * 128;

    alarm_settings[17] = Convert.ToString(temp_int);
    write_settings(alarm_settings);
   }
  }

  private void numericUpDown_FA2_ValueChanged(object sender, EventArgs e)
  {
   alarm_settings[18] = string_from_updown(numericUpDown_FA2.Value);
   timer2.Stop();
   timed_write_tab = alarm_settings;
   timer2.Start();
  }

  private void comboBox_FAU2_SelectedIndexChanged(object sender, EventArgs e)
  {
   comboBox_FAS2_SelectedIndexChanged(sender, e);
  }

  private void button7_Click_2(object sender, EventArgs e)
  {
   rc_learn("URL9\n");
  }

  private void button10_Click(object sender, EventArgs e)
  {
   rc_learn("URL10\n");
  }

  private void button8_Click(object sender, EventArgs e)
  {
   write_settings("URT9\n");
  }

  /// <summary>
  /// Shows the calibration panel with a wait text, sends the check command, and returns the reply's
  /// numeric code. Codes 1, 2, 3, 11 and 12 each get a message; any other code leaves the wait
  /// text. Callers treat 0 as ready.
  /// </summary>
  private int cal_precheck(string command)
  {
      int result;
      ResourceManager rc_manager = new System.Resources.ResourceManager(typeof(Form1));

      groupBox_cal.Visible = true;
      label_cal.Text = rc_manager.GetString("STR_WAIT");   
      label_cal.Visible = true;

      write_settings(command);

      // The first two reply characters are dropped and the rest must parse as an integer, or
      // Convert throws.
      result = Convert.ToInt32(answere.Remove(0,2));

      switch( result)
      {
        case 1 : label_cal.Text = rc_manager.GetString("STR_CAL_NONTC"); break;
        case 2 : label_cal.Text = rc_manager.GetString("STR_CAL_DO_LOW"); break;
      case 3: label_cal.Text = rc_manager.GetString("STR_CAL_DO_HIGH"); break;
      case 11: label_cal.Text = rc_manager.GetString("STR_CAL_PH_1"); break;
      case 12: label_cal.Text = rc_manager.GetString("STR_CAL_NONTC"); break;
    }

    return result;
  }

    /// <summary>
    /// Starts the first calibration. OK is always shown. If the check fails, no next command is
    /// stored and OK only closes the panel. Otherwise the instructions and Cancel are shown, and
    /// UL11 waits in cal_next_cmd until OK sends it.
    /// </summary>
    private void button19_Click_1(object sender, EventArgs e)
    {
        int temp;
    ResourceManager rc_manager = new System.Resources.ResourceManager(typeof(Form1));

    temp = cal_precheck("UL0\n");

        init_cb_OK();

        if (temp != 0)
        {
            cal_next_cmd = "";
            wait_for_ok = true;
            return;
        }

    // The resource text holds literal backslash-n sequences, which are turned into real line
    // breaks here.
    label_cal.Text = rc_manager.GetString("STR_CAL_DO100").Replace("\\n", "\n");
    init_cb_CANCEL();

        cal_next_cmd = "UL11\n";
    }

  private void label18_Click(object sender, EventArgs e)
  {
  }

  private void numericUpDown_A2_ValueChanged(object sender, EventArgs e)
  {
   alarm_settings[9] = string_from_updown(numericUpDown_A2.Value);
   timer2.Stop();
   timed_write_tab = alarm_settings;
   timer2.Start();
  }

  private void groupBox1_Enter(object sender, EventArgs e)
  {

  }

  /// <summary>
  /// The button colour is the on/off state. Off writes "0"; on writes the scaled spinner value.
  /// </summary>
  private void button_man_temp_Click(object sender, EventArgs e)
  {
   if (button_man_temp.BackColor == Color.Lime)
   {
    button_man_temp.BackColor = Color.Transparent;
    numericUpDown_man_temp.Enabled = false;
    label_man_temp.Enabled = false;
    calibration_settings[1] = "0";
   }
   else
   {
    button_man_temp.BackColor = Color.Lime;
    numericUpDown_man_temp.Enabled = true;
    label_man_temp.Enabled = true;
    calibration_settings[1] = string_from_updown(numericUpDown_man_temp.Value);
   }
   write_settings(calibration_settings);
  }

  /// <summary>
  /// Same toggle pattern for salinity, using calibration slot 2.
  /// </summary>
  private void button_salinity_Click(object sender, EventArgs e)
  {
   if (button_salinity.BackColor == Color.Lime)
   {
    button_salinity.BackColor = Color.Transparent;
    numericUpDown_salinity.Enabled = false;
    label_salinity.Enabled = false;
    calibration_settings[2] = "0";
   }
   else
   {
    button_salinity.BackColor = Color.Lime;
    numericUpDown_salinity.Enabled = true;
    label_salinity.Enabled = true;
    calibration_settings[2] = string_from_updown(numericUpDown_salinity.Value);
   }
   write_settings(calibration_settings);
  }

  private void numericUpDown_man_temp_ValueChanged(object sender, EventArgs e)
  {
   calibration_settings[1] = string_from_updown(numericUpDown_man_temp.Value);
   timer2.Stop();
   timed_write_tab = calibration_settings;
   timer2.Start();
  }

  private void numericUpDown_salinity_ValueChanged(object sender, EventArgs e)
  {
   calibration_settings[2] = string_from_updown(numericUpDown_salinity.Value);
   timer2.Stop();
   timed_write_tab = calibration_settings;
   timer2.Start();
  }
   
  private void init_cb_OK()
  {
   button_cal_ok.Visible = true;
  }

  private void init_cb_CANCEL()
  {
   button_cal_stop.Visible = true;
  }
  

  /// <summary>
  /// Cancels the calibration panel. If a step is running, X is sent first, which needs the port
  /// still open. wait_for_ok is cleared so a later OK does not act as a close.
  /// </summary>
  private void button31_Click(object sender, EventArgs e)
  {
      if (timer4.Enabled)
      {
          serialPort1.Write("X");
          timer4.Enabled = false;
      }

      button_cal_ok.Visible = false;
   button_cal_stop.Visible = false;
   label_cal.Visible = false;
   label_cal_prog.Visible = false;
   progressBar_cal.Visible = false;
   groupBox_cal.Visible = false;
   wait_for_ok = false;
  }

  /// <summary>
  /// Reads the meter's progress lines (UP and the percent) during a calibration step. At 100 the
  /// step is done and OK closes the panel; a timeout ends the step as Cancel does.
  /// </summary>
  private void timer4_Tick(object sender, EventArgs e)
  {
   ResourceManager rc_manager = new System.Resources.ResourceManager(typeof(Form1));
   try
   {
    string line = serialPort1.ReadLine();
    // Lines that do not start with UP are skipped until the next tick.
    if (!line.StartsWith("UP"))
     return;
    // The text after UP is the percent, so "UP45" gives 45. A value the progress bar rejects
    // throws and is handled as a failure below.
    int percent = Convert.ToInt32(line.Substring(2));
    progressBar_cal.Value = percent;
    progressBar_cal.Visible = true;
    label_cal_prog.Text = percent + " %";
    label_cal_prog.Visible = true;
    if (percent >= 100)
    {
     timer4.Enabled = false;
     closePort();
     // Restores the 3 s read timeout that button_cal_ok raised to 10 s for the step.
     serialPort1.ReadTimeout = 3000;
     label_cal.Text = rc_manager.GetString("STR_CAL_DONE");
     button_cal_stop.Visible = false;
     button_cal_ok.Visible = true;
     // Setting wait_for_ok makes the next OK close the panel instead of sending a command.
     wait_for_ok = true;
    }
   }
   catch
   {
    // Cancel can only send X while the port is still open.
    if (!serialPort1.IsOpen)
     timer4.Enabled = false;
    // Cancels the panel, then closes the port and restores the read timeout.
    button31_Click(sender, e);
    closePort();
    serialPort1.ReadTimeout = 3000;
   }
  }

  /// <summary>
  /// OK has two roles. When wait_for_ok is set, it closes the panel. Otherwise it sends the stored
  /// step command, but only if one exists, the port opens, and no step is running.
  /// </summary>
  private void button_cal_ok_Click(object sender, EventArgs e)
  {
   ResourceManager rc_manager = new System.Resources.ResourceManager(typeof(Form1));

    if (wait_for_ok)
    {
        button_cal_ok.Visible = false;
        button_cal_stop.Visible = false;
        label_cal.Visible = false;
        label_cal_prog.Visible = false;
        progressBar_cal.Visible = false;
        groupBox_cal.Visible = false;
        wait_for_ok = false;
        return;
    }

    if (cal_next_cmd != "" && (openPort() == 1) && !timer4.Enabled)
    {
        // Progress lines may arrive slowly, so reads wait up to 10 s; timer4_Tick sets the timeout
        // back to 3 s when the step ends.
        serialPort1.ReadTimeout = 10000;
        serialPort1.WriteTimeout = 3000;

        // WriteLine adds the port's NewLine after the command, which already ends in \n.
        serialPort1.WriteLine(cal_next_cmd);

        button_cal_ok.Visible = false;
        // OK is hidden while the step runs; timer4 shows it again when progress reaches 100.
        timer4.Enabled = true;
    }
  }

    }
}
