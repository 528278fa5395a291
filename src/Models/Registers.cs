/*
 * Gives each motor driver register a fixed ushort address as a named enum member, grouped by
 * function from firmware information at 1 up to recorder memory at 4000. Casting a member to
 * ushort yields its address. Casting any ushort back yields a Registers value even when no member
 * has that number, so Enum.IsDefined is how to tell a named address from a gap. Within most
 * groups, members are numbered one apart, so a related register's address is the group's first
 * member plus an index.
 */
namespace RalraRex.Models
{
    /// <summary>
    /// Register addresses for motor driver Modbus communication
    /// </summary>
    public enum Registers : ushort
    {
        // Firmware informations
        REG_VER_PARAMETERS = 1,
        REG_VER_FIRMWARE = 2,
        REG_VER_HARDWARE = 3,
        /// <summary>
        /// From here the named addresses step by ten (10, 20, 30, 40), so addresses such as 11
        /// through 19 have no member.
        /// </summary>
        REG_MODEL_NAME = 10,
        REG_SERIAL_NUMBER = 20,
        REG_USER_STRING1 = 30,
        REG_USER_STRING2 = 40,

        // Device address
        REG_ADDRESS = 50,
        REG_IDENTIFICATION = 51,
        REG_MODBUS_CONTROL = 52,

        // Measurements
        REG_SUPPLY = 100,
        REG_TEMP_ELECTRONICS = 101,
        REG_TEMP_MOTOR = 102,

        // PWM settings
        REG_SPREADSPECTRUM = 120,
        REG_SPEED_FILTER = 121,
        REG_TRIMANGLE = 122,

        // Digital and analog inputs
        REG_INPUT_POLARITY = 140,
        REG_INPUT_THRESHOLD = 141,
        REG_INPUT = 145,

        // Digital and analog outputs
        REG_OUTPUT_CONTROL1 = 150,
        REG_OUTPUT_CONTROL2 = 151,
        REG_OUTPUT_CONTROL3 = 152,
        REG_OUTPUT_CONTROL4 = 153,
        REG_OUTPUT1 = 154,
        REG_OUTPUT2 = 155,
        REG_OUTPUT3 = 156,
        REG_OUTPUT4 = 157,

        // Analog inputs
        REG_ANALOG1 = 170,
        REG_ANALOG2 = 171,
        REG_ANALOG3 = 172,
        REG_ANALOG4 = 173,

        // Encoder
        REG_ENCODER_CONTROL = 180,
        /// <summary>
        /// REG_ENCODER is four above REG_ENCODER_CONTROL, leaving 181 to 183 unnamed.
        /// </summary>
        REG_ENCODER = 184,

        // Motor 
        REG_MOTOR_POSITION = 200,
        /// <summary>
        /// Speed is at 202 rather than 201, so 201 has no member; 209, between REG_MOTOR_ANGLE and
        /// REG_MOTOR_MAGNETIC_A, is also unnamed.
        /// </summary>
        REG_MOTOR_SPEED = 202,
        REG_MOTOR_TORQUE = 203,
        REG_MOTOR_TORQUE_MAX = 204,
        REG_MOTOR_TORQUE_STOP = 205,
        REG_MOTOR_VD = 206,
        REG_MOTOR_VQ = 207,
        REG_MOTOR_ANGLE = 208,
        REG_MOTOR_MAGNETIC_A = 210,
        REG_MOTOR_MAGNETIC_B = 211,

        // Current regulator
        REG_CURR_IA = 220,
        REG_CURR_IB = 221,
        REG_CURR_ID = 222,
        REG_CURR_IQ = 223,
        REG_CURR_ID_FILTER = 224,
        REG_CURR_IQ_FILTER = 225,
        REG_CURR_ID_KP = 226,
        REG_CURR_ID_KI = 227,
        REG_CURR_IQ_KP = 228,
        REG_CURR_IQ_KI = 229,

        // PID settings
        REG_REG_KP = 300,
        REG_REG_KI = 301,
        REG_REG_KD = 302,
        REG_REG_LIMIT = 303,
        REG_REG_DELAY = 304,
        REG_REG_FRICTION = 305,
        REG_REG_INERTIA = 306,
        REG_REG_DEADBAND = 307,
        REG_REG_ERROR = 308,
        REG_REG_ERROR_MAX = 309,
        REG_REG_OUTPUT = 310,

        // Ramp generator
        REG_RAMP_SPEED = 350,
        REG_RAMP_SPEED_MAX = 351,
        REG_RAMP_ACC = 352,
        REG_RAMP_ACC_MAX = 353,
        REG_RAMP_DEC_MAX = 354,
        REG_RAMP_JERK = 355,

        // Control
        REG_MODE = 400,
        REG_STATUS = 410,
        REG_STATUS_LATCHED = 411,
        REG_STATUS_INPUTS = 412,
        REG_MASK_QUICKSTOP = 413,
        REG_MASK_SHUTDOWN = 414,
        REG_ERROR = 415,

        // Time
        REG_TIME = 420,

        // Targets
        REG_TARGET_INPUT = 450,
        /// <summary>
        /// Target addresses are not all consecutive: 451, 457 and 459 have no member.
        /// </summary>
        REG_TARGET_SELECT = 452,
        REG_TARGET_MUL = 453,
        REG_TARGET_DIV = 454,
        REG_TARGET_OFFSET = 455,
        REG_TARGET_MIN = 456,
        REG_TARGET_MAX = 458,
        REG_TARGET_HYSTERESIS = 460,
        REG_TARGET_FILTER = 461,
        REG_TARGET_PRESENT = 462,

        // Home sequence
        REG_HOME_SEQ1 = 480,
        /// <summary>
        /// Home sequence step n is at 479 + n, so REG_HOME_SEQ4 is 483.
        /// </summary>
        REG_HOME_SEQ2 = 481,
        REG_HOME_SEQ3 = 482,
        REG_HOME_SEQ4 = 483,
        REG_HOME_OFFSET = 490,
        REG_HOME_SPEED = 491,
        REG_HOME_ACC = 492,
        REG_HOME_TORQUE = 493,
        REG_HOME_DONE_MODE = 494,
        REG_HOME_CHANGE = 495,

        // Application
        REG_APPL_CONTROL = 600,
        REG_APPL_STATUS = 601,
        REG_APPL_RUNTIME = 602,
        REG_APPL_VERSION = 603,
        /// <summary>
        /// Application data n is at 619 + n, and debug n below at 639 + n.
        /// </summary>
        REG_APPL_DATA1 = 620,
        REG_APPL_DATA2 = 621,
        REG_APPL_DATA3 = 622,
        REG_APPL_DATA4 = 623,
        REG_APPL_DATA5 = 624,
        REG_APPL_DATA6 = 625,
        REG_APPL_DATA7 = 626,
        REG_APPL_DATA8 = 627,

        // Debug
        REG_DEBUG1 = 640,
        REG_DEBUG2 = 641,
        REG_DEBUG3 = 642,
        REG_DEBUG4 = 643,
        REG_DEBUG5 = 644,
        REG_DEBUG6 = 645,
        REG_DEBUG7 = 646,
        REG_DEBUG8 = 647,

        // Events
        REG_EVENT1_CONTROL = 680,
        /// <summary>
        /// Event n, for n from 1 to 8, has six registers at fixed offsets from 679 + n: control at
        /// +0, trigger register at +20, trigger data at +40, source register at +60, source data at
        /// +80 and destination register at +100. For event 3 these are 682, 702, 722, 742, 762 and
        /// 782.
        /// </summary>
        REG_EVENT2_CONTROL = 681,
        REG_EVENT3_CONTROL = 682,
        REG_EVENT4_CONTROL = 683,
        REG_EVENT5_CONTROL = 684,
        REG_EVENT6_CONTROL = 685,
        REG_EVENT7_CONTROL = 686,
        REG_EVENT8_CONTROL = 687,

        // Event trigger
        REG_EVENT1_TRGREG = 700,
        REG_EVENT2_TRGREG = 701,
        REG_EVENT3_TRGREG = 702,
        REG_EVENT4_TRGREG = 703,
        REG_EVENT5_TRGREG = 704,
        REG_EVENT6_TRGREG = 705,
        REG_EVENT7_TRGREG = 706,
        REG_EVENT8_TRGREG = 707,
        REG_EVENT1_TRGDATA = 720,
        REG_EVENT2_TRGDATA = 721,
        REG_EVENT3_TRGDATA = 722,
        REG_EVENT4_TRGDATA = 723,
        REG_EVENT5_TRGDATA = 724,
        REG_EVENT6_TRGDATA = 725,
        REG_EVENT7_TRGDATA = 726,
        REG_EVENT8_TRGDATA = 727,

        // Event source
        REG_EVENT1_SRCREG = 740,
        REG_EVENT2_SRCREG = 741,
        REG_EVENT3_SRCREG = 742,
        REG_EVENT4_SRCREG = 743,
        REG_EVENT5_SRCREG = 744,
        REG_EVENT6_SRCREG = 745,
        REG_EVENT7_SRCREG = 746,
        REG_EVENT8_SRCREG = 747,
        REG_EVENT1_SRCDATA = 760,
        REG_EVENT2_SRCDATA = 761,
        REG_EVENT3_SRCDATA = 762,
        REG_EVENT4_SRCDATA = 763,
        REG_EVENT5_SRCDATA = 764,
        REG_EVENT6_SRCDATA = 765,
        REG_EVENT7_SRCDATA = 766,
        REG_EVENT8_SRCDATA = 767,

        // Event target
        REG_EVENT1_DSTREG = 780,
        REG_EVENT2_DSTREG = 781,
        REG_EVENT3_DSTREG = 782,
        REG_EVENT4_DSTREG = 783,
        REG_EVENT5_DSTREG = 784,
        REG_EVENT6_DSTREG = 785,
        REG_EVENT7_DSTREG = 786,
        REG_EVENT8_DSTREG = 787,

        // Recorder
        REG_REC_STATE = 900,
        REG_REC_TRIGGER = 901,
        REG_REC_PERIOD = 902,
        REG_REC_PRECEDING = 903,
        REG_REC_OFFSET = 904,
        /// <summary>
        /// Recorder channel n is set at 904 + n, and its memory block starts at n × 1000.
        /// </summary>
        REG_REC_CH1 = 905,
        REG_REC_CH2 = 906,
        REG_REC_CH3 = 907,
        REG_REC_CH4 = 908,

        // Recorder memory
        REG_REC_MEM_CH1 = 1000,
        /// <summary>
        /// Only the first address of each thousand-wide memory block is named, so an address inside
        /// a block such as 1500 has no member. The highest value, 4000, is well inside the ushort
        /// range.
        /// </summary>
        REG_REC_MEM_CH2 = 2000,
        REG_REC_MEM_CH3 = 3000,
        REG_REC_MEM_CH4 = 4000,
    }
}
