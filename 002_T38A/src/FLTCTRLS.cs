namespace T38A
{
    /// <summary>
    /// A flight control axis of a device, as LoadFltCtrls reads it from the simulator's Standard.xml.
    /// </summary>
    internal struct FLTCTRLS
    {
        public string axname;
        public System.Guid jg;
        public bool axinv;
    }
}
