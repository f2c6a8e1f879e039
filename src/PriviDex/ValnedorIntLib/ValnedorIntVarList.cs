/*
 * Defines 16-bit variable identifiers whose top four bits select a category and whose low 12 bits
 * select the item. It holds a current scheme and a legacy one with its own categories, IDs and
 * startup states. Helper functions build an ID by masking the item to 12 bits and OR-ing in the
 * category. Because the legacy configuration category equals the current status category (0x2000),
 * a bare number does not tell which scheme it belongs to.
 */
namespace PriviDex.ValnedorIntLib;

class ValnedorIntVarList
{
    /// <summary>
    /// Categories occupy bits 12–15: system 0x1000, status 0x2000, control 0x3000, parameter
    /// 0x4000.
    /// </summary>
    private enum VL_CAT
    {
        VAR_SYSTEM = 0x1000,
        VAR_STATUS = 0x2000,
        VAR_CONTROL = 0x3000,
        VAR_PARAM = 0x4000
    };
    /// <summary>
    /// Masking to 12 bits keeps an item from spilling into the category bits: 0x1005 becomes 0x005,
    /// and VL_PARAM_ITEM(13) gives 0x400D.
    /// </summary>
    public static ushort VL_ITEM(ushort id) => (ushort)(id & 0xfff);
    public static ushort VL_SYSTEM_ITEM(ushort id) => (ushort)((int)VL_CAT.VAR_SYSTEM | VL_ITEM(id));
    public static ushort VL_CONTROL_ITEM(ushort id) => (ushort)((int)VL_CAT.VAR_CONTROL | VL_ITEM(id));
    public static ushort VL_STATUS_ITEM(ushort id) => (ushort)((int)VL_CAT.VAR_STATUS | VL_ITEM(id));
    public static ushort VL_PARAM_ITEM(ushort id) => (ushort)((int)VL_CAT.VAR_PARAM | VL_ITEM(id));

    /// <summary>
    /// Each value is category | item, e.g. VL_ACTUALSPEED = 0x2000 | 65 = 0x2041 and VL_STARTSTOP =
    /// 0x3003.
    /// </summary>
    public enum VL_IDS : ushort
    {
        VL_STARTSTOP = ((int)VL_CAT.VAR_CONTROL | 3),
        VL_SPEEDREF = ((int)VL_CAT.VAR_CONTROL | 2),
        VL_ACTUALSPEED = ((int)VL_CAT.VAR_STATUS | 65),
        VL_OUTPUTPOWER = ((int)VL_CAT.VAR_STATUS | 75),
        VL_RUNOUT_LOGGING_DUR = ((int)VL_CAT.VAR_CONTROL | 16),
        VL_RUNOUT_SPEED_ARRAY = ((int)VL_CAT.VAR_STATUS | 0),
        VL_RUNOUT_SAMPLE_TIME = ((int)VL_CAT.VAR_STATUS | 2),
        VL_MAXPHASECURRENT = ((int)VL_CAT.VAR_PARAM | 1),
        VL_MAXROTSPEED = ((int)VL_CAT.VAR_PARAM | 2),
        VL_SYNCCURRENT = ((int)VL_CAT.VAR_PARAM | 3),
        VL_POLEPAIRS = ((int)VL_CAT.VAR_PARAM | 4),
        VL_ACCRATIO_BELOWSYNC = ((int)VL_CAT.VAR_PARAM | 5),
        VL_ACCRATIO_ABOVESYNC = ((int)VL_CAT.VAR_PARAM | 6),
        VL_SYNCSPEED_HI = ((int)VL_CAT.VAR_PARAM | 7),
        VL_SYNCSPEED_LO = ((int)VL_CAT.VAR_PARAM | 8),
        VL_NEGATIVE_ROTDIR = ((int)VL_CAT.VAR_PARAM | 9),
        VL_PMFLUXLINKAGE = ((int)VL_CAT.VAR_PARAM | 10),
        VL_AXINERTIA = ((int)VL_CAT.VAR_PARAM | 11),
        VL_PHASERESISTANCE = ((int)VL_CAT.VAR_PARAM | 12),
        VL_PHASEINDUCTANCE = ((int)VL_CAT.VAR_PARAM | 13),
    }

    /// <summary>
    /// These evaluate to 0x1000, 0x1001 and 0x1002.
    /// </summary>
    public static ushort VL_HEADER_CONFIG = VL_SYSTEM_ITEM(0);
    public static ushort VL_SECTION_CONFIG = VL_SYSTEM_ITEM(1);
    public static ushort VL_SUBSECTION_CONFIG = VL_SYSTEM_ITEM(2);

    // legacy id's
    private enum VL_CATEGORIES_legacy
    {
        /// <summary>
        /// VL_GENERIC is 0, so generic legacy IDs are plain item numbers; VL_EXTBRD uses the top
        /// bit, 0x8000.
        /// </summary>
        VL_GENERIC = 0x0000,
        VL_CONFIGURATION = (0x2000),
        VL_MOTPARAM = (0x6000),
        VL_EXTBRD = (0x8000)
    }

    /// <summary>
    /// Most legacy IDs carry no category bits; the generic block 0x3FC..0x402 is 1020..1026, and
    /// VLE01_PTCNTCVAL 1102 (0x44E) also fits in 12 bits.
    /// </summary>
    public enum VL_IDs_legacy : ushort
    {
        VL_STARTSTOP = 1,
        VL_SPEEDREF = 2,
        VL_ACTUALSPEEDREF = 9,
        VL_ACTUALSPEED = 10,
        VL_DCLINKCURR = 11,
        VL_DCLINKVOLT = 12,
        VL_INPUTCURR = 13,
        VL_INPUTVOLTAGE = 14,
        VL_OUTPUTPOWER = 15,
        VL_CONVTEMP = 16,
        VL_CURRENTREF = 17,
        VL_DUTYCYCLE = 18,
        VL_LINEVOLTAGE = 19,
        VL_LINECURRENT = 20,
        VL_INPUTPWR = 21,
        VL_PHASECURR = 23,
        VL_PHASEVOLT = 24,
        VL_PARKINGSTARTSTOP = 29,
        VL_PARKCURRENT = 54,
        VL_PARKANGLE = 55,
        VLE01_PTCNTCVAL = 1102,
        VL_VOLTSEL = 80,
        VL_PTCEXTTEMP = 88,
        VL_GENERIC_STATESEL = ((int)VL_CATEGORIES_legacy.VL_GENERIC | 0x3FC),
        VL_GENERIC_UI16ARG = ((int)VL_CATEGORIES_legacy.VL_GENERIC | 0x3FD),
        VL_GENERIC_RESULT0 = ((int)VL_CATEGORIES_legacy.VL_GENERIC | 0x3FE),
        VL_GENERIC_RESULT1 = ((int)VL_CATEGORIES_legacy.VL_GENERIC | 0x3FF),
        VL_GENERIC_RESULT2 = ((int)VL_CATEGORIES_legacy.VL_GENERIC | 0x400),
        VL_GENERIC_RESULT3 = ((int)VL_CATEGORIES_legacy.VL_GENERIC | 0x401),
        VL_GENERIC_PROGRESS = ((int)VL_CATEGORIES_legacy.VL_GENERIC | 0x402)
    }
    public static ushort VL_ITEM_legacy(ushort id) => (ushort)(id & 0xfff);
    /// <summary>
    /// Example: VL_CONFIG_ITEM_legacy(8) = 0x2008, the same value as VL_STATUS_ITEM(8) in the
    /// current scheme.
    /// </summary>
    public static ushort VL_CONFIG_ITEM_legacy(ushort id) => (ushort)((int)VL_CATEGORIES_legacy.VL_CONFIGURATION | VL_ITEM(id));
    public static ushort VL_HEADER_CONFIG_legacy = VL_CONFIG_ITEM_legacy(0);
    public static ushort VL_SECTION_CONFIG_legacy = VL_CONFIG_ITEM_legacy(8);
    public static ushort VL_SUBSECTION_CONFIG_legacy = VL_CONFIG_ITEM_legacy(9);

    /// <summary>
    /// Legacy startup states: 0–4 select operating modes and 100–103 a separate group ending in
    /// STRT_END.
    /// </summary>
    public enum STARTUP_STATE_legacy : ushort
    {
        STRT_DEFAULT = 0,
        STRT_SPEEDCTRL = 1,
        STRT_TRQCTRL = 2,
        STRT_RUNDOWN = 3,
        STRT_FLUXMEAS = 4,
        STRT_AUTOTUNING = 100,
        STRT_REST = 101,
        STRT_LEST = 102,
        STRT_END = 103
    }

};
