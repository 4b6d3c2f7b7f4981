/*
 * Names the numeric codes of the device protocol: worker-thread states, the command and
 * sub-command bytes of a frame, the control codes of serial frames, and the link mode.
 */
namespace CaltaRix.Models
{
    /// <summary>
    /// 串口（Front）工作线程的状态，数值与以太网线程的 case 编号一致
    /// </summary>
    enum CMDMODE
    {
        /// <summary>
        /// Values are not contiguous: 11-29, 31-34, 37-49 and 64-99 have no name, so casting such a
        /// number gives an unnamed value.
        /// </summary>
        CMD_DISCONNECT = 0,
        CMD_LEAVE_SERVICE = 1,
        CMD_FREE_LIBRARY = 2,
        CMD_DOWNLOAD_ASC = 3,
        CMD_UPLOAD_ASC = 4,
        CMD_PREPARE_UPLOAD_ASC = 5,
        CMD_PREPARE_DOWNLOAD_ASC = 6,
        CMD_UPDATE_FIRM = 7,
        CMD_CONNECT = 8,
        CMD_REBOOT = 9,
        CMD_DOWNLOAD_MPLDBIN = 10,
        CMD_READ_DISTINTEN = 30,
        CMD_READ_DIAGNOSE = 35,
        CMD_RESERVE1 = 36,
        CMD_READ_PROFILE = 50,
        CMD_READ_MEANINFO = 51,
        CMD_READ_MEAN_FRE = 52,
        CMD_READ_CALIPARS = 53,
        CMD_READ_DEFAULT_CALIPARS = 54,
        CMD_WRITE_CALIPARS = 55,
        CMD_FAST_CALIBRATE_ANGLE = 56,
        CMD_FAST_CALIBRATE_DIS = 57,
        CMD_CALIBRATE_ANGLE_AND_DIS = 58,
        CMD_CALIBRATE_STRENGTH = 59,
        CMD_READ_AVERANGE = 60,
        CMD_READ_REPEATABILITY = 61,
        CMD_FACTORY_CALI = 62,
        CMD_READ_BASE_PARS = 63,
        CMD_BREAK = 100,
    }

    /// <summary>
    /// 帧第7字节：命令
    /// </summary>
    enum CMDType
    {
        /// <summary>
        /// CONNECT and DEVICE_INFO share 0, so the two names are interchangeable in any comparison.
        /// </summary>
        CMD_TYPE_CONNECT = 0,
        CMD_TYPE_DEVICE_INFO = 0,
        CMD_TYPE_MODEL_SN = 1,
        CMD_TYPE_FIT_DATA = 2,
        CMD_TYPE_CALIPARS = 4,
        CMD_TYPE_PROFILE_SCAN_PARS = 6,
        CMD_TYPE_MEASURE_AND_CONTROL_PARS = 7,
        CMD_TYPE_BASE_INFO = 0x0E,
    }

    /// <summary>
    /// 帧第8字节：子命令，含义随命令而定
    /// </summary>
    enum RadarDataSubType
    {
        /// <summary>
        /// Several names share 1 and 2, so a sub-command value only means something together with
        /// its command byte.
        /// </summary>
        SUBTYPE_READ_INFO = 1,
        SUBTYPE_READ_FORM = 1,
        SUBTYPE_SET_INFO = 2,
        SUBTYPE_READ_FLASH = 2,
        SUBTYPE_DISCONNECT = 2,
        SUBTYPE_READ_FACT_FLASH = 3,
        SUBTYPE_SET_FLASH = 8,
    }

    /// <summary>
    /// 232帧的控制码
    /// </summary>
    enum HostCmd
    {
        GET_ONE_PACK = 0x01,
        GET_DIST_INTEN_PACK = 0x02,
        SET_SCAN_PAR = 0x03,
        GET_SCAN_PAR = 0x04,
        GET_SCAN_PAR_REPEAT = 0x11,
        GET_DIST_INTEN_PACK_REPEAT = 0x22,
        STOP_MEASURE = 0xAA,
    }

    /// <summary>
    /// cmuMode 的取值：0 为网口（UDP），非0 为串口
    /// </summary>
    enum XDRP_CMU_MODE
    {
        /// <summary>
        /// Only the serial mode is named. The network mode is the unnamed 0, which is also this
        /// enum's default value.
        /// </summary>
        XDRP_FRONT_MODE = 1,
    }
}
