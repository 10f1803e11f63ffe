namespace AMS
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Input;

    /// <summary>
    /// One control's mapping: a key combination, or a joystick event (a button, two buttons of
    /// one device with multi_b, or a hat direction), with the flags the module sets on it.
    /// </summary>
    public class KeyButtonMappingInstance2
    {
        public bool multi_b;
        public bool bmod;
        public bool brmod;
        public bool cmod;
        public bool amod;
        public bool smod;

        private List<Key> keys = new List<Key>();
        private Guid device = Guid.Empty;
        private string deviceName;
        private int button = -1;
        private string buttonName;
        private int button2 = -1;
        private string button2Name;
        private int pov = -1;
        private int data;

        /// <summary>
        /// Adds a key to the combination; false when it is already in it.
        /// </summary>
        public bool AddKey(Key key)
        {
            if (keys.Contains(key))
            {
                return false;
            }

            keys.Add(key);
            return true;
        }

        public bool HasKeys()
        {
            return keys.Count > 0;
        }

        public void CopyK(KeyButtonMappingInstance2 other)
        {
            keys = new List<Key>(other.keys);
        }

        /// <summary>
        /// The keys' virtual-key codes joined by commas, as keyboard.cfg holds them.
        /// </summary>
        public string GenerateINIString()
        {
            return string.Join(",", keys.ConvertAll(key => InputMappingSystem2.KeyToStringMap[key]));
        }

        public void LoadFromINIString(string text)
        {
            keys.Clear();
            foreach (string code in text.Split(','))
            {
                foreach (KeyValuePair<Key, string> entry in InputMappingSystem2.KeyToStringMap)
                {
                    if (entry.Value == code.Trim())
                    {
                        AddKey(entry.Key);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Takes a button (pov -1) or a hat with its direction in data (button -1) of a device.
        /// It replaces the event, but with multi_b a second button of the same device is kept
        /// beside the first. False when the mapping holds that event already.
        /// </summary>
        public bool AddEvent(Guid deviceGuid, int buttonId, int povId, string device_name, string name, int eventData)
        {
            bool sameDevice = HasEvent() && device == deviceGuid;
            if (povId == -1 && sameDevice && pov == -1 && (buttonId == button || buttonId == button2))
            {
                return false;
            }

            if (povId != -1 && sameDevice && povId == pov && eventData == data)
            {
                return false;
            }

            if (povId == -1 && multi_b && sameDevice && pov == -1)
            {
                button2 = buttonId;
                button2Name = name;
                return true;
            }

            device = deviceGuid;
            deviceName = device_name;
            button = buttonId;
            pov = povId;
            buttonName = name;
            data = eventData;
            button2 = -1;
            button2Name = null;
            return true;
        }

        public bool HasEvent()
        {
            return button != -1 || pov != -1;
        }

        public Guid GetGuid()
        {
            return device;
        }

        public int GetButtonID()
        {
            return button;
        }

        public int GetButton2ID()
        {
            return button2;
        }

        public int GetPOVID()
        {
            return pov;
        }

        public int GetData()
        {
            return data;
        }

        public void CopyJ(KeyButtonMappingInstance2 other)
        {
            device = other.device;
            deviceName = other.deviceName;
            button = other.button;
            buttonName = other.buttonName;
            button2 = other.button2;
            button2Name = other.button2Name;
            pov = other.pov;
            data = other.data;
            multi_b = other.multi_b;
            bmod = other.bmod;
            brmod = other.brmod;
            cmod = other.cmod;
            amod = other.amod;
            smod = other.smod;
        }

        public void Clear()
        {
            keys.Clear();
            CopyJ(new KeyButtonMappingInstance2());
        }

        /// <summary>
        /// The keys joined by "+", each by its name; else the device and the button or hat of the
        /// event, a hat with its direction in degrees.
        /// </summary>
        public string GenerateHumanReadableString()
        {
            if (HasKeys())
            {
                return string.Join("+", keys.ConvertAll(key => InputMappingSystem2.ConvertVKeyToHumanReadableKey(InputMappingSystem2.KeyToStringMap[key])));
            }

            if (pov != -1)
            {
                return deviceName + " - " + buttonName + " " + (data / 100) + " deg";
            }

            if (button != -1)
            {
                return deviceName + " - " + buttonName + (button2 != -1 ? " + " + button2Name : "");
            }

            return "";
        }
    }
}
