// Stand-in for SharpDX.DirectInput, which NuGet does not serve here: only the members that
// AMS calls. A game controller is a device, so this stand-in has none of its own; a test may
// attach a StandInController and set its buttons, hats and axes through its State.
namespace SharpDX.DirectInput
{
    using System;
    using System.Collections.Generic;

    public enum DeviceClass
    {
        GameControl = 4,
    }

    [Flags]
    public enum DeviceEnumerationFlags
    {
        AttachedOnly = 1,
    }

    [Flags]
    public enum DeviceObjectTypeFlags
    {
        Button = 12,
        PointOfViewController = 16,
    }

    public class DeviceInstance
    {
        public Guid InstanceGuid { get; internal set; }

        public string InstanceName { get; internal set; }
    }

    public class DeviceObjectInstance
    {
        public string Name { get; internal set; }
    }

    public class JoystickState
    {
        public bool[] Buttons = new bool[128];
        public int[] PointOfViewControllers = new int[] { -1, -1, -1, -1 };
        public int[] Sliders = new int[2];
        public int X;
        public int Y;
        public int Z;
        public int RotationX;
        public int RotationY;
        public int RotationZ;

        internal JoystickState Copy()
        {
            JoystickState copy = (JoystickState)MemberwiseClone();
            copy.Buttons = (bool[])Buttons.Clone();
            copy.PointOfViewControllers = (int[])PointOfViewControllers.Clone();
            copy.Sliders = (int[])Sliders.Clone();
            return copy;
        }
    }

    /// <summary>
    /// Stand-in only: a game controller that a test attaches, with the state it reports.
    /// </summary>
    public class StandInController
    {
        public static readonly List<StandInController> Attached = new List<StandInController>();
        public readonly DeviceInstance Information;
        public readonly JoystickState State = new JoystickState();
        internal readonly int ButtonCount;
        internal readonly int PovCount;

        public StandInController(Guid instanceGuid, string instanceName, int buttonCount, int povCount)
        {
            Information = new DeviceInstance { InstanceGuid = instanceGuid, InstanceName = instanceName };
            ButtonCount = buttonCount;
            PovCount = povCount;
        }
    }

    public class DirectInput : IDisposable
    {
        /// <summary>
        /// Both arguments are ignored and every attached StandInController is listed, whereas the
        /// real call filters by device class and flags.
        /// </summary>
        public IList<DeviceInstance> GetDevices(DeviceClass deviceClass, DeviceEnumerationFlags flags)
        {
            List<DeviceInstance> devices = new List<DeviceInstance>();
            foreach (StandInController controller in StandInController.Attached)
            {
                devices.Add(controller.Information);
            }

            return devices;
        }

        public void Dispose()
        {
        }
    }

    public class Joystick : IDisposable
    {
        private readonly StandInController controller;
        private bool acquired;

        public Joystick(DirectInput directInput, Guid deviceGuid)
        {
            controller = StandInController.Attached.Find(c => c.Information.InstanceGuid == deviceGuid);
            if (controller == null)
            {
                throw new InvalidOperationException("No such device: " + deviceGuid);
            }
        }

        public DeviceInstance Information
        {
            get
            {
                return controller.Information;
            }
        }

        /// <summary>
        /// Any flag other than exactly Button yields the hats, with invented names; the real call
        /// lists the device's own objects of the given types as its driver names them.
        /// </summary>
        public IList<DeviceObjectInstance> GetObjects(DeviceObjectTypeFlags deviceObjectTypeFlag)
        {
            bool buttons = deviceObjectTypeFlag == DeviceObjectTypeFlags.Button;
            List<DeviceObjectInstance> objects = new List<DeviceObjectInstance>();
            for (int i = 0; i < (buttons ? controller.ButtonCount : controller.PovCount); i++)
            {
                objects.Add(new DeviceObjectInstance { Name = (buttons ? "Button " : "Hat Switch ") + (i + 1) });
            }

            return objects;
        }

        public void Acquire()
        {
            acquired = true;
        }

        public void Unacquire()
        {
            acquired = false;
        }

        public void Poll()
        {
            if (!acquired)
            {
                throw new InvalidOperationException("The device is not acquired.");
            }
        }

        /// <summary>
        /// This stub does not check acquisition, unlike the real call, which fails on a device that
        /// is not acquired.
        /// </summary>
        public JoystickState GetCurrentState()
        {
            return controller.State.Copy();
        }

        public void Dispose()
        {
            acquired = false;
        }
    }
}
