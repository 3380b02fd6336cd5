namespace TordaVan.ControlWindow.ContentControl
{
    /// <summary>
    /// Function ids of the Xear HID report (0xED, function id, value); a device lists the ones it
    /// supports in its HID endpoint's supported effects.
    /// </summary>
    public enum Cmid_Func : byte
    {
        CONLAB_FUNC_NONE = 0x00,
        CONLAB_FUNC_SURROUND = 0x01,
        CONLAB_FUNC_AINS = 0x02,
    }

    public enum CMID_HIDFunctionType : byte
    {
        CONLAB_FUNC_SVC_VDE_KEY = 0x03,
        CONLAB_FUNC_HEAD_TRACKING = 0x04,
        CONLAB_FUNC_SPEAKER_SHIFTER = 0x05,
    }
}
