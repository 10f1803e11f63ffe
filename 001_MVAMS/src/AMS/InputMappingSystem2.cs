/*
 * Finds the attached DirectInput game controllers, acquires them and starts a background thread
 * that reads them every pollDelay milliseconds. The thread reports button presses, hat changes and
 * axis moves of at least axisDelta through the three delegates given to
 * InitializeInputMappingSystem. Each start first runs CleanupInputMappingSystem, and the thread
 * keeps its own copy of the device array, the last states and the stop event. The key tables are
 * built once: KeyToStringMap turns each WPF Key into its virtual-key code as text, and
 * HumanReadableKeys turns that text back into a key name.
 */
namespace AMS
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Windows.Input;
    using SharpDX.DirectInput;

    /// <summary>
    /// Finds the attached game controllers through DirectInput and polls them on a background
    /// thread. The callbacks run on that thread; callers marshal them themselves.
    /// </summary>
    public static class InputMappingSystem2
    {
        /// <summary>
        /// Called with the device index, the button or hat index, and then 1 or 0 for a button
        /// (pressed or released) or the raw hat value.
        /// </summary>
        public delegate void void_int_int_int(int arg1, int arg2, int arg3);

        /// <summary>
        /// Called with the device index, a name from AxisNames and the axis value.
        /// </summary>
        public delegate void void_int_string_int(int arg1, string arg2, int arg3);

        public class JoystickDescriptor
        {
            public Joystick Js;
            public IList<DeviceObjectInstance> Buttons;
            public IList<DeviceObjectInstance> POVs;
        }

        // Each row: the first and last Key of a run and the virtual-key code of the first; the
        // codes count up with the keys.
        private static readonly int[,] KeyRuns = new int[,]
        {
            { (int)Key.Cancel, (int)Key.Cancel, 0x03 },
            { (int)Key.Back, (int)Key.Tab, 0x08 },
            { (int)Key.Clear, (int)Key.Return, 0x0C },
            { (int)Key.Pause, (int)Key.Capital, 0x13 },
            { (int)Key.KanaMode, (int)Key.KanaMode, 0x15 },
            { (int)Key.JunjaMode, (int)Key.HanjaMode, 0x17 },
            { (int)Key.Escape, (int)Key.Escape, 0x1B },
            { (int)Key.ImeConvert, (int)Key.D9, 0x1C },
            { (int)Key.A, (int)Key.Z, 0x41 },
            { (int)Key.LWin, (int)Key.Apps, 0x5B },
            { (int)Key.Sleep, (int)Key.Sleep, 0x5F },
            { (int)Key.NumPad0, (int)Key.F24, 0x60 },
            { (int)Key.NumLock, (int)Key.Scroll, 0x90 },
            { (int)Key.LeftShift, (int)Key.LaunchApplication2, 0xA0 },
            { (int)Key.Oem1, (int)Key.AbntC2, 0xBA },
            { (int)Key.Oem4, (int)Key.Oem8, 0xDB },
            { (int)Key.Oem102, (int)Key.Oem102, 0xE2 },
            { (int)Key.ImeProcessed, (int)Key.ImeProcessed, 0xE5 },
            { (int)Key.OemAttn, (int)Key.OemClear, 0xF0 },
        };

        /// <summary>
        /// The axes in the order Poll reads them, named as the simulators' Standard.xml names them in AxName.
        /// </summary>
        private static readonly string[] AxisNames = new string[] { "X", "Y", "Z", "Rx", "Ry", "Rz", "Slider1", "Slider2" };

        /// <summary>
        /// Device indices passed to the callbacks are positions in this list as it stood when
        /// InitializeInputMappingSystem copied it.
        /// </summary>
        public static List<JoystickDescriptor> Joysticks = new List<JoystickDescriptor>();

        /// <summary>
        /// Each key to its virtual-key code as text, the form keyboard.cfg holds; 0 where the key has none.
        /// </summary>
        public static readonly Dictionary<Key, string> KeyToStringMap = BuildKeyToStringMap();

        /// <summary>
        /// Static initializers run in the order they are written, so KeyToStringMap is already
        /// built when this one reads it.
        /// </summary>
        private static readonly Dictionary<string, string> HumanReadableKeys = BuildHumanReadableKeys();

        private static Thread pollThread;
        private static ManualResetEvent stopPolling;
        private static DirectInput directInput;
        /// <summary>
        /// Volatile because SetPollDelta writes these on the caller's thread while Poll reads them;
        /// a new delay applies from the next wait.
        /// </summary>
        private static volatile int pollDelay;
        private static volatile int axisDelta;

        public static void InitializeInputMappingSystem(void_int_int_int buttonEvent, void_int_int_int povEvent, void_int_string_int axisEvent, int pollMilliseconds, int axisThreshold)
        {
            // Stops any earlier thread and releases its devices, so calling this again does not
            // poll the old devices twice.
            CleanupInputMappingSystem();
            SetPollDelta(pollMilliseconds, axisThreshold);
            directInput = new DirectInput();
            foreach (DeviceInstance device in directInput.GetDevices(DeviceClass.GameControl, DeviceEnumerationFlags.AttachedOnly))
            {
                JoystickDescriptor joystick = new JoystickDescriptor();
                joystick.Js = new Joystick(directInput, device.InstanceGuid);
                // A device has to be acquired before Poll and GetCurrentState can read it.
                joystick.Js.Acquire();
                joystick.Buttons = joystick.Js.GetObjects(DeviceObjectTypeFlags.Button);
                joystick.POVs = joystick.Js.GetObjects(DeviceObjectTypeFlags.PointOfViewController);
                Joysticks.Add(joystick);
            }

            JoystickDescriptor[] polled = Joysticks.ToArray();
            // The states at start are the first baseline, so a button that is already held gives
            // no event.
            JoystickState[] states = Array.ConvertAll(polled, ReadState);
            ManualResetEvent stop = new ManualResetEvent(false);
            stopPolling = stop;
            // The lambda captures the local stop event, so the thread keeps the event it started
            // with even after the stopPolling field is replaced.
            pollThread = new Thread(() => Poll(polled, states, stop, buttonEvent, povEvent, axisEvent));
            // As a background thread it does not keep the process alive.
            pollThread.IsBackground = true;
            pollThread.Start();
        }

        public static void SetPollDelta(int pollMilliseconds, int axisThreshold)
        {
            pollDelay = pollMilliseconds;
            axisDelta = axisThreshold;
        }

        /// <summary>
        /// Stops polling and releases the controllers. A callback that is waiting on the caller's
        /// own thread can't finish while it waits here, so the wait is bounded.
        /// </summary>
        public static void CleanupInputMappingSystem()
        {
            if (pollThread != null)
            {
                // Setting the event makes the thread's WaitOne return true, which ends its loop.
                stopPolling.Set();
                pollThread.Join(1000);
                pollThread = null;
            }

            foreach (JoystickDescriptor joystick in Joysticks)
            {
                joystick.Js.Unacquire();
                joystick.Js.Dispose();
            }

            // Emptied so that the next start fills the list from scratch.
            Joysticks.Clear();
            if (directInput != null)
            {
                directInput.Dispose();
                directInput = null;
            }
        }

        /// <summary>
        /// The name of the key whose virtual-key code KeyToStringMap gives as text.
        /// </summary>
        public static string ConvertVKeyToHumanReadableKey(string vkey)
        {
            string name;
            // A code with no entry is returned unchanged.
            return HumanReadableKeys.TryGetValue(vkey, out name) ? name : vkey;
        }

        private static JoystickState ReadState(JoystickDescriptor joystick)
        {
            try
            {
                joystick.Js.Poll();
                return joystick.Js.GetCurrentState();
            }
            catch (Exception)
            {
                // The controller was lost; it is read again at the next poll.
                return null;
            }
        }

        /// <summary>
        /// Compares each state with the one before it: buttons and hats are reported when they
        /// change, an axis when it has moved by axisDelta since it was last reported.
        /// </summary>
        private static void Poll(JoystickDescriptor[] joysticks, JoystickState[] previous, ManualResetEvent stop, void_int_int_int buttonEvent, void_int_int_int povEvent, void_int_string_int axisEvent)
        {
            // Keeps the axis values at their last report apart from the previous state, so slow
            // drift still adds up. With axisDelta 100, an axis moving 0, 60, 120 gives no event at
            // 60 and one at 120, because 120 - 0 >= 100.
            int[][] reported = Array.ConvertAll(previous, Axes);
            // WaitOne times out after pollDelay milliseconds and returns false, which runs another
            // pass; it returns true once stop is set.
            while (!stop.WaitOne(pollDelay))
            {
                for (int i = 0; i < joysticks.Length; i++)
                {
                    JoystickState state = ReadState(joysticks[i]);
                    // When a read fails, or the last read failed, the new state becomes the
                    // baseline and nothing is reported, so a device that comes back gives no burst
                    // of events.
                    if (state == null || previous[i] == null)
                    {
                        previous[i] = state;
                        reported[i] = Axes(state);
                        continue;
                    }

                    for (int b = 0; b < state.Buttons.Length; b++)
                    {
                        if (state.Buttons[b] != previous[i].Buttons[b])
                        {
                            buttonEvent(i, b, state.Buttons[b] ? 1 : 0);
                        }
                    }

                    for (int p = 0; p < state.PointOfViewControllers.Length; p++)
                    {
                        if (state.PointOfViewControllers[p] != previous[i].PointOfViewControllers[p])
                        {
                            // DirectInput gives a hat value in hundredths of a degree, or -1 when
                            // the hat is centred.
                            povEvent(i, p, state.PointOfViewControllers[p]);
                        }
                    }

                    int[] axes = Axes(state);
                    for (int a = 0; a < axes.Length; a++)
                    {
                        // With axisDelta 0 every axis is reported on every pass, because any
                        // difference is >= 0.
                        if (Math.Abs(axes[a] - reported[i][a]) >= axisDelta)
                        {
                            reported[i][a] = axes[a];
                            axisEvent(i, AxisNames[a], axes[a]);
                        }
                    }

                    previous[i] = state;
                }
            }
        }

        private static int[] Axes(JoystickState state)
        {
            if (state == null)
            {
                return null;
            }

            // The order must match AxisNames, because Poll pairs the two by index.
            return new int[] { state.X, state.Y, state.Z, state.RotationX, state.RotationY, state.RotationZ, state.Sliders[0], state.Sliders[1] };
        }

        private static Dictionary<Key, string> BuildKeyToStringMap()
        {
            Dictionary<Key, string> map = new Dictionary<Key, string>();
            // Enum.GetValues returns one entry for each name, so a value with several names
            // appears more than once; the indexer assignment below lets a repeat overwrite the
            // same entry instead of throwing.
            foreach (Key key in Enum.GetValues(typeof(Key)))
            {
                int code = 0;
                for (int run = 0; run < KeyRuns.GetLength(0); run++)
                {
                    if ((int)key >= KeyRuns[run, 0] && (int)key <= KeyRuns[run, 1])
                    {
                        // There is no break, so a later matching row wins. For example, Key.C
                        // falls in the run from A to Z, giving 0x41 + 2 = 0x43, which is stored as
                        // "67".
                        code = KeyRuns[run, 2] + (int)key - KeyRuns[run, 0];
                    }
                }

                // A key found in no run is stored as "0".
                map[key] = code.ToString();
            }

            return map;
        }

        private static Dictionary<string, string> BuildHumanReadableKeys()
        {
            Dictionary<string, string> names = new Dictionary<string, string>();
            foreach (KeyValuePair<Key, string> entry in KeyToStringMap)
            {
                // Several keys can share one code text, for example every key stored as "0", and
                // the first one met keeps the name.
                if (!names.ContainsKey(entry.Value))
                {
                    bool digit = entry.Key >= Key.D0 && entry.Key <= Key.D9;
                    // D0 to D9 are named by their digit, so Key.D7 becomes "7"; any other key uses
                    // its enum name.
                    names[entry.Value] = digit ? ((int)(entry.Key - Key.D0)).ToString() : entry.Key.ToString();
                }
            }

            return names;
        }
    }
}
