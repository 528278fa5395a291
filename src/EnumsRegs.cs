//*************************
//*** ENUMS
//*************************


namespace RalraRex.Models
{
    public enum EnSerialByteOrder
    {
        LSB_FIRST = 0,
        MSB_FIRST = 1
    }

    public enum RegMode : ushort
    {
    	Off				= 0,
    	Reset			= 1,
    	Shutdown		= 4,
    	QuickStop		= 5,
    	Firmware		= 6,
    	Factory			= 7,
    	Reload			= 8,
    	Store			= 9,

    	// positive voltage, sign determines direction
    	PWM				= 10,

    	// incremental, (rotor-)position, -speed and -torque control
    	Position		= 20,
    	PositionRamp	= 21,
    	Speed			= 30,
    	SpeedRamp		= 31,
    	SpeedPosition	= 32,
    	SpeedPositionRamp = 33,
    	Torque			= 40,

    	// set coil current direct: the sign determines the direction
    	Forced			= 50,        
        
        Beep			= 60,
        
        Homing			= 70,

        CalibrateSensor	= 100,

        DemoOn			= 200,
        DemoOff			= 201
    }

    public enum RegError : ushort
    {
    	ERR_NONE					= 0x00,
    	ERR_INTERN					= 0x01,
    	ERR_INTERN_OVERRUN			= 0x02,
    	ERR_COMM					= 0x1000 | 0x01,
    	ERR_COMM_REGISTER			= 0x1000 | 0x02,
    	ERR_COMM_MB_PARITY			= 0x1100 | 0x01,
    	ERR_COMM_MB_FRAMING			= 0x1100 | 0x02,
    	ERR_COMM_MB_OVERRUN			= 0x1100 | 0x03,
        ERR_COMM_MB_CHECKSUM		= 0x1100 | 0x04,
        ERR_COMM_MB_FUNCTION		= 0x1100 | 0x05,
        ERR_COMM_MB_DIAGNOSTIC		= 0x1100 | 0x06,        
    	ERR_CURRENT					= 0x2000 | 0x01,
    	ERR_SUPPLY_LOW				= 0x3000 | 0x01,
    	ERR_SUPPLY_HIGH				= 0x3000 | 0x02,
    	ERR_TEMP_ELECTRONICS		= 0x4000 | 0x01,
    	ERR_TEMP_MOTOR				= 0x4000 | 0x02,
    	ERR_TORQUE					= 0x5000 | 0x01,
    	ERR_LOCKED					= 0x6000 | 0x01,
    	ERR_REGULATOR				= 0x7000 | 0x01
    }

    public enum RegEncoder : ushort
    {    	
    	ENCODER_QUADRATURE = 0,
    	ENCODER_STEPDIR = 1,
    	ENCODER_FILTER_NONE = 0,
    	ENCODER_FILTER_MID = 3,
    	ENCODER_FILTER_MAX = 7,
    	ENCODER_DIR_POS = 0,
        ENCODER_DIR_NEG = 1
    }

    public enum RegOutputControl : ushort
    {
    	// include into SmOutputControl settings	
    	OUTPUT_ACTIVE_LOW = 0,
    	OUTPUT_ACTIVE_HIGH = 1,
        OUTPUT_PULLUP = 4,
    	OUTPUT_PULLDOWN = 8,

    	// configure output type
    	OUTPUT_DIGITAL = 0,
    	OUTPUT_PULSE_SHORT = 1 << 4,  // sends a 10us high pulse on low to high transition
    	OUTPUT_PULSE_LONG = 2 << 4,   // sends a 100us high pulse on low to high transition
    	OUTPUT_PWM_16 = 3 << 4,       // maintains high level for indicated value * 50us, pauses 100ms, then restarts the high pulse
    	OUTPUT_PWM_14 = 4 << 4,
    	OUTPUT_PWM_12 = 5 << 4,
    	OUTPUT_PWM_10 = 6 << 4,
    	OUTPUT_RCSERVO = 7 << 4       // maintains high level for indicated value * 1us, pauses 20ms before next pulse. (saves RAM for assumed register _OUTPUTX), valid value range is 1000..2000.
    }

    public enum RegHome : ushort
    {
    	HOME_COND_NONE = 0,
    	HOME_COND_TORQUE = 1,
    	HOME_COND_IN1 = 2,
    	HOME_COND_IN2 = 3,
    	HOME_COND_IN3 = 4,
    	HOME_COND_IN4 = 5,
    	HOME_COND_IN5 = 6,
    	HOME_COND_IN6 = 7,
    	HOME_COND_IN7 = 8,
    	HOME_COND_IN8 = 9,

    	HOME_DIR_POS = 0,
    	HOME_DIR_NEG = 1,
    	
    	HOME_POL_LOW = 0,
    	HOME_POL_HIGH = 1,
    	
    	HOME_FILTER_NONE = 0,
    	HOME_FILTER_MID = 7,
    	HOME_FILTER_MAX = 15,
    }

    public enum RegEventOp : ushort
    {
        EVENT_OP_NONE = 0,
        EVENT_OP_EQUAL = 1,
        EVENT_OP_NOTEQUAL = 2,
        EVENT_OP_LESS = 3,
        EVENT_OP_GREATER = 4,
        EVENT_OP_OR = 5,
        EVENT_OP_NOR = 6,
        EVENT_OP_AND = 7,
        EVENT_OP_NAND = 8,
        EVENT_OP_XOR = 9,
        EVENT_OP_NXOR = 10,
        EVENT_OP_ADD = 11,
        EVENT_OP_SUB = 12,
        EVENT_OP_MUL = 13,
        EVENT_OP_DIV = 14
    }

    public enum RegEventTrig : ushort
    {
        EVENT_TRIG_HIGH = 0,
        EVENT_TRIG_EDGE = 1,
        EVENT_TRIG_REPEAT = 2
    }
   
    public enum RegRecState : ushort
    {
    	Idle		= 0,
    	Continuous	= 1,
    	Single		= 2,
    	Trigger		= 3
        
        
        
    }
    public enum EnCommMode { BLE=0, Socket }

    //enum in order of the register id's
    public enum CommonRegisters : ushort
    {
        REG_VER_PARAMETERS = 1,
        REG_VER_FIRMWARE = 2,
        REG_VER_HARDWARE = 3,
        REG_MODEL_NAME = 10,
        REG_SERIAL_NUMBER=20,
        REG_ADDRESS=50,
    }
}
