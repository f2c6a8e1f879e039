/*
 * Reads the connected device's identification data once through the ValnedorInt interop calls,
 * caches it in private fields and returns it through read-only properties and index-based methods.
 * Every getter checks _upToDate and calls Update on first use. The first access after construction
 * or after Dispose therefore performs the device reads, and later accesses return the cached
 * values. Update fills the firmware fields from GetFirmwareInfo and the system fields from
 * GetSystemInfo. A failed read raises evnt_Error through checkError and leaves its fields as they
 * were. Every read uses the handle passed to the constructor.
 */
using PriviDex.ValnedorIntLib;

namespace SolmeMex
{
    // This class implements device information properties
    internal class propDeviceInfo : IDisposable
    {
        /// <summary>
        /// Raised only by checkError, with the status code of the device read that did not return
        /// CC_OK.
        /// </summary>
        public event GenericErrorFunc? evnt_Error;
        /// <summary>
        /// Stores the handle only; no device access happens until the first getter runs Update.
        /// </summary>
        public propDeviceInfo(nint csHandle)
        {
            this.csHandle = csHandle;
            _upToDate = false;
        }

        ~propDeviceInfo()
        {
            LanbezaDevice.Log("Destruct device properties");
            LanbezaDevice.DisposeObject(this);
        }

        /// <summary>
        /// Clears _upToDate but keeps the cached values in the fields, so the next getter call
        /// reads everything from the device again through Update.
        /// </summary>
        void IDisposable.Dispose()
        {
            LanbezaDevice.Log("Dispose device properties.");
            this._upToDate = false;
            LanbezaDevice.Log("Dispose device properties done.");
        }

        public string DeviceDescription
        {
            get { if (!_upToDate) { Update(); } return dev_description; }
        }

        public string BLVersion
        {
            get
            {
                if (!_upToDate) { Update(); }
                return conv_blVersion;
            }
        }
        public string FWVersion
        {
            get
            {
                if (!_upToDate) { Update(); }
                return conv_fwVersion;    // Is stored as Version_t type (4x 4 Bits) Back conversion to string
            }
        }

        /// <summary>
        /// Returns the raw version struct from the same read that FWVersion turns into text in
        /// Update.
        /// </summary>
        public ValnedorInt.version_t FWVersionDigits
        {
            get
            {
                if (!_upToDate) { Update(); }
                return fwVersion;    // Is stored as version_t type (4x 4 Bits)
            }
        }

        public ValnedorInt.version_t BLVersionDigits
        {
            get
            {
                if (!_upToDate) { Update(); }
                return blVersion;    // Is stored as version_t type (4x 4 Bits)
            }
        }

        public string FirmwareID
        {
            get
            {
                if (!_upToDate) { Update(); }
                return conv_firmwareId;
            }
        }

        public UInt32 ParamSetLayoutID
        {
            get
            {
                if (!_upToDate) { Update(); }
                return paramsetLayoutId;
            }
        }

        /// <summary>
        /// Before any successful firmware read this returns UInt32.MaxValue, the field's initial
        /// value, rather than 0.
        /// </summary>
        public UInt32 SVNRevision
        {
            get
            {
                if (!_upToDate) { Update(); }
                return conv_svnRevision;
            }
        }

        /// <summary>
        /// Maps the cached firmware status to display text; any status value not listed in the
        /// switch gives "Unknown".
        /// </summary>
        public string FirmwareStatus
        {
            get
            {
                if (!_upToDate) { Update(); }
                switch (fw_status)
                {
                    case ValnedorInt.FW_STATUS.FW_STATUS_RELEASECANDIDATE:
                        return "Release candidate";
                    case ValnedorInt.FW_STATUS.FW_STATUS_PRODUCTION:
                        return "Production release";
                    case ValnedorInt.FW_STATUS.FW_STATUS_DEVELOPMENT:
                        return "Under development";
                    case ValnedorInt.FW_STATUS.FW_STATUS_INTERNAL:
                        return "Internal release";
                    default:
                        return "Unknown";
                }
            }
        }

        /// <summary>
        /// Formats the variant as eight uppercase hex digits with a 0x prefix, so 0x1F becomes
        /// "0x0000001F".
        /// </summary>
        public string AssemblyVariant
        {
            get
            {
                if (!_upToDate) { Update(); }
                return "0x" + conv_assemblyVariant.ToString("X8");
            }
        }

        /// <summary>
        /// Serial numbers stay null until a successful system read, while article numbers and
        /// revisions stay 0.
        /// </summary>
        public string ConvSerialNumber
        {
            get
            {
                if (!_upToDate) { Update(); }
                return conv_SN;
            }
        }

        public UInt32 ConvArticleNumber
        {
            get
            {
                if (!_upToDate) { Update(); }
                return conv_AN;
            }
        }

        public UInt32 ConvProductRevision
        {
            get
            {
                if (!_upToDate) { Update(); }
                return conv_REV;
            }
        }

        public string MotSerialNumber
        {
            get
            {
                if (!_upToDate) { Update(); }
                return mot_SN;
            }
        }

        public UInt32 MotArticleNumber
        {
            get
            {
                if (!_upToDate) { Update(); }
                return mot_AN;
            }
        }

        public UInt32 MotProductRevision
        {
            get
            {
                if (!_upToDate) { Update(); }
                return mot_REV;
            }
        }

        public string SysSerialNumber
        {
            get
            {
                if (!_upToDate) { Update(); }
                return sys_SN;
            }
        }

        public UInt32 SysArticleNumber
        {
            get
            {
                if (!_upToDate) { Update(); }
                return sys_AN;
            }
        }

        public UInt32 SysProductRevision
        {
            get
            {
                if (!_upToDate) { Update(); }
                return sys_REV;
            }
        }

        /// <summary>
        /// Both zones go through getSecurityDescrition, so zone 1 and zone 2 use the same five
        /// texts.
        /// </summary>
        public string SecurityZone1
        {
            get
            {
                if (!_upToDate) { Update(); }

                return getSecurityDescrition(securityStateZ1);
            }
        }

        public string SecurityZone2
        {
            get
            {
                if (!_upToDate) { Update(); }
                return getSecurityDescrition(securityStateZ2);
            }
        }

        /// <summary>
        /// Static mapping of a security state to text; any state other than the four listed returns
        /// "unsupported".
        /// </summary>
        private static string getSecurityDescrition(ValnedorInt.SECURITY_STATUS_t status)
        {
            switch (status)
            {
                case ValnedorInt.SECURITY_STATUS_t.CS_SS_SECURE:
                    return "secure";
                case ValnedorInt.SECURITY_STATUS_t.CS_SS_UNSECURE:
                    return "unsecure";
                case ValnedorInt.SECURITY_STATUS_t.CS_SS_BLOCKED:
                    return "blocked";
                case ValnedorInt.SECURITY_STATUS_t.CS_SS_LOCKED:
                    return "locked";
                default:
                    return "unsupported";
            }
        }

        /// <summary>
        /// Only index 0 is served because Update stores a single external board firmware version;
        /// any other index returns null.
        /// </summary>
        public string ExtBoardFWVersion(int index)
        {
            if (!_upToDate) { Update(); }

            return (index == 0) ? extbrd_fwVersion : null;
        }

        /// <summary>
        /// Same index rule as ExtBoardFWVersion, returning the single stored bootloader version of
        /// the external board.
        /// </summary>
        public string ExtBoardBLVersion(int index)
        {
            if (!_upToDate) { Update(); }

            return (index == 0) ? extbrd_blVersion : null;
        }

        /// <summary>
        /// Only the upper bound is checked. Indexes 0 to 2 return the stored entry, which is null
        /// for a board reported absent. Index 3 or more returns null, and a negative index throws
        /// IndexOutOfRangeException.
        /// </summary>
        public string ExtBoardDescription(int index)
        {
            if (!_upToDate) { Update(); }
            return index > extbrd_description.Length - 1 ? null : extbrd_description[index];
        }

        /// <summary>
        /// Same bounds rule as ExtBoardDescription, with the stored value formatted like
        /// AssemblyVariant, so 0xAB gives "0x000000AB".
        /// </summary>
        public string ExtBoardAssemblyVariant(int index)
        {
            if (!_upToDate) { Update(); }
            return (index > extbrd_assemblyVariant.Length - 1) ? null : ("0x" + extbrd_assemblyVariant[index].ToString("X8"));
        }

        public string ExtbrdSerialNumber(int index)
        {
            if (!_upToDate) { Update(); }
            return index > extbrd_SN.Length - 1 ? null : extbrd_SN[index];
        }

        /// <summary>
        /// An index past the end returns 0 instead of null because the result is a value type.
        /// </summary>
        public UInt32 ExtbrdArticleNumber(int index)
        {
            if (!_upToDate) { Update(); }
            return index > extbrd_AN.Length - 1 ? (uint)0 : extbrd_AN[index];
        }

        public UInt32 ExtbrdProductRevision(int index)
        {
            if (!_upToDate) { Update(); }
            return index > extbrd_REV.Length - 1 ? (uint)0 : extbrd_REV[index];
        }
        /// <summary>
        /// Turns a status into a boolean for Update. CC_OK gives true. Any other status is reported
        /// through evnt_Error when a handler is attached and gives false.
        /// </summary>
        private Boolean checkError(ValnedorInt.CS_STATUS Status)
        {
            if (Status == ValnedorInt.CS_STATUS.CC_OK)
            {
                return true;
            }
            else
            {
                if (evnt_Error != null)
                {
                    evnt_Error(this, Status);
                }
                return false;
            }
        }

        /// <summary>
        /// Update is unsafe because it passes pointers to the first element of fixed-size buffers
        /// inside the local systemInfo struct; as a local variable, that struct needs no fixed
        /// statement.
        /// </summary>
        private unsafe void Update()
        {
            ValnedorInt.CS_FirmwareInfo tmpVersion;
            // The firmware read and the system read are independent, so a failure of this one does
            // not skip the system read below.
            if (checkError(ValnedorInt.GetFirmwareInfo(csHandle, out tmpVersion)))
            {
                this.blVersion = tmpVersion.BlVersion;
                this.fwVersion = tmpVersion.FwVersion;
                // Each of the four version digits is printed in hex and the digits are joined by
                // dots, so digits 1, 2, 0 and 10 give "1.2.0.A".
                this.conv_fwVersion = tmpVersion.FwVersion.MajMaj.ToString("X") + "." + tmpVersion.FwVersion.MajMin.ToString("X") + "." + tmpVersion.FwVersion.MinMaj.ToString("X") + "." + tmpVersion.FwVersion.MinMin.ToString("X");
                this.conv_blVersion = tmpVersion.BlVersion.MajMaj.ToString("X") + "." + tmpVersion.BlVersion.MajMin.ToString("X") + "." + tmpVersion.BlVersion.MinMaj.ToString("X") + "." + tmpVersion.BlVersion.MinMin.ToString("X");
                this.conv_svnRevision = tmpVersion.SVNRevision;
                this.fw_status = tmpVersion.FwStatus;
                this.paramsetLayoutId = tmpVersion.ParamsetLayoutNr;
                // Pads the class ID to five decimal digits and the firmware number to four, so 42
                // and 7 give "00042.0007".
                this.conv_firmwareId = tmpVersion.FwClassID.ToString("D5") + "." + tmpVersion.FirmwareNr.ToString("D4");
                this.extbrd_fwVersion = ((tmpVersion.ExtBrdFwVersion & 0xF000) >> 12).ToString("X") + "." +
                    ((tmpVersion.ExtBrdFwVersion & 0x0F00) >> 8).ToString("X") + "." +
                    ((tmpVersion.ExtBrdFwVersion & 0x00F0) >> 4).ToString("X") + "." +
                    (tmpVersion.ExtBrdFwVersion & 0x000F).ToString("X");
                // The bootloader version is split into two bytes instead, printed in hex without
                // padding, so 0x020A gives "2.A".
                this.extbrd_blVersion = ((tmpVersion.ExtBrdBlVersion & 0xFF00) >> 8).ToString("X") + "." +
                    (tmpVersion.ExtBrdBlVersion & 0x00FF).ToString("X");
            }

            ValnedorInt.CS_SystemInfo systemInfo;
            if (checkError(ValnedorInt.GetSystemInfo(this.csHandle, out systemInfo)))
            {
                this.dev_description = ValnedorInt.FixedCharArrayToString(&systemInfo.SystemDescription.FixedElementField, 64);
                // A board class ID of 0 is treated as no board present and stores null, which
                // ExtBoardDescription then returns for that index.
                if (systemInfo.Extbrd1FwClassID != 0)
                    this.extbrd_description[0] = ValnedorInt.FixedCharArrayToString(&systemInfo.Extbrd1Description.FixedElementField, 64);
                else
                    this.extbrd_description[0] = null;
                if (systemInfo.Extbrd2FwClassID != 0)
                    this.extbrd_description[1] = ValnedorInt.FixedCharArrayToString(&systemInfo.Extbrd2Description.FixedElementField, 64);
                else
                    this.extbrd_description[1] = null;
                if (systemInfo.Extbrd3FwClassID != 0)
                    this.extbrd_description[2] = ValnedorInt.FixedCharArrayToString(&systemInfo.Extbrd3Description.FixedElementField, 64);
                else
                    this.extbrd_description[2] = null;
                // Assembly variants, serial, article and revision numbers of the three boards are
                // stored without the class-ID check, so they are filled whether or not a board is
                // reported.
                this.conv_assemblyVariant = systemInfo.AssemblyVariant;
                this.extbrd_assemblyVariant[0] = systemInfo.Extbrd1AssemblyVariant;
                this.extbrd_assemblyVariant[1] = systemInfo.Extbrd2AssemblyVariant;
                this.extbrd_assemblyVariant[2] = systemInfo.Extbrd3AssemblyVariant;
                this.conv_SN = ValnedorInt.FixedCharArrayToString(&systemInfo.ConverterSerialNr.FixedElementField, 21);
                this.mot_SN = ValnedorInt.FixedCharArrayToString(&systemInfo.MotorSerialNr.FixedElementField, 21);
                this.sys_SN = ValnedorInt.FixedCharArrayToString(&systemInfo.SystemSerialNr.FixedElementField, 21);
                this.extbrd_SN[0] = ValnedorInt.FixedCharArrayToString(&systemInfo.Extbrd1SerialNr.FixedElementField, 21);
                this.extbrd_SN[1] = ValnedorInt.FixedCharArrayToString(&systemInfo.Extbrd2SerialNr.FixedElementField, 21);
                this.extbrd_SN[2] = ValnedorInt.FixedCharArrayToString(&systemInfo.Extbrd3SerialNr.FixedElementField, 21);
                this.conv_AN = systemInfo.ConverterArticleNr;
                this.conv_REV = systemInfo.ConverterRevision;
                this.mot_AN = systemInfo.MotorArticleNr;
                this.mot_REV = systemInfo.MotorRevision;
                this.sys_AN = systemInfo.SystemArticleNr;
                this.sys_REV = systemInfo.SystemRevision;
                this.extbrd_AN[0] = systemInfo.Extbrd1ArticleNr;
                this.extbrd_AN[1] = systemInfo.Extbrd2ArticleNr;
                this.extbrd_AN[2] = systemInfo.Extbrd3ArticleNr;
                this.extbrd_REV[0] = systemInfo.Extbrd1Revision;
                this.extbrd_REV[1] = systemInfo.Extbrd2Revision;
                this.extbrd_REV[2] = systemInfo.Extbrd3Revision;
                this.securityStateZ1 = systemInfo.SecurityStateZ1;
                this.securityStateZ2 = systemInfo.SecurityStateZ2;
            }
            // Set even when both reads failed. A failed read is then not retried by later getters
            // until Dispose clears the flag, and the properties return the initial field values.
            this._upToDate = true;
        }

        private nint csHandle;
        private Boolean _upToDate;

        private ValnedorInt.version_t fwVersion;
        private ValnedorInt.version_t blVersion;
        private ValnedorInt.FW_STATUS fw_status;

        private string? dev_description = null;
        private string? conv_fwVersion = null;
        private string? conv_firmwareId = null;
        private string? conv_blVersion = null;
        private UInt32 conv_assemblyVariant = (uint)0;
        /// <summary>
        /// The per-board arrays hold three entries, one per external board filled in Update; their
        /// length is the bound the index-based methods check against.
        /// </summary>
        private String[] extbrd_description = new String[3];
        private UInt32[] extbrd_assemblyVariant = new UInt32[3];
        private UInt32 paramsetLayoutId = (uint)0;
        private UInt32 conv_svnRevision = UInt32.MaxValue;
        private string? conv_SN = null;
        private UInt32 conv_AN = 0;
        private UInt32 conv_REV = 0;
        private string? mot_SN = null;
        private UInt32 mot_AN = 0;
        private UInt32 mot_REV = 0;
        private string? sys_SN = null;
        private UInt32 sys_AN = 0;
        private UInt32 sys_REV = 0;
        private string? extbrd_fwVersion = null;
        private string? extbrd_blVersion = null;
        private String[] extbrd_SN = new String[3];
        private UInt32[] extbrd_AN = new UInt32[3];
        private UInt32[] extbrd_REV = new UInt32[3];
        /// <summary>
        /// Both security states keep the enum's default value until a successful system read.
        /// </summary>
        private ValnedorInt.SECURITY_STATUS_t securityStateZ1;
        private ValnedorInt.SECURITY_STATUS_t securityStateZ2;
    } // class propDeviceInfo
} // namespace SolmeMex
