namespace T38A
{
    /// <summary>
    /// One record of a joystick .mlvz file, as LoadJY reads it.
    /// </summary>
    internal struct K_EV
    {
        public short id;
        public bool bpov;
        public short hid;
        public short hid2;
        public byte evb;
        public uint evp;
        public bool set;
        public bool[] mods;
        public short axid;
        public bool axinv;
    }
}
