/*
 * Defines one-byte code values as public static fields on an internal class, so only this assembly
 * can see them. Codes run from 0x00 to 0x09 and then from 0x15 to 0x44, and no value repeats. The
 * fields are neither const nor readonly, so any code in the assembly can reassign one at run time,
 * and every later reader then sees the new value.
 */
namespace Smart_Control.NET_wrapper
{
    /// <summary>
    /// No instance is needed, since every member is static and is read through the class name.
    /// </summary>
    class Codes
    {

        public static byte SC_HANDSHAKE = 0x0;
        public static byte SC_UPLOAD = 0x1;
        public static byte SC_SIZE_REQUEST = 0x2;
        public static byte SC_RECONNECT = 0x3;
        public static byte SC_RECEIVED = 0x4;
        public static byte SC_FIBORI = 0x5;
        public static byte SC_DISCONNECT_RM_INSTANCE = 0x6;
        public static byte SC_FIBORILOCAL = 0x7;
        public static byte SC_ERROR = 0x8;
        public static byte SC_DISCONNECT = 0x9;
        /// <summary>
        /// The sequence jumps here from 0x09 to 0x15, leaving 0x0A through 0x14 unused, so a new
        /// code placed in that gap cannot clash with any value in this class.
        /// </summary>
        public static byte SC_DOWNLOAD_PLY_DETECTION_IMAGE = 0x15;
        public static byte SC_NEW_LAYER = 0x16;
        public static byte SC_INCORRECT_CRC = 0x17;
        public static byte SC_METROLOGY_SET = 0x18;
        public static byte SC_DXF_STACKING = 0x19;
        public static byte SC_DXF_CUTTING = 0x1A;
        public static byte SC_DOWNLOAD_DXF_IMAGE = 0x1B;
        public static byte SC_PARAMETERS = 0x1C;
        public static byte SC_X_REQUEST = 0x1D;
        public static byte SC_Y_REQUEST = 0x1E;
        public static byte SC_GET_CAMERA_POSITION = 0x1F;
        public static byte SC_GET_STACKING_PLIES = 0x20;
        public static byte SC_GET_SHOOTING_POSITIONS = 0x21;
        public static byte SC_PING = 0x22;
        public static byte SC_CALIBRATE = 0x23;
        public static byte SC_GET_OUTPUT = 0x24;
        public static byte SC_KILL = 0x25;
        public static byte SC_QUIT = 0x26;
        public static byte SC_GET_DETECTED_PLIES = 0x27;
        public static byte SC_ONE_SHOT_PLIES_DETECTION = 0x28;
        public static byte SC_CLEAN_LOG = 0x29;
        public static byte SC_EDGES_TO_MANDREL = 0x2A;
        public static byte SC_RESET_DXF_MANAGER = 0x2B;
        public static byte SC_PX_TO_MM = 0x2C;
        public static byte SC_MM_TO_PX = 0x2D;
        public static byte SC_NORMALIZE_IMAGE = 0x2E;
        public static byte SC_FOD_REF = 0x2F;
        public static byte SC_DETECT_FOD = 0x30;
        public static byte SC_CONNECTED = 0x31;
        public static byte SC_GAP_REF = 0x32;
        public static byte SC_MEASURE_GAP = 0x33;
        public static byte SC_STITCH_FOLDER = 0x34;
        public static byte SC_STITCH_LAYER = 0x35;
        public static byte SC_START_CAMERA_ACQUISITION = 0x36;
        public static byte SC_STOP_CAMERA_ACQUISITION = 0x37;
        public static byte SC_CURRENT_IMAGE = 0x38;
        public static byte SC_GET_REPORT = 0x39;
        public static byte SC_GET_ERROR = 0x3A;
        public static byte SC_FIBORIFOD = 0x3B;
        public static byte SC_MEASURE_EDGES = 0x3C;
        public static byte SC_DELETE_METROLOGY = 0x3D;
        public static byte SC_AUTO_EXPOSURE = 0x3E;
        public static byte SC_GET_EXPOSURE = 0x3F;
        public static byte SC_SET_EXPOSURE = 0x40;
        public static byte SC_GET_LOG = 0x41;
        public static byte SC_LOAD_CAMERAS = 0x42;
        public static byte SC_GET_NUMBER_CAMERAS = 0x43;
        /// <summary>
        /// This is the highest code assigned. 0x45 is the next free value, and a byte cannot exceed
        /// 0xFF, so at most 187 more codes fit above it.
        /// </summary>
        public static byte SC_CHANGE_CAMERA = 0x44;


    }
}
