/*
 * Runs the settings page for one aircraft add-on. It finds which simulator installs hold the
 * aircraft folder, loads and saves the general, radio, sound, keyboard and joystick settings under
 * Configurations\T38A, and lets the user bind keys, joystick buttons and POV hats to a fixed list
 * of hardware events. It also calibrates stick response curves and a throttle threshold.
 * ActivateModule starts the input system with this class's callbacks, sets BUTTONCOUNT, runs
 * FSVersion and then read_settings, which allocates every per-slot array before the Load methods
 * fill it. Input callbacks act only while an assignment overlay has nonzero height, and they
 * collect input in the scratch mappings oamsk and oamsj until a save button copies it into a slot;
 * axis calibration edits the *_t working copies, which only btn_axis_save_Click commits.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Xml;
using AMS;
using SharpDX.DirectInput;
using SharpDX.DirectSound;

namespace T38A
{
    public partial class Module_T38A : System.Windows.Controls.UserControl
    {
        public const bool commercial = false;
        /// <summary>
        /// Folder paths of the installed aircraft found by FSVersion, each ending in a backslash.
        /// </summary>
        List<string> sim_paths;
        /// <summary>
        /// Short tags for the detected simulators, which LoadFltCtrls maps to the folder of each
        /// simulator's Standard.xml. This list is not index-aligned with sim_paths, because two of
        /// the registry checks in FSVersion add a path without adding a tag.
        /// </summary>
        List<string> simsinstalled;
        /// <summary>
        /// Twenty preset UHF channel frequencies in kHz as integers, so 225.000 is stored as
        /// 225000. Channel number n lives at index n-1, and SetUHFFreq writes the frequency shown
        /// on screen back into the current channel's entry.
        /// </summary>
        int[] uhfchan;
        /// <summary>
        /// Buttons that display the joystick binding of each slot. The index is the HWEVENTS value,
        /// filled in by GetAMSJButtons.
        /// </summary>
        Button[] amsjb;
        /// <summary>
        /// Buttons that display the keyboard binding of each slot, indexed like amsjb and filled in
        /// by GetAMSKButtons.
        /// </summary>
        Button[] amskb;

        /// <summary>
        /// Keyboard binding per hardware event. Slot i is saved in keyboard.cfg under the key
        /// i+3000, the same offset the keyboard buttons' Tag values carry in Button_Click.
        /// </summary>
        private KeyButtonMappingInstance2[] amsk;
        /// <summary>
        /// Joystick button or POV binding per hardware event, together with its toggle, on-release,
        /// multi-button and Ctrl/Alt/Shift modifier flags. SaveJY writes it to one file per
        /// attached device.
        /// </summary>
        private KeyButtonMappingInstance2[] amsj;

        /// <summary>
        /// Scratch mapping for the assignment overlay. Captured joystick input accumulates here and
        /// is copied into amsj[ctrlid] only by btn_assign_save_Click; the save, cancel and clear
        /// handlers all reset it.
        /// </summary>
        private KeyButtonMappingInstance2 oamsj;
        /// <summary>
        /// Keyboard counterpart of oamsj; add_key appends keys to it, and it is copied into
        /// amsk[ctrlid-3000] on save.
        /// </summary>
        private KeyButtonMappingInstance2 oamsk;
        /// <summary>
        /// Hardware events that can be bound. Each member's value is a slot index into amsj, amsk,
        /// amsjb and amskb. HW_KBCOUNT must stay after the last real event because its value is the
        /// slot count: 29 here, matching buttons j0..j28 and k0..k28. A new event added before it
        /// needs a matching named button in GetAMSJButtons and GetAMSKButtons.
        /// </summary>
        private enum HWEVENTS
        {
            HW_TRIGGER1,
            HW_NWS,
            HW_TRIMUP,
            HW_TRIMDN,
            HW_TRIM_L,
            HW_TRIM_R,
            HW_SBRAKE_F,
            HW_SBRAKE_A,
            HW_SBRAKE_T,
            HW_ENG1_IDLE,
            HW_ENG2_IDLE,
            HW_FLAPSUP,
            HW_FLAPS60,
            HW_FLAPSDN,
            HW_TOTRIM,
            HW_CRS_INC,
            HW_CRS_DEC,
            HW_HDG_INC,
            HW_HDG_DEC,
            HW_BATTERY,
            HW_START1,
            HW_START2,
            HW_LANDLT,
            HW_MOUSECLICK,
            HW_GPUTOG,
            HW_GPUENG1,
            HW_GPUENG2,
            HW_MSTARM,
            HW_CLIST,

            HW_KBCOUNT,
            HW_EVCOUNT = HW_KBCOUNT,

        }
        private delegate void del_void_int_int_int(int arg1, int arg2, int arg3);
        /// <summary>
        /// Lets JoystickAxisEvent pass itself to Dispatcher.Invoke when it is called off the UI
        /// thread. The button and POV handlers use the input library's own delegate type instead.
        /// </summary>
        private delegate void del_void_int_string_int(int arg1, string arg2, int arg3);

        /// <summary>
        /// Aileron axis assignments read from the simulator's Standard.xml by LoadFltCtrls. Each
        /// entry holds the device GUID, the axis name and an invert flag, and UpdateAxis matches
        /// incoming axis events against them.
        /// </summary>
        List<FLTCTRLS> ailax;
        List<FLTCTRLS> elevax;
        List<FLTCTRLS> rudax;
        List<FLTCTRLS> thrtax;

        /// <summary>
        /// True while the overlay waits for an axis. JoystickButtonEvent and JoystickPOVEvent
        /// ignore input while it is set, and Button_Click clears it whenever a binding button opens
        /// the overlay.
        /// </summary>
        bool axismode;


        /// <summary>
        /// Win32 INI-file reader, used for audio.cfg, keyboard.cfg and axis.cfg. It copies into
        /// retVal the value of key in section, or def when the key is absent.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal,
           int size, string filePath);

        /// <summary>
        /// Win32 INI-file writer. It creates the file, section or key as needed and replaces an
        /// existing value.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        /// <summary>
        /// Set when LoadJY copies a bundled template or ImpJY copies imported files into place. The
        /// caller then runs LoadJY again so the newly placed per-device files are parsed.
        /// </summary>
        private bool importedcontrols = false;

        /// <summary>
        /// Working copy of abthreshold used while the axis calibration overlay is open. It is
        /// committed by btn_axis_save_Click and reset to 70 on cancel.
        /// </summary>
        private double abthreshold_t;
        /// <summary>
        /// Threshold as a percentage of throttle travel. It defaults to 70, is kept in
        /// general.mlvz, and is drawn as the red marker at 3.6 px per percent.
        /// </summary>
        private double abthreshold;
        /// <summary>
        /// Twelve throttle calibration points. Index 0 is fixed at 0 and index 11 at 100 by
        /// read_settings; indices 1..10 are read from axis.cfg keys 55, 60 ... 100 (key = 50 + 5 ×
        /// index).
        /// </summary>
        private double[] throttlecalib;
        private double[] throttlecalib_t;
        /// <summary>
        /// Last throttle position in percent (0..100) computed by UpdateAxis. It sets the width of
        /// the grey bar, and btn_ab_set_Click captures it.
        /// </summary>
        private double abaxis;
        /// <summary>
        /// Selected throttle calibration point, kept between 1 and 10 by the increment and
        /// decrement handlers so the fixed end points are never selected.
        /// </summary>
        private int thrtcalibindex;

        /// <summary>
        /// ILS frequency before the latest change. SetILS compares it with the new value to tell
        /// whether the user stepped up or down.
        /// </summary>
        private float ilsfreq;

        /// <summary>
        /// Null zone and response curve per stick axis, saved in axis.cfg with five decimals. Each
        /// *rc value is the negated value of the srcurve slider, and both are read back as 0 when
        /// their key is missing.
        /// </summary>
        private float ailnull;
        private float ailrc;
        private float elevnull;
        private float elevrc;
        private float rudnull;
        private float rudrc;

        /// <summary>
        /// Working copies of the null-zone and curve values while the calibration overlay is open.
        /// OpenAxisCal fills them, the sliders edit them, and only btn_axis_save_Click copies them
        /// back.
        /// </summary>
        private float ailnull_t;
        private float ailrc_t;
        private float elevnull_t;
        private float elevrc_t;
        private float rudnull_t;
        private float rudrc_t;

        /// <summary>
        /// Number of bindable slots, set from HW_KBCOUNT in ActivateModule. It must be set before
        /// read_settings, which sizes every per-slot array with it.
        /// </summary>
        int BUTTONCOUNT;
        /// <summary>
        /// Id of the slot being edited in the overlay. Values below BUTTONCOUNT are joystick slots;
        /// values of 3000 and above are keyboard slots at index ctrlid-3000. It is reset to 0 when
        /// the overlay closes.
        /// </summary>
        public int ctrlid;

        public Module_T38A()
        {
            // A failure in InitializeComponent only shows a message, so the named controls used
            // below may be unset and throw afterwards.
            try
            {
                InitializeComponent();
            }
            catch (Exception p)
            {
                MessageBox.Show(p.ToString(), "Error", MessageBoxButton.OK);
            }
            SetTab(Tabs.General);
            // Setting SelectedIndex raises cmi_mu_select, which shows the COM radio group; that
            // handler has no initcomplete check.
            cmb_mu_group.SelectedIndex = 0;
            cmb_ctrls_group.SelectedIndex = 0;
            // initcomplete becomes true only after the combo index is set, so the selection change
            // raised by that assignment is ignored by cmi_ctrls_select and the group is then shown
            // explicitly.
            initcomplete = true;
            SetControlsGroup(ControlsGroup.StickThrottle);
        }
        private bool initcomplete = false;
        /// <summary>
        /// Guards SetUHFFreq and SetUHFMFreq. While it is false, frequency changes made by loading
        /// or channel switching are not written back into uhfchan or clamped.
        /// </summary>
        private bool comloadcomplete = false;

        public string GetObjectName()
        {

            return ("T38A");
        }
        public string GetName()
        {

            return ("T-38A");
        }
        /// <summary>
        /// Loads the thumbnail from this assembly's embedded resources through a WPF pack URI.
        /// </summary>
        public BitmapImage GetImage()
        {

            Uri uri = new Uri("pack://application:,,,/T38A;component/UI/Thumbnail.png", UriKind.RelativeOrAbsolute);
            BitmapImage img = new BitmapImage(uri);
            return (img);
        }

        private enum Tabs
        {
            General,
            Radios,
            Controls,
            Sounds,
        }
        private enum MUGroup
        {
            COMRadios,
            NAVRadios,
        }
        private enum ControlsGroup
        {
            StickThrottle,
            Misc,
        }
        /// <summary>
        /// Entry point when the module is shown. The order matters: FSVersion must fill
        /// simsinstalled before read_settings, because LoadJY calls LoadFltCtrls, which walks that
        /// list.
        /// </summary>
        public void ActivateModule()
        {
            // Registers this class's button, POV and axis handlers with the input system. The two
            // numbers are the same polling parameters that the calibration handlers restore with
            // SetPollDelta(200, 8192).
            AMS.InputMappingSystem2.InitializeInputMappingSystem(JoystickButtonEvent, JoystickPOVEvent, JoystickAxisEvent, 200, 8192);
            foreach (var v in DirectSound.GetDevices())
            {

            }
            // 29 with the current enum, one slot per HWEVENTS member before HW_KBCOUNT.
            BUTTONCOUNT = EnumToInt(HWEVENTS.HW_KBCOUNT);
            FSVersion();
            // Cleared before read_settings so only template copies made during this load trigger
            // the second LoadJY pass.
            importedcontrols = false;
            read_settings();
            return;
        }

        public void DeactivateModule()
        {
            // Releases the input system set up in ActivateModule; no handler on this page fires
            // after this.
            AMS.InputMappingSystem2.CleanupInputMappingSystem();
            return;
        }
        /// <summary>
        /// Reads a registry value and casts it to T. Registry.GetValue returns null when the key is
        /// missing and defaultValue when only the value is missing. Casting null to a value type
        /// such as int throws, and FSVersion catches that.
        /// </summary>
        public static T GetValue<T>(string registryKeyPath, string value, T defaultValue = default(T))
        {
            return (T)Microsoft.Win32.Registry.GetValue(registryKeyPath, value, defaultValue);
        }
        /// <summary>
        /// Detects installs by reading AppPath registry values and checking that the aircraft
        /// folder exists under each install. It rebuilds sim_paths and simsinstalled from scratch.
        /// Each probe has its own empty catch, so a missing key, or an empty path that makes
        /// check[check.Length - 1] throw, skips only that probe.
        /// </summary>
        public void FSVersion()
        {
            sim_paths = new List<string>();
            simsinstalled = new List<string>();
            bool Steam = false;


            bool co_defined = false;
            try
            {
                // The -1 default marks a missing value. If the key itself is missing, the cast of
                // null to int throws and the catch leaves co_defined false.
                int coex = (GetValue<int>(@"HKEY_CURRENT_USER\Software\Microsoft\Microsoft Games\Flight Simulator - Steam Edition", "Co-Existence", -1));
                if (coex != -1)
                {
                    co_defined = true;
                    if (coex == 1)
                        Steam = true;
                }
            }
            catch
            {

            }
            // The classic key is probed when the co-existence flag is 1 or absent; when the flag
            // exists with any other value, this block is skipped.
            if (Steam || !(co_defined))
            {
                try
                {
                    string check = GetValue<string>(@"HKEY_CURRENT_USER\Software\Microsoft\Microsoft Games\Flight Simulator\10.0", "AppPath");
                    {
                        if (check != null)
                        {
                            // Registry strings can carry trailing NUL characters. Removing them
                            // and ensuring a trailing backslash keeps the concatenated folder
                            // paths well formed, so "C:\Sim" becomes "C:\Sim\".
                            check = check.Replace("\0", "");
                            if (check[check.Length - 1] != '\\')
                            {
                                check = check + '\\';
                            }
                            if (Directory.Exists(check + @"SimObjects\Airplanes\T-38A_ADV_PelleNo"))
                            {
                                sim_paths.Add(check + @"SimObjects\Airplanes\T-38A_ADV_PelleNo\");
                                simsinstalled.Add("FSXA");

                            }
                        }
                    }
                }
                catch
                {

                }

            }
            try
            {
                String check = null;
                // With the flag set to 1 this reads the second edition's own key. With the flag
                // present but not 1 it reads the classic key that the previous block skipped. With
                // no flag, check stays null and nothing is added. Both readable cases are tagged
                // FSXSE below.
                if (Steam)
                    check = GetValue<string>(@"HKEY_CURRENT_USER\Software\Microsoft\Microsoft Games\Flight Simulator - Steam Edition\10.0", "AppPath");
                else if (co_defined)
                    check = GetValue<string>(@"HKEY_CURRENT_USER\Software\Microsoft\Microsoft Games\Flight Simulator\10.0", "AppPath");
                {
                    if (check != null)
                    {
                        check = check.Replace("\0", "");
                        if (check[check.Length - 1] != '\\')
                        {
                            check = check + '\\';
                        }
                        if (Directory.Exists(check + @"SimObjects\Airplanes\T-38A_ADV_PelleNo"))
                        {
                            sim_paths.Add(check + @"SimObjects\Airplanes\T-38A_ADV_PelleNo\");
                            simsinstalled.Add("FSXSE");

                        }
                    }
                }
            }
            catch
            {

            }
            try
            {
                // This probe and the next add a path to sim_paths but no tag to simsinstalled, so
                // LoadFltCtrls does not read controls for these installs.
                String check = GetValue<string>(@"HKEY_CURRENT_USER\Software\LockheedMartin\Prepar3D", "AppPath");
                {
                    if (check != null)
                    {
                        check = check.Replace("\0", "");
                        if (check[check.Length - 1] != '\\')
                        {
                            check = check + '\\';
                        }
                        if (Directory.Exists(check + @"SimObjects\Airplanes\T-38A_ADV_PelleNo"))
                        {
                            sim_paths.Add(check + @"SimObjects\Airplanes\T-38A_ADV_PelleNo\");

                        }
                    }
                }
            }
            catch
            {

            }
            try
            {
                String check = GetValue<string>(@"HKEY_CURRENT_USER\Software\Lockheed Martin\Prepar3D v2", "AppPath");
                {
                    if (check != null)
                    {
                        check = check.Replace("\0", "");
                        if (check[check.Length - 1] != '\\')
                        {
                            check = check + '\\';
                        }
                        if (Directory.Exists(check + @"SimObjects\Airplanes\T-38A_ADV_PelleNo"))
                        {
                            sim_paths.Add(check + @"SimObjects\Airplanes\T-38A_ADV_PelleNo\");

                        }
                    }
                }
            }
            catch
            {

            }

            try
            {

                String check = GetValue<string>(@"HKEY_CURRENT_USER\Software\Lockheed Martin\Prepar3D v3", "AppPath");
                {
                    if (check != null)
                    {
                        check = check.Replace("\0", "");
                        if (check[check.Length - 1] != '\\')
                        {
                            check = check + '\\';
                        }
                        if (Directory.Exists(check + @"SimObjects\Airplanes\T-38A_ADV_PelleNo"))
                        {
                            sim_paths.Add(check + @"SimObjects\Airplanes\T-38A_ADV_PelleNo\");
                            // Tags from here on must match the strings LoadFltCtrls tests for when
                            // it builds the Standard.xml path.
                            simsinstalled.Add("P3D3");

                        }
                    }
                }
            }
            catch
            {

            }
            try
            {
                String check = GetValue<string>(@"HKEY_CURRENT_USER\Software\Lockheed Martin\Prepar3D v4", "AppPath");
                {
                    if (check != null)
                    {
                        check = check.Replace("\0", "");
                        if (check[check.Length - 1] != '\\')
                        {
                            check = check + '\\';
                        }
                        if (Directory.Exists(check + @"SimObjects\Airplanes\T-38A_ADV_PelleNo"))
                        {
                            sim_paths.Add(check + @"SimObjects\Airplanes\T-38A_ADV_PelleNo\");
                            simsinstalled.Add("P3D4");

                        }
                    }
                }
            }
            catch
            {

            }
            try
            {
                String check = GetValue<string>(@"HKEY_CURRENT_USER\Software\Lockheed Martin\Prepar3D v5", "AppPath");
                {
                    if (check != null)
                    {
                        check = check.Replace("\0", "");
                        if (check[check.Length - 1] != '\\')
                        {
                            check = check + '\\';
                        }
                        if (Directory.Exists(check + @"SimObjects\Airplanes\T-38A_ADV_PelleNo"))
                        {
                            sim_paths.Add(check + @"SimObjects\Airplanes\T-38A_ADV_PelleNo\");
                            simsinstalled.Add("P3D5");
                        }
                    }
                }
            }
            catch
            {

            }

        }
        #region Settings
        /// <summary>
        /// Restores the General tab and the misc trim settings from two binary files. Each file has
        /// its own try: a missing, short or unreadable file sets that file's controls to defaults
        /// without affecting the other file.
        /// </summary>
        public void LoadGeneral()
        {
            string dir = @"Configurations\T38A";
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            BinaryReader file = null;
            try
            {
                // general.mlvz layout, in order: bool ready-to-fly, double afterburner threshold,
                // int32 time mode (0 UTC, 1 local, 2 sim). It must stay in step with SaveGeneral.
                file = new BinaryReader(File.Open(@"Configurations\T38A\general.mlvz", FileMode.Open));
                bool rtf = file.ReadBoolean();
                rbn_general_defaultstate_readytofly.IsChecked = rtf;
                rbn_general_defaultstate_coldanddark.IsChecked = !rtf;
                abthreshold = file.ReadDouble();
                int time = file.ReadInt32();
                // A time value outside 0..2 leaves the three radio buttons as they were.
                switch (time)
                {
                    case 0:
                        rbn_utc_time.IsChecked = true;
                        rbn_loc_time.IsChecked = false;
                        rbn_sim_time.IsChecked = false;
                        break;
                    case 1:
                        rbn_utc_time.IsChecked = false;
                        rbn_loc_time.IsChecked = true;
                        rbn_sim_time.IsChecked = false;
                        break;
                    case 2:
                        rbn_utc_time.IsChecked = false;
                        rbn_loc_time.IsChecked = false;
                        rbn_sim_time.IsChecked = true;
                        break;
                }
                file.Close();
                file.Dispose();
            }
            catch
            {
                // A read that fails partway lands here, so controls already set from the file are
                // overwritten by the defaults below.
                if (file != null)
                {
                    file.Close();
                }
                rbn_general_defaultstate_readytofly.IsChecked = true;
                rbn_general_defaultstate_coldanddark.IsChecked = false;
                abthreshold = 70;
                rbn_utc_time.IsChecked = true;
                rbn_loc_time.IsChecked = false;
                rbn_sim_time.IsChecked = false;
            }
            try
            {
                // misc.mlvz layout: double pitch trim speed, double roll trim speed, bool
                // roll-trim disable, int32 heading bug, int32 course bug. The default for both
                // bugs is 360.
                file = new BinaryReader(File.Open(@"Configurations\T38A\misc.mlvz", FileMode.Open));
                double ptimp = file.ReadDouble();
                double rtimp = file.ReadDouble();
                bool rtdisable = file.ReadBoolean();
                int hdg = file.ReadInt32();
                int crs = file.ReadInt32();

                sld_ptrimspeed.Value = ptimp;
                sld_rtrimspeed.Value = rtimp;
                cbRTDisable.IsChecked = rtdisable;
                HDGBug.Value = hdg;
                CrsBug.Value = crs;

                file.Close();
                file.Dispose();
            }
            catch
            {
                if (file != null)
                {
                    file.Close();
                }
                sld_ptrimspeed.Value = 0.5;
                sld_rtrimspeed.Value = 0.5;
                cbRTDisable.IsChecked = false;
                HDGBug.Value = 360;
                CrsBug.Value = 360;
            }
        }

        /// <summary>
        /// Writes the two files that LoadGeneral reads, in the same field order. A change to either
        /// layout has to be made in both methods together.
        /// </summary>
        public void SaveGeneral()
        {
            string dir = @"Configurations\T38A";
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            // OpenOrCreate does not truncate, so writing starts at offset 0 over any existing
            // content.
            BinaryWriter file = new BinaryWriter(File.Open(@"Configurations\T38A\general.mlvz", FileMode.OpenOrCreate));
            bool rtf = (bool)rbn_general_defaultstate_readytofly.IsChecked;
            file.Write(rtf);
            file.Write(abthreshold);
            // Encodes the time mode: it starts at 0 (UTC), and the sim-time check comes last, so
            // sim time wins if both radio buttons were ever checked.
            int time = 0;
            if ((bool)rbn_loc_time.IsChecked)
                time = 1;
            if ((bool)rbn_sim_time.IsChecked)
                time = 2;
            file.Write(time);
            file.Close();
            file.Dispose();

            // The second file is opened only after the first is closed, reusing the same variable.
            file = new BinaryWriter(File.Open(@"Configurations\T38A\misc.mlvz", FileMode.OpenOrCreate));
            double ptimp = sld_ptrimspeed.Value;
            double rtimp = sld_rtrimspeed.Value;
            bool rtdisable = (bool)cbRTDisable.IsChecked;
            int hdg = (int)HDGBug.Value;
            int crs = (int)CrsBug.Value;

            file.Write(ptimp);
            file.Write(rtimp);
            file.Write(rtdisable);
            file.Write(hdg);
            file.Write(crs);

            file.Close();
            file.Dispose();
        }
        /// <summary>
        /// Reads the ambient volume percentage from audio.cfg and mirrors it into the slider and
        /// its label.
        /// </summary>
        public void LoadSND()
        {
            string dir = @"Configurations\T38A";
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            StringBuilder temp = new StringBuilder(255);
            GetPrivateProfileString("Audio", "Ambient", "100", temp, 255, @"Configurations\T38A\audio.cfg");
            string str = temp.ToString();
            sld_ambient.Value = Convert.ToDouble(str);
            pct_ambient.Text = sld_ambient.Value.ToString("F0") + "%";
        }

        /// <summary>
        /// Saves the ambient volume rounded to a whole percent, for example 73.6 becomes "74".
        /// </summary>
        public void SaveSND()
        {
            string dir = @"Configurations\T38A";
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            WritePrivateProfileString("Audio", "Ambient", sld_ambient.Value.ToString("F0"), @"Configurations\T38A\audio.cfg");
        }

        /// <summary>
        /// Exports the radio data files as a zip. SaveDTM runs first so the exported files match
        /// what is on screen; the files are copied into a temporary ExportDTS folder, zipped, and
        /// the folder is deleted.
        /// </summary>
        private void ExpDTM(object sender, RoutedEventArgs e)
        {
            SaveFileDialog DialogBox = new SaveFileDialog();
            DialogBox.Filter = "Zip files (*.zip)|*.zip"; // Filter files by extension
            DialogBox.InitialDirectory = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            DialogBox.FileName = "DTS_Files.zip";

            Nullable<bool> result = DialogBox.ShowDialog();

            if (result == true)
            {
                SaveDTM();
                // The existing target is removed because CreateFromDirectory throws when the
                // destination zip already exists.
                if (File.Exists(DialogBox.FileName))
                    File.Delete(DialogBox.FileName);
                string wdir = @"Configurations\T38A\ExportDTS";
                if (!Directory.Exists(wdir))
                {
                    Directory.CreateDirectory(wdir);
                }
                else
                {
                    Directory.Delete(wdir, true);
                    Directory.CreateDirectory(wdir);
                }
                File.Copy(@"Configurations\T38A\COMTCAS.mlvz", wdir + @"\COMTCAS.mlvz");
                File.Copy(@"Configurations\T38A\NAVRAD.mlvz", wdir + @"\NAVRAD.mlvz");

                ZipFile.CreateFromDirectory(wdir, DialogBox.FileName);

                Directory.Delete(wdir, true);
            }
        }
        /// <summary>
        /// Imports a radio data zip into the configuration folder and reloads the radio controls
        /// from it.
        /// </summary>
        private void ImpDTM(object sender, RoutedEventArgs e)
        {
            OpenFileDialog DialogBox = new OpenFileDialog();
            DialogBox.Filter = "Zip files (*.zip)|*.zip"; // Filter files by extension
            DialogBox.InitialDirectory = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            DialogBox.FileName = "DTS_Files.zip";

            Nullable<bool> result = DialogBox.ShowDialog();

            if (result == true)
            {
                // The current files are removed first because ExtractToDirectory throws if a file
                // it extracts already exists. If the zip lacks one of them, the following LoadDTM
                // falls back to that file's defaults.
                File.Delete(@"Configurations\T38A\COMTCAS.mlvz");
                File.Delete(@"Configurations\T38A\NAVRAD.mlvz");
                ZipFile.ExtractToDirectory(DialogBox.FileName, @"Configurations\T38A");

                LoadDTM();
            }

        }
        /// <summary>
        /// Loads the COM and NAV radio pages from their fixed files, creating the folder first so
        /// the paths resolve.
        /// </summary>
        public void LoadDTM()
        {
            string dir = @"Configurations\T38A";
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            LoadCOM(@"Configurations\T38A\COMTCAS.mlvz");
            LoadNAVRAD(@"Configurations\T38A\NAVRAD.mlvz");

        }
        /// <summary>
        /// Writes the COM and NAV radio pages to the same fixed files LoadDTM reads.
        /// </summary>
        public void SaveDTM()
        {
            string dir = @"Configurations\T38A";
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            SaveCOM(@"Configurations\T38A\COMTCAS.mlvz");
            SaveNAVRAD(@"Configurations\T38A\NAVRAD.mlvz");
        }
        /// <summary>
        /// Restores the COM page from a binary file: twenty int32 channel frequencies in kHz, int32
        /// manual frequency in kHz, int32 channel number (1-based), and an int32 four-digit code
        /// split across four digit controls.
        /// </summary>
        public void LoadCOM(string path)
        {
            // Cleared so the frequency change handlers, raised by setting these controls, do not
            // write values back into uhfchan while it is being loaded.
            comloadcomplete = false;
            BinaryReader file = null;
            try
            {
                file = new BinaryReader(File.Open(path, FileMode.Open));
                for (int i = 0; i < 20; i++)
                {
                    uhfchan[i] = file.ReadInt32();
                }
                int temp = file.ReadInt32();
                // Converts kHz back to MHz: 243000 becomes 243.0.
                UHFMFREQ.Value = temp / 1000.0f;
                UHFCHAN.Value = file.ReadInt32();
                // Splits the code into decimal digits, for example 4721 gives 4, 7, 2 and 1.
                int temp2 = file.ReadInt32();
                M2_1000.Value = (short)(temp2 / 1000);
                M2_100.Value = (short)(temp2 / 100 % 10);
                M2_10.Value = (short)(temp2 / 10 % 10);
                M2_1.Value = (short)(temp2 % 10);
                file.Close();
                file.Dispose();
            }
            catch
            {
                if (file != null)
                {
                    file.Close();
                }
                // Default channel table: channel 1 = 225.000 MHz, rising 1 MHz per channel, up to
                // channel 20 = 244.000.
                for (int i = 0; i < 20; i++)
                {
                    uhfchan[i] = 225000 + i * 1000;
                }
                UHFMFREQ.Value = 225f;
                UHFCHAN.Value = 3;
            }
            // Shows the selected channel's stored frequency. With the default channel 3 this is
            // uhfchan[2] = 227000, shown as 227.0.
            UHFFREQ.Value = uhfchan[UHFCHAN.Value.Value - 1] / 1000f;
            // Set only after the displayed frequency is filled in, so SetUHFFreq does not treat
            // the load as a user edit.
            comloadcomplete = true;
        }

        /// <summary>
        /// Writes the COM page in the layout LoadCOM reads.
        /// </summary>
        public void SaveCOM(string path)
        {
            BinaryWriter file = new BinaryWriter(File.Open(path, FileMode.OpenOrCreate));
            for (int i = 0; i < 20; i++)
            {
                file.Write(uhfchan[i]);
            }
            int temp = (int)(UHFMFREQ.Value * 1000f);
            // (int) truncation of a float such as 225.025 × 1000 can give 225024. Raising a final
            // digit of 4 or 9 by one restores 225025, keeping values on 5 kHz steps.
            if ((temp % 10 == 4) || (temp % 10 == 9))
                temp++;
            file.Write(temp);
            temp = UHFCHAN.Value.Value;
            file.Write(temp);
            // Rebuilds the four-digit code from its digits, so 4, 7, 2, 1 gives 4721.
            temp = M2_1000.Value.Value*1000 + M2_100.Value.Value * 100 + M2_10.Value.Value * 10 + M2_1.Value.Value;
            file.Write(temp);
            file.Close();
            file.Dispose();
        }
        /// <summary>
        /// Restores the NAV page: int32 TCNCHAN channel, int32 band combo index, int32 ILS
        /// frequency times 100. Any failure falls back to channel 100, band index 0 and 108.10.
        /// </summary>
        public void LoadNAVRAD(string path)
        {
            BinaryReader file = null;
            try
            {
                file = new BinaryReader(File.Open(path, FileMode.Open));
                TCNCHAN.Value = file.ReadInt32();
                cmb_mu_tcnband.SelectedIndex = file.ReadInt32();

                // Stored in hundredths, so 10810 becomes 108.10.
                ILSFREQ.Value = (file.ReadInt32())/100f;
                file.Close();
                file.Dispose();
            }
            catch
            {
                if (file != null)
                {
                    file.Close();
                }
                TCNCHAN.Value = 100;
                cmb_mu_tcnband.SelectedIndex = 0;
                ILSFREQ.Value = 108.1f;
            }
            // Seeds the previous ILS value so SetILS's first comparison after loading uses the
            // loaded frequency.
            ilsfreq = (float)ILSFREQ.Value;
        }

        /// <summary>
        /// Writes the NAV page in the layout LoadNAVRAD reads.
        /// </summary>
        public void SaveNAVRAD(string path)
        {
            BinaryWriter file = new BinaryWriter(File.Open(path, FileMode.OpenOrCreate));
            file.Write((int)TCNCHAN.Value);
            file.Write(cmb_mu_tcnband.SelectedIndex);
            // Hundredths with the same truncation bump as SaveCOM: 10814 becomes 10815.
            int temp = (int)((ILSFREQ.Value) * 100);
            if ((temp % 10 == 4) || (temp % 10 == 9))
                temp++;

            file.Write(temp);
            file.Close();
            file.Dispose();
        }
        /// <summary>
        /// Reads one key per slot from the Controls section of keyboard.cfg. Keys are the slot
        /// index plus 3000, so slot 0 is "3000". Slots with no key keep their empty mapping and
        /// button text.
        /// </summary>
        public void LoadKB()
        {

            for (int i = 0; i < BUTTONCOUNT; i++)
            {
                StringBuilder temp = new StringBuilder(255);
                // "NULL" is the default returned for a missing key and marks the slot as unbound.
                GetPrivateProfileString("Controls", (i + 3000).ToString("D"), "NULL", temp, 255, @"Configurations\T38A\keyboard.cfg");
                string str = temp.ToString();
                if (str != "NULL")
                {
                    amsk[i].LoadFromINIString(str);
                    amskb[i].Content = amsk[i].GenerateHumanReadableString();
                }
            }

        }

        /// <summary>
        /// Rewrites keyboard.cfg from scratch. Deleting it first means slots that are now unbound
        /// leave no stale key behind, because only slots with keys are written.
        /// </summary>
        public void SaveKB()
        {
            string dir = @"Configurations\T38A";
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            if (File.Exists(@"Configurations\T38A\keyboard.cfg"))
                File.Delete(@"Configurations\T38A\keyboard.cfg");
            for (int i = 0; i < BUTTONCOUNT; i++)
            {
                if (amsk[i].HasKeys())
                    WritePrivateProfileString("Controls", (i + 3000).ToString(), amsk[i].GenerateINIString(), @"Configurations\T38A\keyboard.cfg");
            }
        }

        /// <summary>
        /// Loads axis tuning from axis.cfg, then for each attached joystick reads its axis
        /// assignments from the simulator (LoadFltCtrls) and its button bindings from a per-device
        /// binary file named by instance GUID.
        /// </summary>
        public void LoadJY()
        {
            string dir = @"Configurations\T38A";
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            // Cleared because LoadFltCtrls appends throttle axes for every joystick in the loop
            // below.
            thrtax.Clear();
            StringBuilder temp = new StringBuilder(255);
            // The same StringBuilder is reused for every INI read, and each call overwrites its
            // content. Missing keys give 0 for the null zone and curve.
            GetPrivateProfileString("ROLL", "Null", "NULL", temp, 255, @"Configurations\T38A\axis.cfg");
            string str = temp.ToString();
            if (str != "NULL")
            {
                ailnull = Convert.ToSingle(str);
            }
            else
                ailnull = 0f;
            GetPrivateProfileString("ROLL", "Response", "NULL", temp, 255, @"Configurations\T38A\axis.cfg");
            str = temp.ToString();
            if (str != "NULL")
            {
                ailrc = Convert.ToSingle(str);
            }
            else
                ailrc = 0f;
            GetPrivateProfileString("PITCH", "Null", "NULL", temp, 255, @"Configurations\T38A\axis.cfg");
            str = temp.ToString();
            if (str != "NULL")
            {
                elevnull = Convert.ToSingle(str);
            }
            else
                elevnull = 0f;
            GetPrivateProfileString("PITCH", "Response", "NULL", temp, 255, @"Configurations\T38A\axis.cfg");
            str = temp.ToString();
            if (str != "NULL")
            {
                elevrc = Convert.ToSingle(str);
            }
            else
                elevrc = 0f;
            GetPrivateProfileString("YAW", "Null", "NULL", temp, 255, @"Configurations\T38A\axis.cfg");
            str = temp.ToString();
            if (str != "NULL")
            {
                rudnull = Convert.ToSingle(str);
            }
            else
                rudnull = 0f;
            GetPrivateProfileString("YAW", "Response", "NULL", temp, 255, @"Configurations\T38A\axis.cfg");
            str = temp.ToString();
            if (str != "NULL")
            {
                rudrc = Convert.ToSingle(str);
            }
            else
                rudrc = 0f;
            // Reads calibration points 1..10 from keys "55" to "100". A missing key takes the
            // matching entry of the built-in default table, which has the same 12-slot layout as
            // throttlecalib.
            for (int i = 1; i < 11; i++)
            {
                string index = (50 + i * 5).ToString();
                GetPrivateProfileString("THROTTLE", index, "NULL", temp, 255, @"Configurations\T38A\axis.cfg");
                str = temp.ToString();
                if (str != "NULL")
                {
                    throttlecalib[i] = Convert.ToDouble(str);
                }
                else
                    throttlecalib[i] = new double[12] { 0, 3.5, 7, 9.3, 12.8, 17.5, 21, 26.8, 33.8, 46.7, 84, 100 }[i];
            }
            for (int i = 0; i < AMS.InputMappingSystem2.Joysticks.Count; i++)
            {
                // Reads this device's axis assignments from the simulator before its binary
                // binding file is parsed.
                LoadFltCtrls(AMS.InputMappingSystem2.Joysticks[i].Js.Information.InstanceGuid, AMS.InputMappingSystem2.Joysticks[i].Js.Information.InstanceName);
                BinaryReader file = null;
                try
                {
                    string name = AMS.InputMappingSystem2.Joysticks[i].Js.Information.InstanceGuid.ToString();
                    // One record buffer reused for every event in the file; mods is allocated once
                    // here.
                    K_EV stick = new K_EV();
                    {
                        stick.id = -1;
                        stick.bpov = false;
                        stick.hid = -1; stick.hid2 = -1;
                        stick.evb = 0;
                        stick.evp = 0;
                        stick.set = false;
                        stick.mods = new bool[3];
                    }
                    // A missing file throws here and goes to the catch, which may copy a bundled
                    // template for this device.
                    file = new BinaryReader(File.Open(@"Configurations\T38A\" + name + ".mlvz", FileMode.Open));
                    // The first int32 is the record count that SaveJY writes last over its
                    // placeholder.
                    int numevent = file.ReadInt32();
                    for (int j = 0; j < numevent; j++)
                    {
                        {
                            // Record layout, 24 bytes when the data field is 4 bytes: int16
                            // slot+1, bool isPOV, pad bool, int16 hid, int16 hid2, byte release
                            // flag, three pad bytes, uint32 POV data, bool toggle, bools
                            // ctrl/alt/shift, int16 axis id, bool axis invert, pad bool. It must
                            // match the writer field for field.
                            stick.id = file.ReadInt16();
                            stick.bpov = file.ReadBoolean();
                            file.ReadBoolean();
                            stick.hid = file.ReadInt16();
                            stick.hid2 = file.ReadInt16();
                            stick.evb = file.ReadByte();
                            file.ReadByte();
                            file.ReadByte();
                            file.ReadByte();
                            stick.evp = file.ReadUInt32();
                            stick.set = file.ReadBoolean();
                            stick.mods[0] = file.ReadBoolean();
                            stick.mods[1] = file.ReadBoolean();
                            stick.mods[2] = file.ReadBoolean();
                            stick.axid = file.ReadInt16();
                            stick.axinv = file.ReadBoolean();
                            file.ReadBoolean();
                        }
                        // Stored ids are 1-based, so a stored 1 is slot 0. Ids at or past
                        // BUTTONCOUNT are skipped, so files with more slots still load.
                        int id = stick.id - 1;
                        if (id < BUTTONCOUNT)
                        {
                            // Button numbers are stored 1-based and passed 0-based; POV bindings
                            // pass -1 as the button and hid as the POV index, plus the direction
                            // data.
                            amsj[id].AddEvent(AMS.InputMappingSystem2.Joysticks[i].Js.Information.InstanceGuid, stick.bpov ? -1 : stick.hid - 1, stick.bpov ? stick.hid : -1,
                            AMS.InputMappingSystem2.Joysticks[i].Js.Information.InstanceName, stick.bpov ? AMS.InputMappingSystem2.Joysticks[i].POVs[stick.hid].Name : AMS.InputMappingSystem2.Joysticks[i].Buttons[stick.hid - 1].Name,
                            stick.bpov ? (int)stick.evp : 0); //pass the index portion of HID and not the hid itself
                            // A second button (hid2 other than -1) marks a two-button binding and
                            // is added as a second event on the same slot.
                            if (stick.hid2 != -1)
                            {
                                {
                                    amsj[id].multi_b = true;
                                    amsj[id].AddEvent(AMS.InputMappingSystem2.Joysticks[i].Js.Information.InstanceGuid, stick.bpov ? -1 : stick.hid2 - 1, stick.bpov ? stick.hid : -1,
                                AMS.InputMappingSystem2.Joysticks[i].Js.Information.InstanceName, stick.bpov ? AMS.InputMappingSystem2.Joysticks[i].POVs[stick.hid].Name : AMS.InputMappingSystem2.Joysticks[i].Buttons[stick.hid2 - 1].Name,
                                stick.bpov ? (int)stick.evp : 0); //pass the index portion of HID and not the hid itself
                                }
                            }
                            amsj[id].bmod = stick.set;
                            // The HW_SBRAKE_T slot is forced to toggle whatever the file says;
                            // SaveJY forces the same value when writing.
                            if (id == EnumToInt(HWEVENTS.HW_SBRAKE_T))
                                amsj[id].bmod = true;
                            // A release byte of 0 means on-release, the inverse of what SaveJY
                            // writes for brmod false (0xff).
                            amsj[id].brmod = stick.evb == 0 ? true : false;
                            amsj[id].cmod = stick.mods[0];
                            amsj[id].amod = stick.mods[1];
                            amsj[id].smod = stick.mods[2];
                            amsjb[id].Content = amsj[id].GenerateHumanReadableString();
                        }
                    }
                    file.Close();
                    file.Dispose();
                }
                catch
                {
                    if (file != null)
                    {
                        file.Close();
                    }
                    // With no readable binding file, a device whose instance name contains the two
                    // tested words gets a bundled template copied in under its GUID.
                    // importedcontrols then asks read_settings for a second LoadJY so the copy is
                    // parsed.
                    string guid = AMS.InputMappingSystem2.Joysticks[i].Js.Information.InstanceGuid.ToString();
                    if ((AMS.InputMappingSystem2.Joysticks[i].Js.Information.InstanceName.Contains("Joystick") && (AMS.InputMappingSystem2.Joysticks[i].Js.Information.InstanceName.Contains("Warthog")) && (File.Exists(@"Configurations\T38A\COMM_Stick.mlvz"))))
                    {
                        File.Copy(@"Configurations\T38A\COMM_Stick.mlvz", @"Configurations\T38A\" + guid + ".mlvz");
                        importedcontrols = true;
                    }

                    if ((AMS.InputMappingSystem2.Joysticks[i].Js.Information.InstanceName.Contains("Throttle") && (AMS.InputMappingSystem2.Joysticks[i].Js.Information.InstanceName.Contains("Warthog")) && (File.Exists(@"Configurations\T38A\COMM_Throt.mlvz"))))
                    {
                        File.Copy(@"Configurations\T38A\COMM_Throt.mlvz", @"Configurations\T38A\" + guid + ".mlvz");
                        importedcontrols = true;
                    }
                }
            }

        }
        /// <summary>
        /// Saves axis tuning to axis.cfg and the joystick bindings to one binary file per attached
        /// device, named by instance GUID. Only slots bound to that device's GUID go into its file.
        /// </summary>
        public void SaveJY()
        {
            string dir = @"Configurations\T38A";
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            // F5 keeps five decimals, for example 0.1 becomes "0.10000".
            WritePrivateProfileString("PITCH", "Null", elevnull.ToString("F5"), @"Configurations\T38A\axis.cfg");
            WritePrivateProfileString("PITCH", "Response", elevrc.ToString("F5"), @"Configurations\T38A\axis.cfg");
            WritePrivateProfileString("ROLL", "Null", ailnull.ToString("F5"), @"Configurations\T38A\axis.cfg");
            WritePrivateProfileString("ROLL", "Response", ailrc.ToString("F5"), @"Configurations\T38A\axis.cfg");
            WritePrivateProfileString("YAW", "Null", rudnull.ToString("F5"), @"Configurations\T38A\axis.cfg");
            WritePrivateProfileString("YAW", "Response", rudrc.ToString("F5"), @"Configurations\T38A\axis.cfg");
            // Writes points 1..10 under keys "55" to "100"; the fixed end points 0 and 100 are not
            // stored.
            for (int i = 1; i < 11; i++)
            {
                string index = (50 + i * 5).ToString();
                WritePrivateProfileString("THROTTLE", index, throttlecalib[i].ToString("F5"), @"Configurations\T38A\axis.cfg");
            }

            for (int i = 0; i < AMS.InputMappingSystem2.Joysticks.Count; i++)
            {
                string name = AMS.InputMappingSystem2.Joysticks[i].Js.Information.InstanceGuid.ToString();
                // Deleting first means OpenOrCreate starts from an empty file, so no bytes from a
                // longer old file survive.
                if (File.Exists(@"Configurations\T38A\" + name + ".mlvz"))
                {
                    File.Delete(@"Configurations\T38A\" + name + ".mlvz");
                }
                BinaryWriter file = new BinaryWriter(File.Open(@"Configurations\T38A\" + name + ".mlvz", FileMode.OpenOrCreate));
                int numev = 0;

                // Placeholder for the record count, which is not known until the loop ends. It is
                // 4 bytes, the same size as the int32 count written over it later.
                file.Write(0xffffffff);
                Guid guid = AMS.InputMappingSystem2.Joysticks[i].Js.Information.InstanceGuid;
                for (int j = 0; j < BUTTONCOUNT; j++)
                {
                    if ((amsj[j].HasEvent()) && amsj[j].GetGuid() == guid)
                    {
                        // Slots are stored 1-based; LoadJY subtracts 1.
                        short id = (short)(j + 1);
                        file.Write(id);
                        // GetPOVID returns -1 for a plain button binding; the bool written next
                        // tells LoadJY which kind of record this is.
                        short idi = (short)amsj[j].GetPOVID();
                        short idi2 = -1;
                        file.Write(idi > -1);
                        file.Write(false);
                        // For buttons, hid becomes the button index plus one, and hid2 stays -1
                        // unless the slot is a two-button binding.
                        if (idi == -1)
                        {
                            idi = (short)(amsj[j].GetButtonID() + 1);
                            if (amsj[j].multi_b)
                                idi2 = (short)(amsj[j].GetButton2ID() + 1);
                        }
                        file.Write(idi);
                        file.Write(idi2);
                        file.Write(amsj[j].brmod ? (byte)0 : (byte)0xff);//1 onpress, 0 onrelease
                        file.Write((byte)0);
                        file.Write((byte)0);
                        file.Write((byte)0);
                        // POV direction data; LoadJY reads it back as a uint32.
                        file.Write(amsj[j].GetData());
                        // HW_SBRAKE_T is forced to toggle in memory as well as in the file,
                        // matching what LoadJY does on read.
                        if (j == EnumToInt(HWEVENTS.HW_SBRAKE_T))
                            amsj[j].bmod = true;
                        file.Write(amsj[j].bmod); //toggle
                        file.Write(amsj[j].cmod); //ctrl mod
                        file.Write(amsj[j].amod); //alt mod
                        file.Write(amsj[j].smod); //shift mod
                        // Axis id, axis invert and padding are written as zero/false; LoadJY reads
                        // them into fields it does not apply to the mapping.
                        file.Write((short)0);
                        file.Write(false);
                        file.Write(false);
                        numev++;
                    }
                }
                file.Close();
                file.Dispose();
                // Reopening with OpenOrCreate keeps the file's length and writes the count over
                // the first 4 bytes, replacing the placeholder. Files with no records are deleted,
                // so LoadJY's catch can apply a template later.
                if (numev > 0)
                {
                    file = new BinaryWriter(File.Open(@"Configurations\T38A\" + name + ".mlvz", FileMode.OpenOrCreate));
                    file.Write(numev);
                    file.Close();
                    file.Dispose();
                }
                else
                {
                    File.Delete(@"Configurations\T38A\" + name + ".mlvz");
                }
            }
        }
        /// <summary>
        /// Applies an extracted control export. axis.cfg replaces the live one, and each attached
        /// joystick whose instance name matches an exported file gets that file copied to its
        /// GUID-named binding file. LoadJY then runs if anything was copied.
        /// </summary>
        public void ImpJY()
        {
            string dir2 = @"Configurations\T38A\ControlConfig";
            if (!Directory.Exists(dir2))
            {
                Directory.CreateDirectory(dir2);
            }
            thrtax.Clear();
            if (File.Exists(@"Configurations\T38A\ControlConfig\axis.cfg"))
            {
                if (File.Exists(@"Configurations\T38A\axis.cfg"))
                    File.Delete(@"Configurations\T38A\axis.cfg");
                File.Copy(@"Configurations\T38A\ControlConfig\axis.cfg", @"Configurations\T38A\axis.cfg");
            }
            for (int i = 0; i < AMS.InputMappingSystem2.Joysticks.Count; i++)
            {
                // Exported files are keyed by instance name because GUIDs differ between machines;
                // this maps each one back to the GUID of an attached device with that name.
                if (File.Exists(@"Configurations\T38A\ControlConfig\" + AMS.InputMappingSystem2.Joysticks[i].Js.Information.InstanceName + ".mlvz"))
                {
                    if (File.Exists(@"Configurations\T38A\" + AMS.InputMappingSystem2.Joysticks[i].Js.Information.InstanceGuid.ToString() + ".mlvz"))
                    {
                        File.Delete(@"Configurations\T38A\" + AMS.InputMappingSystem2.Joysticks[i].Js.Information.InstanceGuid.ToString() + ".mlvz");
                    }
                    File.Copy(@"Configurations\T38A\ControlConfig\" + AMS.InputMappingSystem2.Joysticks[i].Js.Information.InstanceName + ".mlvz",
                        @"Configurations\T38A\" + AMS.InputMappingSystem2.Joysticks[i].Js.Information.InstanceGuid.ToString() + ".mlvz");
                    importedcontrols = true;
                }
            }
            // Reloading here makes the imported bindings visible at once; the flag is cleared so a
            // later read_settings does not reload again.
            if (importedcontrols)
            {
                LoadJY();
                importedcontrols = false;
            }
        }

        /// <summary>
        /// Writes the same data as SaveJY into the ControlConfig folder for export. Binding files
        /// are named by device instance name instead of GUID so ImpJY can match them on another
        /// setup.
        /// </summary>
        public void ExpJY()
        {
            string dir2 = @"Configurations\T38A\ControlConfig";
            if (!Directory.Exists(dir2))
            {
                Directory.CreateDirectory(dir2);
            }
            // The values are the ones in memory, the same ones SaveJY has just written for the
            // live axis.cfg.
            WritePrivateProfileString("PITCH", "Null", elevnull.ToString("F5"), @"Configurations\T38A\ControlConfig\axis.cfg");
            WritePrivateProfileString("PITCH", "Response", elevrc.ToString("F5"), @"Configurations\T38A\ControlConfig\axis.cfg");
            WritePrivateProfileString("ROLL", "Null", ailnull.ToString("F5"), @"Configurations\T38A\ControlConfig\axis.cfg");
            WritePrivateProfileString("ROLL", "Response", ailrc.ToString("F5"), @"Configurations\T38A\ControlConfig\axis.cfg");
            WritePrivateProfileString("YAW", "Null", rudnull.ToString("F5"), @"Configurations\T38A\ControlConfig\axis.cfg");
            WritePrivateProfileString("YAW", "Response", rudrc.ToString("F5"), @"Configurations\T38A\ControlConfig\axis.cfg");
            for (int i = 1; i < 11; i++)
            {
                string index = (50 + i * 5).ToString();
                WritePrivateProfileString("THROTTLE", index, throttlecalib[i].ToString("F5"), @"Configurations\T38A\ControlConfig\axis.cfg");
            }

            for (int i = 0; i < AMS.InputMappingSystem2.Joysticks.Count; i++)
            {
                string name = AMS.InputMappingSystem2.Joysticks[i].Js.Information.InstanceName.ToString();
                if (File.Exists(@"Configurations\T38A\ControlConfig\" + name + ".mlvz"))
                {
                    File.Delete(@"Configurations\T38A\ControlConfig\" + name + ".mlvz");
                }
                BinaryWriter file = new BinaryWriter(File.Open(@"Configurations\T38A\ControlConfig\" + name + ".mlvz", FileMode.OpenOrCreate));
                int numev = 0;

                // Same placeholder-then-count scheme as SaveJY, so LoadJY can read an imported
                // file once ImpJY renames it.
                file.Write(0xffffffff);
                Guid guid = AMS.InputMappingSystem2.Joysticks[i].Js.Information.InstanceGuid;
                for (int j = 0; j < BUTTONCOUNT; j++)
                {
                    if ((amsj[j].HasEvent()) && amsj[j].GetGuid() == guid)
                    {
                        short id = (short)(j + 1);
                        file.Write(id);
                        short idi = (short)amsj[j].GetPOVID();
                        short idi2 = -1;
                        file.Write(idi > -1);
                        file.Write(false);
                        if (idi == -1)
                        {
                            idi = (short)(amsj[j].GetButtonID() + 1);
                            if (amsj[j].multi_b)
                                idi2 = (short)(amsj[j].GetButton2ID() + 1);
                        }
                        file.Write(idi);
                        file.Write(idi2);
                        file.Write(amsj[j].brmod ? (byte)0 : (byte)0xff);//1 onpress, 0 onrelease
                        file.Write((byte)0);
                        file.Write((byte)0);
                        file.Write((byte)0);
                        file.Write(amsj[j].GetData());
                        if (j == EnumToInt(HWEVENTS.HW_SBRAKE_T))
                            amsj[j].bmod = true;
                        file.Write(amsj[j].bmod); //toggle
                        file.Write(amsj[j].cmod); //ctrl mod
                        file.Write(amsj[j].amod); //alt mod
                        file.Write(amsj[j].smod); //shift mod
                        file.Write((short)0);
                        file.Write(false);
                        file.Write(false);
                        numev++;
                    }
                }
                file.Close();
                file.Dispose();
                if (numev > 0)
                {
                    file = new BinaryWriter(File.Open(@"Configurations\T38A\ControlConfig\" + name + ".mlvz", FileMode.OpenOrCreate));
                    file.Write(numev);
                    file.Close();
                    file.Dispose();
                }
                else
                {

                    File.Delete(@"Configurations\T38A\ControlConfig\" + name + ".mlvz");
                }
            }
        }

                /// <summary>
                /// Opens a control zip, extracts it into a freshly emptied ControlConfig folder,
                /// applies it with ImpJY, then deletes the folder.
                /// </summary>
                private void ImportControls(object sender, RoutedEventArgs e)
        {
                OpenFileDialog DialogBox = new OpenFileDialog();
                DialogBox.Filter = "Zip files (*.zip)|*.zip"; // Filter files by extension
                DialogBox.InitialDirectory = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                DialogBox.FileName = "ControlConfig.zip";

                Nullable<bool> result = DialogBox.ShowDialog();

                if (result == true)
                {
                    // Emptied first because ExtractToDirectory throws on files that already exist.
                    string dir = @"Configurations\T38A\ControlConfig";
                    if (Directory.Exists(dir))
                        Directory.Delete(dir, true);
                    Directory.CreateDirectory(dir);
                    ZipFile.ExtractToDirectory(DialogBox.FileName, dir);
                    ImpJY();
                    Directory.Delete(dir, true);
                }
            
        }

        /// <summary>
        /// Saves the live bindings, writes the export copies into ControlConfig, zips that folder
        /// to the chosen file and removes the folder.
        /// </summary>
        private void ExportControls(object sender, RoutedEventArgs e)
        {
            SaveFileDialog DialogBox = new SaveFileDialog();
            DialogBox.Filter = "Zip files (*.zip)|*.zip"; // Filter files by extension
            DialogBox.InitialDirectory = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            DialogBox.FileName = "ControlConfig.zip";

            Nullable<bool> result = DialogBox.ShowDialog();
            if (result == true)
            {
                // SaveJY runs before ExpJY so the forced toggle flag on HW_SBRAKE_T and the live
                // files agree with the export.
                SaveJY();
                ExpJY();
                // CreateFromDirectory throws if the target zip exists, so an existing file is
                // removed first.
                if (File.Exists(DialogBox.FileName))
                    File.Delete(DialogBox.FileName);
                ZipFile.CreateFromDirectory(@"Configurations\T38A\ControlConfig", DialogBox.FileName);
                Directory.Delete(@"Configurations\T38A\ControlConfig", true);
            }
        }
        #endregion
        #region FlightControls
        /// <summary>
        /// Appends to ailax, elevax, rudax and thrtax every axis that a detected simulator's
        /// Standard.xml binds to device jg, so UpdateAxis can recognise that device's axis events
        /// during calibration.
        /// </summary>
        public void LoadFltCtrls(System.Guid jg, string devname)
        {
            StreamWriter debug = null;
            try
            {
                // Appends to a debug log in the configuration folder; it is closed in the success
                // path, the catch and the finally.
                debug = new StreamWriter(@"Configurations\T38A\Debug.txt", true);

                if (debug != null)
                    debug.WriteLine("Loading Flight Controls");
                // If FSVersion has not run, the message shows and the foreach below throws
                // NullReferenceException, which the catch at the end handles by closing the log.
                if (simsinstalled == null)
                {
                    MessageBox.Show("No Sims Installed", "Error", MessageBoxButton.OK);
                }
                foreach (string sim in simsinstalled)
                {
                    // Each tag maps to its simulator's Standard.xml under the user's roaming
                    // application data folder; missing files are skipped.
                    string file = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

                    if (sim == "FSXA") file += @"\Microsoft\FSX\Controls\Standard.xml";
                    if (sim == "FSXSE") file += @"\Microsoft\FSX-SE\Controls\Standard.xml";
                    if (sim == "P3D3") file += @"\Lockheed Martin\Prepar3D v3\Controls\Standard.xml";
                    if (sim == "P3D4") file += @"\Lockheed Martin\Prepar3D v4\Controls\Standard.xml";
                    if (sim == "P3D5") file += @"\Lockheed Martin\Prepar3D v5\Controls\Standard.xml";
                    if (File.Exists(file))
                    {
                        XmlDocument doc = new XmlDocument();
                        // A null resolver stops the XML loader from fetching external DTDs or
                        // entities.
                        doc.XmlResolver = null;
                        doc.Load(file);

                        // Each SimControls.Map element is a control map. Its Name is matched
                        // against the upper-case device GUID, and maps whose names contain SLEW,
                        // OBSERVE, SIMDIRECTOR or CINEMATOGRAPHER are skipped.
                        foreach (XmlNode xnode in doc.DocumentElement.SelectNodes("SimControls.Map"))
                        {

                            string man = xnode.SelectSingleNode("Name").InnerText;
                            string teststr = jg.ToString().ToUpper();
                            if ((man.Contains(teststr)) && (!man.Contains("SLEW")) && (!man.Contains("OBSERVE")) && (!man.Contains("SIMDIRECTOR")) && (!man.Contains("CINEMATOGRAPHER")))
                            {

                                foreach (XmlNode node in xnode.ChildNodes)
                                {
                                    if (node.Name == "Axis")
                                    {
                                        string evn = node.SelectSingleNode("AxEvent").InnerText;
                                        // Each event kind has its own try, so a bad AxName or
                                        // AxScale in one axis shows a message and the rest of the
                                        // file is still read.
                                        try
                                        {
                                            if (evn == "AXIS_AILERONS_SET")
                                            {
                                                FLTCTRLS flt = new FLTCTRLS();
                                                flt.axname = node.SelectSingleNode("AxName").InnerText;
                                                flt.jg = jg;
                                                // A negative AxScale means not inverted for ailerons
                                                // and rudder. Elevator and throttle use the opposite
                                                // sense, and UpdateAxis applies the flag to each
                                                // list the same way.
                                                if (Convert.ToInt32(node.SelectSingleNode("AxScale").InnerText) < 0)
                                                {
                                                    flt.axinv = false;
                                                }
                                                else
                                                {
                                                    flt.axinv = true;
                                                }
                                                ailax.Add(flt);
                                            }
                                        }
                                        catch (Exception b)
                                        {
                                            MessageBox.Show(b.ToString() + "\nAileron Axis error", "Error", MessageBoxButton.OK);
                                        }
                                        try
                                        {
                                            if (evn == "AXIS_ELEVATOR_SET")
                                            {
                                                FLTCTRLS flt = new FLTCTRLS();
                                                flt.axname = node.SelectSingleNode("AxName").InnerText;
                                                flt.jg = jg;
                                                if (Convert.ToInt32(node.SelectSingleNode("AxScale").InnerText) < 0)
                                                {
                                                    flt.axinv = true;
                                                }
                                                else
                                                {
                                                    flt.axinv = false;
                                                }
                                                elevax.Add(flt);
                                            }
                                        }
                                        catch (Exception b)
                                        {
                                            MessageBox.Show(b.ToString() + "\nElevator Axis error", "Error", MessageBoxButton.OK);
                                        }
                                        try
                                        {
                                            if (evn == "AXIS_RUDDER_SET")
                                            {
                                                FLTCTRLS flt = new FLTCTRLS();
                                                flt.axname = node.SelectSingleNode("AxName").InnerText;
                                                flt.jg = jg;
                                                if (Convert.ToInt32(node.SelectSingleNode("AxScale").InnerText) < 0)
                                                {
                                                    flt.axinv = false;
                                                }
                                                else
                                                {
                                                    flt.axinv = true;
                                                }
                                                rudax.Add(flt);
                                            }
                                        }
                                        catch (Exception b)
                                        {
                                            MessageBox.Show(b.ToString() + "\nRudder Axis error", "Error", MessageBoxButton.OK);
                                        }
                                        try
                                        {
                                            // Both the engine-1 and the combined throttle events
                                            // count as throttle axes.
                                            if ((evn == "AXIS_THROTTLE1_SET") || (evn == "AXIS_THROTTLE_SET"))
                                            {
                                                FLTCTRLS flt = new FLTCTRLS();
                                                flt.axname = node.SelectSingleNode("AxName").InnerText;
                                                flt.jg = jg;
                                                if (Convert.ToInt32(node.SelectSingleNode("AxScale").InnerText) < 0)
                                                {
                                                    flt.axinv = true;
                                                }
                                                else
                                                {
                                                    flt.axinv = false;
                                                }
                                                thrtax.Add(flt);
                                            }
                                        }
                                        catch (Exception b)
                                        {
                                            MessageBox.Show(b.ToString() + "\nThrottle Axis error", "Error", MessageBoxButton.OK);
                                        }
                                    }

                                }
                            }
                        }
                    }
                }
                if (debug != null)
                {
                    debug.Close();
                    debug.Dispose();
                }
            }
            catch (NullReferenceException)
            {
                // Catches the NullReferenceException from a null simsinstalled or a missing Name
                // or AxEvent element. The method then ends with whatever axes were already added.
                if (debug != null)
                {
                    debug.Close();
                    debug.Dispose();
                }
            }
            finally
            {
                if (debug != null)
                {
                    debug.Close();
                }
            }

        }
        /// <summary>
        /// Converts an HWEVENTS member to its integer value through the enum's underlying type;
        /// HW_SBRAKE_T gives 8.
        /// </summary>
        private int EnumToInt(HWEVENTS ev)
        {
            var upt = System.Enum.GetUnderlyingType(ev.GetType());

            return Convert.ToInt32(Convert.ChangeType(ev, upt));
        }
        #endregion
        #region ModuleEvents

        /// <summary>
        /// Shows one tab's panel and disables that tab's button, so the active tab cannot be
        /// clicked again.
        /// </summary>
        private void SetTab(Tabs tab)
        {
            btn_tab_general.IsEnabled = !(tab == Tabs.General);
            btn_tab_mu.IsEnabled = !(tab == Tabs.Radios);
            btn_tab_ctrls.IsEnabled = !(tab == Tabs.Controls);
            btn_tab_sounds.IsEnabled = !(tab == Tabs.Sounds);

            stk_content_general.Visibility = (tab == Tabs.General) ? Visibility.Visible : Visibility.Collapsed;

            stk_content_mu.Visibility = (tab == Tabs.Radios) ? Visibility.Visible : Visibility.Collapsed;

            stk_content_ctrls.Visibility = (tab == Tabs.Controls) ? Visibility.Visible : Visibility.Collapsed;

            stk_content_sounds.Visibility = (tab == Tabs.Sounds) ? Visibility.Visible : Visibility.Collapsed;
        }
        /// <summary>
        /// Shows the COM or NAV radio grid inside the radios tab.
        /// </summary>
        private void SetMUGroup(MUGroup group)
        {
            grd_mu_comtcas.Visibility = (group == MUGroup.COMRadios) ? Visibility.Visible : Visibility.Collapsed;
            grd_mu_navradio.Visibility = (group == MUGroup.NAVRadios) ? Visibility.Visible : Visibility.Collapsed;
        }

        private void cmi_mu_select(object sender, SelectionChangedEventArgs e)

        {
            int thisgroup = cmb_mu_group.SelectedIndex;

            switch (thisgroup)
            {
                case 0:
                    SetMUGroup(MUGroup.COMRadios);
                    break;
                case 1:
                    SetMUGroup(MUGroup.NAVRadios);
                    break;

            }
        }

        private void cmi_ctrls_select(object sender, SelectionChangedEventArgs e)
        {
            int thisgroup = cmb_ctrls_group.SelectedIndex;
            // Selection changes raised during construction are ignored until initcomplete is set.
            if (initcomplete)
            {
                switch (thisgroup)
                {
                    case 0:
                        SetControlsGroup(ControlsGroup.StickThrottle);
                        break;
                    case 1:
                        SetControlsGroup(ControlsGroup.Misc);
                        break;

                }
            }
        }

        private void SetControlsGroup(ControlsGroup group)
        {
            grd_controls_flight.Visibility = (group == ControlsGroup.StickThrottle) ? Visibility.Visible : Visibility.Collapsed;
            grd_controls_misc.Visibility = (group == ControlsGroup.Misc) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Fades the content grid from transparent to opaque over 0.1 seconds after a tab switch.
        /// </summary>
        private void TabAnimation()
        {
            double Duration = 0.1;
            DoubleAnimation da = new DoubleAnimation()
            {
                From = 0,
                To = 1,
                Duration = TimeSpan.FromSeconds(Duration)
            };
            Storyboard.SetTarget(da, grd_content);
            Storyboard.SetTargetProperty(da, new PropertyPath(UIElement.OpacityProperty));
            Storyboard s = new Storyboard
            {
                Children = { da }
            };
            s.Begin();
        }
        private void btn_tab_general_Click(object sender, RoutedEventArgs e)
        {
            SetTab(Tabs.General);
            TabAnimation();
        }
        private void btn_tab_mu_Click(object sender, RoutedEventArgs e)
        {
            SetTab(Tabs.Radios);
            TabAnimation();
        }

        private void btn_tab_ctrls_Click(object sender, RoutedEventArgs e)
        {
            SetTab(Tabs.Controls);
            TabAnimation();
        }

        private void btn_tab_sound_Click(object sender, RoutedEventArgs e)
        {
            SetTab(Tabs.Sounds);
            TabAnimation();
        }
        

        /// <summary>
        /// Saves every settings area in order. The first exception stops the remaining saves and
        /// shows a message, so files earlier in the order may be updated while later ones are not.
        /// </summary>
        private bool write_settings()
        {
            try
            {
                SaveGeneral();
                SaveSND();
                SaveDTM();
                SaveKB();
                SaveJY();
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show("There was an error saving the settings file.\r\n\r\nException text:\r\n" + ex.ToString(), "I/O Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }
        /// <summary>
        /// Binds the named XAML buttons to slot indices: j0 is slot 0 (HW_TRIGGER1) through j28
        /// (HW_CLIST). amsjb must already have BUTTONCOUNT entries.
        /// </summary>
        public void GetAMSJButtons()
        {
            amsjb[0] = j0;
            amsjb[1] = j1;
            amsjb[2] = j2;
            amsjb[3] = j3;
            amsjb[4] = j4;
            amsjb[5] = j5;
            amsjb[6] = j6;
            amsjb[7] = j7;
            amsjb[8] = j8;
            amsjb[9] = j9;
            amsjb[10] = j10;
            amsjb[11] = j11;
            amsjb[12] = j12;
            amsjb[13] = j13;
            amsjb[14] = j14;
            amsjb[15] = j15;
            amsjb[16] = j16;
            amsjb[17] = j17;
            amsjb[18] = j18;
            amsjb[19] = j19;
            amsjb[20] = j20;
            amsjb[21] = j21;
            amsjb[22] = j22;
            amsjb[23] = j23;
            amsjb[24] = j24;
            amsjb[25] = j25;
            amsjb[26] = j26;
            amsjb[27] = j27;
            amsjb[28] = j28;
        }
        /// <summary>
        /// Keyboard counterpart of GetAMSJButtons: k0 through k28 map to the same slot indices.
        /// </summary>
        public void GetAMSKButtons()
        {
            amskb[0] = k0;
            amskb[1] = k1;
            amskb[2] = k2;
            amskb[3] = k3;
            amskb[4] = k4;
            amskb[5] = k5;
            amskb[6] = k6;
            amskb[7] = k7;
            amskb[8] = k8;
            amskb[9] = k9;
            amskb[10] = k10;
            amskb[11] = k11;
            amskb[12] = k12;
            amskb[13] = k13;
            amskb[14] = k14;
            amskb[15] = k15;
            amskb[16] = k16;
            amskb[17] = k17;
            amskb[18] = k18;
            amskb[19] = k19;
            amskb[20] = k20;
            amskb[21] = k21;
            amskb[22] = k22;
            amskb[23] = k23;
            amskb[24] = k24;
            amskb[25] = k25;
            amskb[26] = k26;
            amskb[27] = k27;
            amskb[28] = k28;
        }

        /// <summary>
        /// Builds all per-slot state and then loads every settings file. It must run after
        /// BUTTONCOUNT is set and after FSVersion has filled simsinstalled.
        /// </summary>
        private bool read_settings()
        {
            // These controls, and the mouse-click (slot 23) and checklist (slot 28) binding
            // buttons, are hidden on this page, though their slots still exist and load.
            cbRTDisable.Visibility = System.Windows.Visibility.Hidden;
            tbmclick.Visibility = System.Windows.Visibility.Hidden;
            j23.Visibility = System.Windows.Visibility.Hidden;
            k23.Visibility = System.Windows.Visibility.Hidden;
            tbclist.Visibility = System.Windows.Visibility.Hidden;
            j28.Visibility = System.Windows.Visibility.Hidden;
            k28.Visibility = System.Windows.Visibility.Hidden;
            cbFBDisable.Visibility = System.Windows.Visibility.Hidden;


            // Fresh arrays every activation, so bindings from an earlier activation do not carry
            // over.
            amsk = new KeyButtonMappingInstance2[BUTTONCOUNT];
            amsj = new KeyButtonMappingInstance2[BUTTONCOUNT];
            amsjb = new Button[BUTTONCOUNT];
            amskb= new Button[BUTTONCOUNT];
            ailax = new List<FLTCTRLS>();
            elevax = new List<FLTCTRLS>();
            rudax = new List<FLTCTRLS>();
            thrtax = new List<FLTCTRLS>();

            for (int i = 0; i < BUTTONCOUNT; i++)
            {
                amsk[i] = new KeyButtonMappingInstance2();
                amsj[i] = new KeyButtonMappingInstance2();
            }
            oamsk = new KeyButtonMappingInstance2();
            oamsj = new KeyButtonMappingInstance2();

            GetAMSJButtons();
            GetAMSKButtons();

            // The end points 0 and 100 are fixed here and never read from or written to axis.cfg.
            throttlecalib = new double[12];
            throttlecalib_t = new double[12];
            throttlecalib[0] = 0;
            throttlecalib_t[0] = 0;
            throttlecalib[11] = 100;
            throttlecalib_t[11] = 100;
            thrtcalibindex = 1;

                // Allocated before LoadDTM, because LoadCOM writes into it.
                uhfchan = new int[20];

            
            

            // The load order follows dependencies: LoadJY needs the keyboard and joystick slots
            // above and the sim list from FSVersion.
            LoadGeneral();
            LoadSND();
            LoadDTM();
            LoadKB();
            LoadJY();
            // The second pass parses template files copied during the first; it runs only when a
            // copy happened.
            if (importedcontrols)
            {
                LoadJY();
            }

            // A height of 0 is the closed state that the key and joystick handlers test; the
            // controls stay visible.
            grd_assign_overlay.Height = 0;
            grd_assign_overlay.Visibility = Visibility.Visible;
            grd_assign_overlay_fs.Height = 0;
            grd_assign_overlay_fs.Visibility = Visibility.Visible;

            return true;
        }

        /// <summary>
        /// While either assignment overlay is open, this swallows key presses and records them into
        /// the scratch keyboard mapping. Otherwise keys pass through untouched.
        /// </summary>
        private void ContentGrid_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (grd_assign_overlay.Height != 0 || grd_assign_overlay_fs.Height != 0)
            {
                e.Handled = true;
                var key = e.Key;
                // Keys pressed with Alt arrive as Key.System with the real key in SystemKey.
                if (key == System.Windows.Input.Key.System)
                {
                    key = e.SystemKey;
                }
                if (add_key(key))
                {
                    // The first accepted key replaces the placeholder text; later keys are
                    // appended after a "+", for example "CTRL+F".
                    if ((txt_assignment.Text == "[ENTER KEY COMBO/PRESS JOYSTICK BUTTON]") || (txt_assignment.Text == "[MOVE JOYSTICK AXIS]"))
                        txt_assignment.Text = "";
                    else
                        txt_assignment.Text += "+";
                    txt_assignment.Text += AMS.InputMappingSystem2.ConvertVKeyToHumanReadableKey(AMS.InputMappingSystem2.KeyToStringMap[key]);
                    btn_assign_save.IsEnabled = true;
                }
            }
            else
            {
                e.Handled = false;
            }
        }
        /// <summary>
        /// Axis input from the input system. It captures axes for an assignment when axismode is
        /// set, or else feeds the calibration display when the calibration overlay is open.
        /// </summary>
        private void JoystickAxisEvent(int JoystickIndex, string Axis, int State)
        {
            if (this.CheckAccess())
            {

                // add_joystick_axis decides whether the axis is taken for the binding being
                // edited.
                if (grd_assign_overlay.Height != 0 && axismode)
                {
                    if (add_joystick_axis(JoystickIndex, Axis, State))
                    {

                        txt_assignment.Text = add_axis_string();
                        btn_assign_save.IsEnabled = true;
                    }
                }
                else if (grd_assign_overlay_fs.Height != 0)
                {
                    UpdateAxis(JoystickIndex, Axis, State);
                }
            }
            else
            {
                // When called off the UI thread, the handler re-invokes itself synchronously on
                // the dispatcher, because it touches WPF controls.
                del_void_int_string_int d = new del_void_int_string_int(JoystickAxisEvent);
                object[] o = { JoystickIndex, Axis, State };
                this.Dispatcher.Invoke(d, System.Windows.Threading.DispatcherPriority.Normal, o);
            }
        }

        /// <summary>
        /// Button input from the input system; it feeds the assignment overlay with the pressed
        /// button.
        /// </summary>
        private void JoystickButtonEvent(int JoystickIndex, int ButtonIndex, int Pressed)
        {
            // Releases (Pressed 0) are ignored, so only the press is captured.
            if (Pressed == 0)
                return;
            if (this.CheckAccess())
            {
                // The binding is recorded only when an overlay is open and not waiting for an
                // axis; add_joystick_event may ask about and clear a conflicting slot.
                if ((grd_assign_overlay.Height != 0 || grd_assign_overlay_fs.Height != 0) && !axismode && add_joystick_event(JoystickIndex, ButtonIndex, Pressed, false))
                {

                    txt_assignment.Text = add_event_string();
                    btn_assign_save.IsEnabled = true;
                }
            }
            else
            {
                AMS.InputMappingSystem2.void_int_int_int d = new AMS.InputMappingSystem2.void_int_int_int(JoystickButtonEvent);
                object[] o = { JoystickIndex, ButtonIndex, Pressed };
                this.Dispatcher.Invoke(d, System.Windows.Threading.DispatcherPriority.Normal, o);
            }
        }

        /// <summary>
        /// POV input, handled the same way as buttons, with the hat direction as the event data.
        /// </summary>
        private void JoystickPOVEvent(int JoystickIndex, int POVid, int Data)
        {
            // Data -1 is ignored, so only a direction is captured.
            if (Data == -1)
                return;
            if (this.CheckAccess())
            {
                if ((grd_assign_overlay.Height != 0 || grd_assign_overlay_fs.Height != 0) && !axismode && add_joystick_event(JoystickIndex, POVid, Data, true))
                {
                    txt_assignment.Text = add_event_string();
                    btn_assign_save.IsEnabled = true;
                }
            }
            else
            {
                AMS.InputMappingSystem2.void_int_int_int d = new AMS.InputMappingSystem2.void_int_int_int(JoystickPOVEvent);
                object[] o = { JoystickIndex, POVid, Data };
                this.Dispatcher.Invoke(d, System.Windows.Threading.DispatcherPriority.Normal, o);
            }
        }
        private bool add_joystick_axis(int JSID, string AN, int state)
        {
            return false;
        }
        private string add_axis_string()
        {
            return "";
        }



        /// <summary>
        /// Adds a key to the scratch keyboard mapping after the duplicate check. Passing
        /// ctrlid-3000 keeps the slot being edited from counting as its own duplicate.
        /// </summary>
        private bool add_key(System.Windows.Input.Key key)
        {
            if (!check_key_duplicate(key, ctrlid - 3000))
                return false;
            return (oamsk.AddKey(key));
        }
        /// <summary>
        /// Adds a button or POV event to the scratch joystick mapping after the matching duplicate
        /// check. It returns false when the user refuses to reassign or the mapping rejects the
        /// event.
        /// </summary>
        private bool add_joystick_event(int JSID, int IID, int data, bool pov)
        {
            if (pov)
            {
                if (!check_pov_duplicate(JSID, IID, data, ctrlid))
                    return false;
            }
            else
            {
                if (!check_button_duplicate(JSID, IID, data, ctrlid))
                    return false;
            }

            // Buttons pass -1 as the POV index; POVs pass -1 as the button and IID as the POV
            // index. The names shown come from the device's button or POV descriptor.
            var joydsc = AMS.InputMappingSystem2.Joysticks[JSID];
            return (oamsj.AddEvent(joydsc.Js.Information.InstanceGuid, pov ? -1 : IID, pov ? IID : -1, joydsc.Js.Information.InstanceName, pov ? joydsc.POVs[IID].Name : joydsc.Buttons[IID].Name, data)); //pass the index portion of HID and not the hid itself
        }

        /// <summary>
        /// Looks for another keyboard slot already bound to this key. The comparison is against the
        /// slot's whole readable string, so only a slot bound to exactly this single key matches,
        /// not a combination that contains it.
        /// </summary>
        private bool check_key_duplicate(System.Windows.Input.Key key, int id)
        {
            string HREK = AMS.InputMappingSystem2.ConvertVKeyToHumanReadableKey(AMS.InputMappingSystem2.KeyToStringMap[key]);

            for (short i = 0; i < BUTTONCOUNT; i++)
            {
                if ((amsk[i].GenerateHumanReadableString() == HREK) && (i != id))
                {
                    // The first conflicting slot decides the result: Yes clears that slot and
                    // accepts the key, No rejects it.
                    if (MessageBox.Show("Do you want to reassign?", "Duplicate Control", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        amsk[i].Clear();
                        amskb[i].Content = "UNMAPPED";
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// A POV conflict needs the same device, POV index, direction and the same Ctrl/Alt/Shift
        /// flags as those checked in the overlay; different modifiers let the same hat direction
        /// serve two slots.
        /// </summary>
        private bool check_pov_duplicate(int JSID, int IID, int data, int id)
        {           
            Guid jguid = AMS.InputMappingSystem2.Joysticks[JSID].Js.Information.InstanceGuid;
            for (short i = 0; i < BUTTONCOUNT; i++)
            {
                if (i != id)
                {
                    if (amsj[i].GetGuid() == jguid)
                    {
                        if (amsj[i].GetPOVID() == IID)
                        {
                            if (amsj[i].GetData() == data)
                            {
                                if (amsj[i].cmod == cbctrl_mod.IsChecked.Value)
                                {
                                    if (amsj[i].amod == cbalt_mod.IsChecked.Value)
                                    {
                                        if (amsj[i].smod == cbshift_mod.IsChecked.Value)
                                        {
                                            if (MessageBox.Show("Do you want to reassign?", "Duplicate Control", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                                            {
                                                amsj[i].Clear();
                                                amsjb[i].Content = "UNMAPPED";
                                                return true;
                                            }
                                            else
                                            {
                                                return false;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Same check as the overload above, but with the device GUID already known instead of a
        /// joystick index.
        /// </summary>
        private bool check_pov_duplicate(System.Guid jguid, int IID, int data, int id)
        {
            for (short i = 0; i < BUTTONCOUNT; i++)
            {
                if (i != id)
                {
                    if (amsj[i].GetGuid() == jguid)
                    {
                        if (amsj[i].GetPOVID() == IID)
                        {
                            if (amsj[i].GetData() == data)
                            {
                                if (amsj[i].cmod == cbctrl_mod.IsChecked.Value)
                                {
                                    if (amsj[i].amod == cbalt_mod.IsChecked.Value)
                                    {
                                        if (amsj[i].smod == cbshift_mod.IsChecked.Value)
                                        {
                                            if (MessageBox.Show("Do you want to reassign?", "Duplicate Control", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                                            {
                                                amsj[i].Clear();
                                                amsjb[i].Content = "UNMAPPED";
                                                return true;
                                            }
                                            else
                                            {
                                                return false;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// A button conflict is the same device and the same button as either of a slot's buttons,
        /// with matching on-release and modifier flags.
        /// </summary>
        private bool check_button_duplicate(int JSID, int IID, int data, int id)
        {
            Guid jguid = AMS.InputMappingSystem2.Joysticks[JSID].Js.Information.InstanceGuid;
            for (short i = 0; i < BUTTONCOUNT; i++)
            {
                if (i != id)
                {
                    if (amsj[i].GetGuid() == jguid)
                    {
                        if ((amsj[i].GetButtonID() == IID) || (amsj[i].GetButton2ID() == IID))
                        {
                            // Comparing the on-release flag lets one button be bound on press in
                            // one slot and on release in another.
                            if (amsj[i].brmod == cbon_release.IsChecked.Value)
                            {
                                if (amsj[i].cmod == cbctrl_mod.IsChecked.Value)
                                {
                                    if (amsj[i].amod == cbalt_mod.IsChecked.Value)
                                    {
                                        if (amsj[i].smod == cbshift_mod.IsChecked.Value)
                                        {
                                            if (MessageBox.Show("Do you want to reassign?", "Duplicate Control", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                                            {
                                                amsj[i].Clear();
                                                amsjb[i].Content = "UNMAPPED";
                                                return true;
                                            }
                                            else
                                            {
                                                return false;
                                            }

                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Same check as the overload above, taking the device GUID directly.
        /// </summary>
        private bool check_button_duplicate(System.Guid jguid, int IID, int data, int id)
        {
            for (short i = 0; i < BUTTONCOUNT; i++)
            {
                if (i != id)
                {
                    if (amsj[i].GetGuid() == jguid)
                    {
                        if ((amsj[i].GetButtonID() == IID) || (amsj[i].GetButton2ID() == IID))
                        {
                            if (amsj[i].brmod == cbon_release.IsChecked.Value)
                            {
                                if (amsj[i].cmod == cbctrl_mod.IsChecked.Value)
                                {
                                    if (amsj[i].amod == cbalt_mod.IsChecked.Value)
                                    {
                                        if (amsj[i].smod == cbshift_mod.IsChecked.Value)
                                        {
                                            if (MessageBox.Show("Do you want to reassign?", "Duplicate Control", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                                            {
                                                amsj[i].Clear();
                                                amsjb[i].Content = "UNMAPPED";
                                                return true;
                                            }
                                            else
                                            {
                                                return false;
                                            }

                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Text for the overlay: the scratch mapping's readable form, or an empty string when
        /// nothing is captured yet.
        /// </summary>
        private string add_event_string()
        {
            if (oamsj.HasEvent())
                return oamsj.GenerateHumanReadableString();
            return "";
        }

        /// <summary>
        /// The return value of write_settings is not used; failures are reported by its own message
        /// box.
        /// </summary>
        private void btn_save_Click(object sender, RoutedEventArgs e)
        {

            write_settings();
        }

        /// <summary>
        /// Resets the overlay to an empty binding. Saving after this stores the slot as UNMAPPED,
        /// so the save button is enabled when there was a binding to clear.
        /// </summary>
        private void btn_assign_clear_Click(object sender, RoutedEventArgs e)
        {
            if (txt_assignment.Text != "[ENTER KEY COMBO/PRESS JOYSTICK BUTTON]")
                btn_assign_save.IsEnabled = true;
            txt_assignment.Text = "[ENTER KEY COMBO/PRESS JOYSTICK BUTTON]";
            // Ids from BUTTONCOUNT up to 2999 are axis slots and get the axis prompt instead.
            if ((ctrlid >= BUTTONCOUNT) && (ctrlid < 3000))
            {
                txt_assignment.Text = "MOVE AN AXIS ON YOUR CONTROL";
            }

            cbctrl_mod.IsChecked = false;
            cbalt_mod.IsChecked = false;
            cbshift_mod.IsChecked = false;
            cbon_release.IsChecked = false;
            cbmulti_button.IsChecked = false;
            cbinvert_axis.IsChecked = false;

            oamsj.Clear();
            oamsk.Clear();
        }

        /// <summary>
        /// Closes the overlay and discards the scratch mappings; the slot's stored binding is left
        /// unchanged.
        /// </summary>
        private void btn_assign_cancel_Click(object sender, RoutedEventArgs e)
        {
            (grd_assignkey.Resources["AssignKeyHide"] as Storyboard).Begin();
            ctrlid = 0;
            cbctrl_mod.IsChecked = false;
            cbalt_mod.IsChecked = false;
            cbshift_mod.IsChecked = false;
            cbon_release.IsChecked = false;
            cbmulti_button.IsChecked = false;
            cbinvert_axis.IsChecked = false;
            oamsj.Clear();
            oamsk.Clear();
        }

        /// <summary>
        /// Commits the scratch mapping into the slot named by ctrlid and refreshes its button text.
        /// An empty scratch mapping clears the slot.
        /// </summary>
        private void btn_assign_save_Click(object sender, RoutedEventArgs e)
        {
            (grd_assignkey.Resources["AssignKeyHide"] as Storyboard).Begin();
            // Joystick slots are below BUTTONCOUNT. Ids from BUTTONCOUNT to 2999 fall through both
            // branches and change nothing.
            if (ctrlid < 3000)
            {
                if (ctrlid < BUTTONCOUNT)
                {
                    if (!oamsj.HasEvent())
                    {
                        amsjb[ctrlid].Content = "UNMAPPED";
                        amsj[ctrlid].Clear();
                    }
                    else
                    {
                        // The overlay checkboxes are copied after CopyJ, so they override whatever
                        // flags the scratch mapping carried.
                        amsj[ctrlid].CopyJ(oamsj);
                        amsj[ctrlid].bmod = (bool)cbtoggle.IsChecked;
                        amsj[ctrlid].brmod = (bool)cbon_release.IsChecked;
                        amsj[ctrlid].cmod = (bool)cbctrl_mod.IsChecked;
                        amsj[ctrlid].amod = (bool)cbalt_mod.IsChecked;
                        amsj[ctrlid].smod = (bool)cbshift_mod.IsChecked;
                        amsj[ctrlid].multi_b = (bool)cbmulti_button.IsChecked;
                        amsjb[ctrlid].Content = amsj[ctrlid].GenerateHumanReadableString();
                    }
                }
            }
            // Keyboard slot ids are stored offset by 3000; 3005, for example, is slot 5.
            if (ctrlid >= 3000)
            {
                if (!oamsk.HasKeys())
                {
                    amskb[ctrlid-3000].Content = "UNMAPPED";
                    amsk[ctrlid-3000].Clear();
                }
                else
                {
                    amsk[ctrlid-3000].CopyK(oamsk);
                    amskb[ctrlid-3000].Content = amsk[ctrlid-3000].GenerateHumanReadableString();
                }

            }
            // Everything is reset so the next overlay starts from unchecked modifiers and empty
            // scratch mappings.
            ctrlid = 0;
            cbctrl_mod.IsChecked = false;
            cbalt_mod.IsChecked = false;
            cbshift_mod.IsChecked = false;
            cbon_release.IsChecked = false;
            cbmulti_button.IsChecked = false;
            cbtoggle.IsChecked = false;
            cbinvert_axis.IsChecked = false;

            oamsj.Clear();
            oamsk.Clear();
        }

        /// <summary>
        /// Keeps the scratch mapping's two-button flag in step with the checkbox while input is
        /// being captured.
        /// </summary>
        private void SetMultiButton(object sender, RoutedEventArgs e)
        {
            oamsj.multi_b = (bool)cbmulti_button.IsChecked;
        }

        /// <summary>
        /// Shows the optional checkboxes that apply to a slot: toggle for a fixed set of switches,
        /// on-release for the engine idle and middle flaps slots, and multi-button for the middle
        /// flaps slot only. It then loads the slot's stored flags into them.
        /// </summary>
        private void LoadMods(int id)
        {
            if (id == EnumToInt(HWEVENTS.HW_NWS) || id == EnumToInt(HWEVENTS.HW_ENG1_IDLE) || id == EnumToInt(HWEVENTS.HW_ENG2_IDLE) || id == EnumToInt(HWEVENTS.HW_BATTERY) || id == EnumToInt(HWEVENTS.HW_LANDLT)
                ||id == EnumToInt(HWEVENTS.HW_MOUSECLICK) || id == EnumToInt(HWEVENTS.HW_MSTARM))
            {
                cbtoggle.Visibility = Visibility.Visible;
            }
            if (id == EnumToInt(HWEVENTS.HW_ENG1_IDLE) || id == EnumToInt(HWEVENTS.HW_ENG2_IDLE) || id == EnumToInt(HWEVENTS.HW_FLAPS60))
            {
                cbon_release.Visibility = Visibility.Visible;
            }
            if (id == EnumToInt(HWEVENTS.HW_FLAPS60))
            {
                cbmulti_button.Visibility = Visibility.Visible;
            }

            // Guards the amsj index, since only joystick slot ids reach this method.
            if (id < BUTTONCOUNT)
            {
                cbtoggle.IsChecked = amsj[id].bmod;
                cbon_release.IsChecked = amsj[id].brmod;
                cbctrl_mod.IsChecked = amsj[id].cmod;
                cbalt_mod.IsChecked = amsj[id].amod;
                cbshift_mod.IsChecked = amsj[id].smod;
                cbmulti_button.IsChecked = amsj[id].multi_b;
            }
        }
        /// <summary>
        /// Opens the assignment overlay for the slot whose id is in the clicked button's Tag. Ids
        /// of 3000 and above edit a keyboard slot; lower ids edit a joystick slot.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            axismode = false;
            // The Tag must be numeric text or Convert.ToInt16 throws; negative ids open nothing.
            Int16 id = Convert.ToInt16((sender as Button).Tag.ToString());
            if (id > -1)
            {

                txt_assignlabel.Text = "Assign a Key";
                txt_assigninfo.Text = "Key combinations do not require keys to be hit simultaneously. Click save when you are finished.";
                txt_assignment.Text = "[ENTER KEY COMBO/PRESS JOYSTICK BUTTON]";
                (grd_assignkey.Resources["AssignKeyShow"] as Storyboard).Begin();
                // Keyboard bindings have no modifier, toggle or release options, so all of these
                // checkboxes are hidden.
                if (id >= 3000)
                {
                    cbinvert_axis.Visibility = Visibility.Hidden;
                    cbon_release.Visibility = Visibility.Hidden;
                    cbmulti_button.Visibility = Visibility.Hidden;

                    cbalt_mod.Visibility = Visibility.Hidden;
                    cbctrl_mod.Visibility = Visibility.Hidden;
                    cbshift_mod.Visibility = Visibility.Hidden;

                    cbtoggle.Visibility = Visibility.Hidden;
                    // Preloading the existing binding into the scratch mapping means saving
                    // without new input keeps the binding instead of clearing it.
                    if (amsk[id - 3000].HasKeys())
                    {
                        txt_assignment.Text = amsk[id - 3000].GenerateHumanReadableString();
                        oamsk.CopyK(amsk[id - 3000]);
                    }
                }
                else
                {
                    cbinvert_axis.Visibility = Visibility.Hidden;
                    cbon_release.Visibility = Visibility.Hidden;
                    cbmulti_button.Visibility = Visibility.Hidden;

                    cbalt_mod.Visibility = Visibility.Visible;
                    cbctrl_mod.Visibility = Visibility.Visible;
                    cbshift_mod.Visibility = Visibility.Visible;


                    cbtoggle.Visibility = Visibility.Hidden;

                    // LoadMods runs after the defaults above so the slot-specific checkboxes it
                    // shows stay visible.
                    LoadMods(id);


                    if (amsj[id].HasEvent())
                    {
                        txt_assignment.Text = amsj[id].GenerateHumanReadableString();
                        oamsj.CopyJ(amsj[id]);
                    }
                }
                // Set last; until here the handlers would still act on the previous ctrlid if
                // input arrived.
                ctrlid = id;
            }
        }
        private void SetColdDark(object sender, RoutedEventArgs e)
        {
            bool rtf = (bool)rbn_general_defaultstate_coldanddark.IsChecked;
        }
        private void SetRTF(object sender, RoutedEventArgs e)
        {
            bool rtf = (bool)rbn_general_defaultstate_readytofly.IsChecked;
        }
        /// <summary>
        /// Keeps the channel frequency out of the band between 140 and 225 MHz and stores it into
        /// the current channel. A step down from 225.000 lands on 136.975, and a step up from
        /// 136.975 lands on 225.000.
        /// </summary>
        private void SetUHFFreq(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            int temp = UHFCHAN.Value.Value - 1;
            // Skipped while loading or switching channels, so only user edits reach uhfchan.
            if (comloadcomplete)
            {
                if (UHFFREQ.Value.Value < 225)
                {
                    if (UHFFREQ.Value.Value > 200)
                        UHFFREQ.Value = 136.975f;
                }
                if (UHFFREQ.Value.Value > 136.975)
                {
                    if (UHFFREQ.Value.Value < 140)
                        UHFFREQ.Value = 225;
                }
                // Stored in kHz, with the same 4-or-9 truncation bump as SaveCOM: 225.0249 becomes
                // 225024, then 225025.
                uhfchan[temp] = (int)(UHFFREQ.Value.Value * 1000);
                if ((uhfchan[temp] % 10 == 4) || (uhfchan[temp] % 10 == 9))
                    uhfchan[temp]++;
            }
        }
        /// <summary>
        /// Applies the same band jump as SetUHFFreq to the manual frequency; this value is not
        /// stored in uhfchan.
        /// </summary>
        private void SetUHFMFreq(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            if (comloadcomplete)
            {
                if (UHFMFREQ.Value.Value < 225)
                {
                    if (UHFMFREQ.Value.Value > 200)
                        UHFMFREQ.Value = 136.975f;
                }
                if (UHFMFREQ.Value.Value > 136.975)
                {
                    if (UHFMFREQ.Value.Value < 140)
                        UHFMFREQ.Value = 225;
                }
            }
        }
        /// <summary>
        /// Shows the selected channel's stored frequency. comloadcomplete is cleared around the
        /// update so SetUHFFreq does not write the displayed value back.
        /// </summary>
        private void SetUHFCHAN(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            comloadcomplete = false;
            int temp = UHFCHAN.Value.Value - 1;
            // Channel numbers are 1-based, so channel 1 reads uhfchan[0].
            if ((temp > -1) && (temp < 40))
                UHFFREQ.Value = uhfchan[temp] / 1000f;
            comloadcomplete = true;
        }
        /// <summary>
        /// Skips frequencies whose hundredths modulo 20 are 0 or 5, leaving only 10 and 15, such as
        /// 108.10, 108.15, 108.30 and 108.35. The direction of the last step decides which way the
        /// skip goes.
        /// </summary>
        private void SetILS(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // For example 108.20 gives 10820 % 20 = 0, and 108.25 gives 5.
            int temp = (int)(ILSFREQ.Value * 100) % 20;
            // Truncation can turn 108.20 into 10819, giving 19; the bump turns that into (19 + 1)
            // % 20 = 0 so it is still recognised.
            if ((temp % 10 == 4) || (temp % 10 == 9))
                temp = (temp + 1) % 20;
            // Stepping up from 108.15 to 108.20 (residue 0) moves on to 108.30, and stepping down
            // from 108.30 to 108.25 (residue 5) moves on to 108.15.
            if ((temp == 0) || (temp == 5))
            {
                if (temp == 0)
                    if (ilsfreq < ILSFREQ.Value)
                        ILSFREQ.Value = ILSFREQ.Value + 0.1f;
                    else
                        ILSFREQ.Value = ILSFREQ.Value - 0.05f;
                else
                    if (ilsfreq < ILSFREQ.Value)
                    ILSFREQ.Value = ILSFREQ.Value + 0.05f;
                else
                    ILSFREQ.Value = ILSFREQ.Value - 0.1f;
            }
            // Recorded after any jump so the next change is compared with the value actually
            // shown.
            ilsfreq = (float)ILSFREQ.Value;
        }

        /// <summary>
        /// Switches the calibration overlay between the curve editor (index 0 roll, 1 pitch, 2 yaw)
        /// and the throttle bar (index 3), loading the chosen axis's working values into the
        /// sliders.
        /// </summary>
        private void AxisSelect(object sender, SelectionChangedEventArgs e)
        {
            int sel = cbaxissel.SelectedIndex;
            
            if (sel == 0)
            {
                abb.Visibility = Visibility.Hidden;
                AbCanvas.Visibility = Visibility.Hidden;
                btn_setabthresh.Visibility = Visibility.Hidden;
                btn_thrtcaldec.Visibility=Visibility.Hidden;
                btn_thrtcalinc.Visibility=Visibility.Hidden;
                ccb.Visibility = Visibility.Visible;
                CurveCanvas.Visibility = Visibility.Visible;
                lnullzone.Visibility = Visibility.Visible;
                lrcurve.Visibility = Visibility.Visible;
                snullzone.Visibility = Visibility.Visible;
                srcurve.Visibility = Visibility.Visible;
                snullzone.Value =ailnull_t;
                // The curve slider shows the negated stored value, so ailrc_t 0.5 puts the slider
                // at -0.5.
                srcurve.Value = -ailrc_t;
                // Called directly to store the null zone back into the working copy and redraw the
                // curve for the newly selected axis.
                NullzoneSet(null, null);
            }
            if (sel == 1)
            {
                abb.Visibility = Visibility.Hidden;
                AbCanvas.Visibility = Visibility.Hidden;
                btn_setabthresh.Visibility = Visibility.Hidden;
                btn_thrtcaldec.Visibility = Visibility.Hidden;
                btn_thrtcalinc.Visibility = Visibility.Hidden;
                ccb.Visibility = Visibility.Visible;
                CurveCanvas.Visibility = Visibility.Visible;
                lnullzone.Visibility = Visibility.Visible;
                lrcurve.Visibility = Visibility.Visible;
                snullzone.Visibility = Visibility.Visible;
                srcurve.Visibility = Visibility.Visible;
                snullzone.Value = elevnull_t;
                srcurve.Value = -(elevrc_t);
                NullzoneSet(null, null);
            }
            if (sel == 2)
            {
                abb.Visibility = Visibility.Hidden;
                AbCanvas.Visibility = Visibility.Hidden;
                btn_setabthresh.Visibility = Visibility.Hidden;
                btn_thrtcaldec.Visibility = Visibility.Hidden;
                btn_thrtcalinc.Visibility = Visibility.Hidden;
                ccb.Visibility = Visibility.Visible;
                CurveCanvas.Visibility = Visibility.Visible;
                lnullzone.Visibility = Visibility.Visible;
                lrcurve.Visibility = Visibility.Visible;
                snullzone.Visibility = Visibility.Visible;
                srcurve.Visibility = Visibility.Visible;
                snullzone.Value = rudnull_t;
                srcurve.Value = -(rudrc_t);
                NullzoneSet(null, null);
            }
            // The throttle view hides the curve controls and redraws the bar from the last known
            // throttle position.
            if (sel == 3)
            {
                abb.Visibility = Visibility.Visible;
                AbCanvas.Visibility = Visibility.Visible;
                btn_setabthresh.Visibility = Visibility.Visible;
                btn_thrtcaldec.Visibility = Visibility.Hidden;
                btn_thrtcalinc.Visibility = Visibility.Hidden;
                ccb.Visibility = Visibility.Hidden;
                CurveCanvas.Visibility = Visibility.Hidden;
                lnullzone.Visibility = Visibility.Hidden;
                lrcurve.Visibility = Visibility.Hidden;
                snullzone.Visibility = Visibility.Hidden;
                srcurve.Visibility = Visibility.Hidden;

                InitTHROTCalib();
            }
        }

        /// <summary>
        /// Stores the null-zone slider into the selected axis's working copy and redraws the
        /// response curve on the 210 × 210 canvas, with its centre at 105,105.
        /// </summary>
        private void NullzoneSet(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            int axselect = cbaxissel.SelectedIndex;
            if (axselect == 0)
            {
                ailnull_t = (float)snullzone.Value;
            }
            if (axselect == 1)
            {
                elevnull_t = (float)snullzone.Value;
            }
            if (axselect == 2)
            {
                rudnull_t = (float)snullzone.Value;
            }
            // The canvas is cleared so each redraw replaces the previous axes and curve instead of
            // stacking on them.
            CurveCanvas.Children.Clear();
            Line l = new Line();
            l.Stroke = new SolidColorBrush(Color.FromArgb(255, 76, 103, 121));
            l.StrokeThickness = 1;
            l.X1 = 0;
            l.X2 = 210;
            l.Y1 = 105;
            l.Y2 = 105;
            Line l2 = new Line();
            l2.Stroke = new SolidColorBrush(Color.FromArgb(255, 76, 103, 121));
            l2.StrokeThickness = 1;
            l2.X1 = 105;
            l2.X2 = 105;
            l2.Y1 = 0;
            l2.Y2 = 210;
            Polyline p = new Polyline();
            p.Stroke = new SolidColorBrush(Color.FromArgb(255, 229, 131, 4));
            p.FillRule = FillRule.EvenOdd;
            // Samples 200 input values from -1.00 to 0.99 in steps of 0.01.
            for (int i = 0; i < 200; i++)
            {
                double x = (i - 100.0) / 100.0;
                double absx = Math.Abs(x);
                double nullzone = snullzone.Value;
                double s_curve = -(srcurve.Value);
                double power = 0.0;
                // A positive curve value raises the exponent (0.5 gives 4), a negative one lowers
                // it toward 0.2 (-1 gives 0.2), and 0 keeps the response linear.
                if (s_curve >= 0)
                    power = s_curve * 6 + 1;
                else
                    power = 1.0 + s_curve * 0.8;
                // Input inside the null zone gives zero output. Outside it the zone is subtracted,
                // so with a zone of 0.1 an input of 0.5 becomes 0.4.
                if (absx > nullzone)
                    absx -= nullzone;
                else
                    absx = 0.0;

                // Continuing the example with exponent 4: 0.4^4 = 0.0256.
                double y = Math.Pow(absx, power);
                // Canvas y grows downward, so the output for positive input is negated to make the
                // curve rise to the right; negative input keeps a positive y and falls to the
                // left.
                if (x > 0)
                    y = -y;
                // Maps -1..1 to 0..210; the example point lands at (157.5, 102.3).
                Point p1 = new Point(x * 105 + 105, 105 + y * 105);
                p.Points.Add(p1);

            }
            CurveCanvas.Children.Add(l);
            CurveCanvas.Children.Add(l2);
            CurveCanvas.Children.Add(p);
        }


        /// <summary>
        /// Stores the curve slider, negated, into the selected axis's working copy and redraws the
        /// curve the same way NullzoneSet does.
        /// </summary>
        private void RCurveSet(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            int axselect = cbaxissel.SelectedIndex;
            if (axselect == 0)
                ailrc_t = (float)(-srcurve.Value);
            if (axselect == 1)
                elevrc_t = (float)(-srcurve.Value);
            if (axselect == 2)
                rudrc_t = (float)(-srcurve.Value);
            CurveCanvas.Children.Clear();
            Line l = new Line();
            l.Stroke = new SolidColorBrush(Color.FromArgb(255, 76, 103, 121));
            l.StrokeThickness = 1;
            l.X1 = 0;
            l.X2 = 210;
            l.Y1 = 105;
            l.Y2 = 105;
            Line l2 = new Line();
            l2.Stroke = new SolidColorBrush(Color.FromArgb(255, 76, 103, 121));
            l2.StrokeThickness = 1;
            l2.X1 = 105;
            l2.X2 = 105;
            l2.Y1 = 0;
            l2.Y2 = 210;
            Polyline p = new Polyline();
            p.Stroke = new SolidColorBrush(Color.FromArgb(255, 229, 131, 4));
            p.FillRule = FillRule.EvenOdd;
            for (int i = 0; i < 200; i++)
            {
                double x = (i - 100.0) / 100.0;
                double absx = Math.Abs(x);
                double nullzone = snullzone.Value;
                double s_curve = -(srcurve.Value);
                double power = 0.0;
                if (s_curve >= 0)
                    power = s_curve * 6 + 1;
                else
                    power = 1.0 + s_curve * 0.8;
                if (absx > nullzone)
                    absx -= nullzone;
                else
                    absx = 0.0;

                double y = Math.Pow(absx, power);
                if (x > 0)
                    y = -y;
                Point p1 = new Point(x * 105 + 105, 105 + y * 105);
                p.Points.Add(p1);

            }
            CurveCanvas.Children.Add(l);
            CurveCanvas.Children.Add(l2);
            CurveCanvas.Children.Add(p);
        }
        /// <summary>
        /// Opens the calibration overlay. The committed values are copied into the working copies,
        /// so cancelling leaves the saved settings untouched.
        /// </summary>
        private void OpenAxisCal(object sender, RoutedEventArgs e)
        {
            ailnull_t = ailnull;
            ailrc_t = ailrc;
            elevnull_t = elevnull;
            elevrc_t = elevrc;
            rudnull_t = rudnull;
            rudrc_t = rudrc;
            for (int i = 0; i < 12; i++)
                throttlecalib_t[i] = throttlecalib[i];
            int sel = cbaxissel.SelectedIndex;
            // Any selection other than the throttle (including none, -1) shows the curve editor.
            if ((sel == -1) || (sel < 3))
            {
                abb.Visibility = Visibility.Hidden;
                AbCanvas.Visibility = Visibility.Hidden;
                btn_setabthresh.Visibility = Visibility.Hidden;
                btn_thrtcaldec.Visibility = Visibility.Hidden;
                btn_thrtcalinc.Visibility = Visibility.Hidden;
                ccb.Visibility = Visibility.Visible;
                CurveCanvas.Visibility = Visibility.Visible;
                lnullzone.Visibility = Visibility.Visible;
                lrcurve.Visibility = Visibility.Visible;
                snullzone.Visibility = Visibility.Visible;
                srcurve.Visibility = Visibility.Visible;
            }
            else
            {
                abb.Visibility = Visibility.Visible;
                AbCanvas.Visibility = Visibility.Visible;
                btn_setabthresh.Visibility = Visibility.Visible;
                btn_thrtcaldec.Visibility = Visibility.Hidden;
                btn_thrtcalinc.Visibility = Visibility.Hidden;
                ccb.Visibility = Visibility.Hidden;
                CurveCanvas.Visibility = Visibility.Hidden;
                lnullzone.Visibility = Visibility.Hidden;
                lrcurve.Visibility = Visibility.Hidden;
                snullzone.Visibility = Visibility.Hidden;
                srcurve.Visibility = Visibility.Hidden;
                InitTHROTCalib();
            }
            abthreshold_t = abthreshold;
            (grd_assignkey_fs.Resources["AssignKeyShowFS"] as Storyboard).Begin();
            try
            {
                // Switches the input system to the (50, 10) polling parameters while the overlay
                // is open; both close handlers restore (200, 8192).
                AMS.InputMappingSystem2.SetPollDelta(50, 10);
            }
            catch (Exception r)
            {
                MessageBox.Show(r.ToString(), "Error", MessageBoxButton.OK);
            }

        }

        /// <summary>
        /// Closes the calibration overlay without copying the working values back; the threshold
        /// working copy returns to 70.
        /// </summary>
        private void btn_axis_cancel_Click(object sender, RoutedEventArgs e)
        {
            AMS.InputMappingSystem2.SetPollDelta(200, 8192);
            (grd_assignkey_fs.Resources["AssignKeyHideFS"] as Storyboard).Begin();
            abthreshold_t = 70;
        }

        /// <summary>
        /// Restores polling, closes the overlay and commits every working copy, including the
        /// twelve calibration points, to the values that SaveJY and SaveGeneral write.
        /// </summary>
        private void btn_axis_save_Click(object sender, RoutedEventArgs e)
        {
            AMS.InputMappingSystem2.SetPollDelta(200, 8192);

            (grd_assignkey_fs.Resources["AssignKeyHideFS"] as Storyboard).Begin();
            ailnull = ailnull_t;
            ailrc = ailrc_t;
            elevnull = elevnull_t;
            elevrc = elevrc_t;
            rudnull = rudnull_t;
            rudrc = rudrc_t;
            abthreshold = abthreshold_t;
            for (int i = 0; i < 12; i++)
                throttlecalib[i] = throttlecalib_t[i];
        }

        /// <summary>
        /// Shows a live axis position during calibration. An event counts only if its device GUID
        /// and axis name match an entry that LoadFltCtrls read for the selected axis; otherwise
        /// nothing is drawn.
        /// </summary>
        private void UpdateAxis(int JSID, string AN, int state)
        {
            int sel = cbaxissel.SelectedIndex;
            Guid jguid = AMS.InputMappingSystem2.Joysticks[JSID].Js.Information.InstanceGuid;
            double mult = 0;
            bool found = false;

            if (sel != -1)
            {
                if (sel < 3)
                {
                    if (sel == 0)
                    {
                        for (int i = 0; i < ailax.Count; i++)
                        {
                            if ((jguid == ailax[i].jg) && (ailax[i].axname == AN))
                            {
                                // Maps the raw 0..65534 range onto -1..1: 49150 gives 0.5.
                                mult = state / 32767.0 - 1.0;
                                // For these stick axes the sign is flipped when the entry is not
                                // inverted, so a reading of 0.5 is drawn at -0.5.
                                if (!ailax[i].axinv)
                                    mult = -mult;
                                ailrc_t = (float)(-srcurve.Value);
                                found = true;
                            }
                        }
                    }
                    if (sel == 1)
                    {
                        for (int i = 0; i < elevax.Count; i++)
                        {
                            if ((jguid == elevax[i].jg) && (elevax[i].axname == AN))
                            {
                                mult = state / 32767.0 - 1.0;
                                if (!elevax[i].axinv)
                                    mult = -mult;
                                elevrc_t = (float)(-srcurve.Value);
                                found = true;
                            }
                        }
                    }
                    if (sel == 2)
                    {
                        for (int i = 0; i < rudax.Count; i++)
                        {
                            if ((jguid == rudax[i].jg) && (rudax[i].axname == AN))
                            {
                                mult = state / 32767.0 - 1.0;
                                if (!rudax[i].axinv)
                                    mult = -mult;
                                rudrc_t = (float)(-srcurve.Value);
                                found = true;
                            }
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < thrtax.Count; i++)
                    {
                        if ((jguid == thrtax[i].jg) && (thrtax[i].axname == AN))
                        {
                            // Throttle is shown as a percentage: 16384 gives 25.0, which becomes
                            // 75.0 for an entry that is not inverted.
                            mult = state / 65535.0 * 100.0;
                            if (!thrtax[i].axinv)
                                mult = 100.0 - mult;
                            abaxis = mult;
                            found = true;
                        }
                    }

                }
                // The curve is redrawn with the current slider values, plus an orange dot at the
                // raw input and a grey dot at the curve's output for that input.
                if ((found) && (sel < 3))
                {

                    double nullzone = snullzone.Value;
                    double s_curve = -(srcurve.Value);
                    double power = 0.0;
                    if (s_curve > 0)
                        power = s_curve * 6 + 1;
                    else
                        power = 1.0 + s_curve * 0.8;
                    CurveCanvas.Children.Clear();
                    Line l = new Line();
                    l.Stroke = new SolidColorBrush(Color.FromArgb(255, 76, 103, 121));
                    l.StrokeThickness = 1;
                    l.X1 = 0;
                    l.X2 = 210;
                    l.Y1 = 105;
                    l.Y2 = 105;
                    Line l2 = new Line();
                    l2.Stroke = new SolidColorBrush(Color.FromArgb(255, 76, 103, 121));
                    l2.StrokeThickness = 1;
                    l2.X1 = 105;
                    l2.X2 = 105;
                    l2.Y1 = 0;
                    l2.Y2 = 210;
                    Polyline p = new Polyline();
                    p.Stroke = new SolidColorBrush(Color.FromArgb(255, 229, 131, 4));
                    p.FillRule = FillRule.EvenOdd;
                    Rectangle axis = new Rectangle();
                    axis.Stroke = System.Windows.Media.Brushes.Transparent; axis.Fill = new SolidColorBrush(Color.FromArgb(255, 229, 131, 4));
                    axis.HorizontalAlignment = HorizontalAlignment.Center;
                    axis.VerticalAlignment = VerticalAlignment.Center;
                    axis.Height = 6;
                    axis.Width = 6;
                    double x = mult;
                    // The 6-pixel dot is offset by 3 so its centre sits at x × 105 + 105, the
                    // curve's own x mapping.
                    axis.Margin = new Thickness(x * 105 + 102, 102, 0, 0);

                    Rectangle errind = new Rectangle();
                    errind.Stroke = System.Windows.Media.Brushes.Transparent; errind.Fill = new SolidColorBrush(Color.FromArgb(255, 76, 103, 121));
                    errind.HorizontalAlignment = HorizontalAlignment.Center;
                    errind.VerticalAlignment = VerticalAlignment.Center;
                    errind.Height = 6;
                    errind.Width = 6;
                    double absx = Math.Abs(x);
                    if (absx > nullzone)
                        absx -= nullzone;
                    else
                        absx = 0.0;
                    double y = Math.Pow(absx, power);
                    if (x > 0)
                        y = -y;
                    // The output dot uses the same null zone, exponent and y flip as the curve, so
                    // it sits on the curve at the current input.
                    errind.Margin = new Thickness(x * 105 + 102, 102 + y * 105, 0, 0);
                    for (int i = 0; i < 200; i++)
                    {
                        double var = (i - 100.0) / 100.0;
                        double abs = Math.Abs(var);
                        if (abs > nullzone)
                            abs -= nullzone;
                        else
                            abs = 0.0;
                        double ys = Math.Pow(abs, power);
                        if (var > 0)
                            ys = -ys;
                        Point p1 = new Point(var * 105 + 105, 105 + ys * 105);
                        p.Points.Add(p1);

                    }
                    CurveCanvas.Children.Add(l);
                    CurveCanvas.Children.Add(l2);
                    CurveCanvas.Children.Add(p);
                    CurveCanvas.Children.Add(axis);
                    CurveCanvas.Children.Add(errind);
                }
                if ((found) && (sel == 3))
                {

                    AbCanvas.Children.Clear();
                    Rectangle axis = new Rectangle();
                    axis.Stroke = System.Windows.Media.Brushes.Transparent; axis.Fill = new SolidColorBrush(Color.FromArgb(255, 76, 103, 121));
                    axis.HorizontalAlignment = HorizontalAlignment.Left;
                    axis.VerticalAlignment = VerticalAlignment.Top;
                    axis.Height = 42;
                    // 3.6 pixels per percent, so full travel draws a 360-pixel bar and the red
                    // marker sits at threshold × 3.6.
                    axis.Width = mult * 3.6;
                    axis.Margin = new Thickness(0, -293, 0, 0);

                    Rectangle abrect = new Rectangle();
                    abrect.Stroke = System.Windows.Media.Brushes.Transparent; abrect.Fill = new SolidColorBrush(Color.FromArgb(255, 255, 0, 0));
                    abrect.HorizontalAlignment = HorizontalAlignment.Left;
                    abrect.VerticalAlignment = VerticalAlignment.Top;
                    abrect.Height = 42;
                    abrect.Width = 2;
                    abrect.Margin = new Thickness(abthreshold_t * 3.6, -293, 0, 0);
                    AbCanvas.Children.Add(axis);
                    AbCanvas.Children.Add(abrect);
                }
            }
        }
        /// <summary>
        /// Takes the current throttle position as the new threshold working copy and redraws the
        /// bar with the marker at that position.
        /// </summary>
        private void btn_ab_set_Click(object sender, RoutedEventArgs e)
        {
            abthreshold_t = abaxis;
            AbCanvas.Children.Clear();
            Rectangle axis = new Rectangle();
            axis.Stroke = System.Windows.Media.Brushes.Transparent; axis.Fill = new SolidColorBrush(Color.FromArgb(255, 76, 103, 121));
            axis.HorizontalAlignment = HorizontalAlignment.Left;
            axis.VerticalAlignment = VerticalAlignment.Top;
            axis.Height = 42;
            axis.Width = abaxis * 3.6;
            axis.Margin = new Thickness(0, -293, 0, 0);

            Rectangle abrect = new Rectangle();
            abrect.Stroke = System.Windows.Media.Brushes.Transparent; abrect.Fill = new SolidColorBrush(Color.FromArgb(255, 255, 0, 0));
            abrect.HorizontalAlignment = HorizontalAlignment.Left;
            abrect.VerticalAlignment = VerticalAlignment.Top;
            abrect.Height = 42;
            abrect.Width = 2;
            abrect.Margin = new Thickness(abthreshold_t * 3.6, -293, 0, 0);
            AbCanvas.Children.Add(axis);
            AbCanvas.Children.Add(abrect);

        }
        /// <summary>
        /// Selects the previous calibration point, stopping at 1, and relabels the set button.
        /// Index 1 shows "55% RPM" because the labels start at index 0.
        /// </summary>
        private void btn_thrt_dec(object sender, RoutedEventArgs e)
        {
            if (thrtcalibindex > 1)
                thrtcalibindex--;
            string[] labelmap = new string[] {
                "50% RPM",
                "55% RPM",
                "60% RPM",
                "65% RPM",
                "70% RPM",
                "75% RPM",
                "80% RPM",
                "85% RPM",
                "90% RPM",
                "95% RPM",
                "MIL",
                "MAX AB"
            };
            // labelmap has twelve entries so it can be indexed by calibration point; index 10
            // gives "95% RPM".
            btn_setabthresh.Content = "Click to set " + labelmap[thrtcalibindex];
            InitTHROTCalib();
        }

        /// <summary>
        /// Selects the next calibration point, stopping at 10 so the fixed top point at index 11 is
        /// never chosen.
        /// </summary>
        private void btn_thrt_inc(object sender, RoutedEventArgs e)
        {
            if (thrtcalibindex < 10)
                thrtcalibindex++;
            string[] labelmap = new string[] {
                "50% RPM",
                "55% RPM",
                "60% RPM",
                "65% RPM",
                "70% RPM",
                "75% RPM",
                "80% RPM",
                "85% RPM",
                "90% RPM",
                "95% RPM",
                "MIL",
                "MAX AB"
            };
            btn_setabthresh.Content = "Click to set " + labelmap[thrtcalibindex];
            InitTHROTCalib();
        }

        /// <summary>
        /// Redraws the throttle bar from the last known throttle position and the working threshold
        /// marker, without waiting for axis input.
        /// </summary>
        private void InitTHROTCalib()
        {
            AbCanvas.Children.Clear();
            Rectangle axis = new Rectangle();
            axis.Stroke = System.Windows.Media.Brushes.Transparent; axis.Fill = new SolidColorBrush(Color.FromArgb(255, 76, 103, 121));
            axis.HorizontalAlignment = HorizontalAlignment.Left;
            axis.VerticalAlignment = VerticalAlignment.Top;
            axis.Height = 42;
            axis.Width = abaxis * 3.6;
            axis.Margin = new Thickness(0, -293, 0, 0);

            Rectangle abrect = new Rectangle();
            abrect.Stroke = System.Windows.Media.Brushes.Transparent; abrect.Fill = new SolidColorBrush(Color.FromArgb(255, 255, 0, 0));
            abrect.HorizontalAlignment = HorizontalAlignment.Left;
            abrect.VerticalAlignment = VerticalAlignment.Top;
            abrect.Height = 42;
            abrect.Width = 2;
            abrect.Margin = new Thickness(abthreshold_t * 3.6, -293, 0, 0);
            AbCanvas.Children.Add(axis);
            AbCanvas.Children.Add(abrect);
        }

        /// <summary>
        /// Keeps the percentage label in step with the ambient volume slider, rounded to a whole
        /// number.
        /// </summary>
        private void Set_Vol(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            pct_ambient.Text = sld_ambient.Value.ToString("F0") + "%";
        }

        #endregion
    }


}
