/*
 * Drives a weighing indicator over a serial port using fixed-length ASCII frames: STX, the two
 * address bytes '0' '1', a read or write code, a three-letter command, optional six data
 * characters, and ETX. Public getters for weight, set points and SNO go through ReadDoubleData or
 * ReadIntData. Those check the port, hold LockThis while writing a request and reading the
 * STX..ETX reply into a buffer of fixed size, then parse digits at fixed offsets. The set-point
 * setters send a zero-padded six-digit value, wait for any reply, then read the value back to
 * confirm it. Simulation is decided at activation, and in that mode the getters return fixed
 * values without touching the port.
 */
using System;
using Aurora.Api;
using Aurora.Api.Devices;

namespace AuroraCAS
{
    /// <summary>
    /// Port handling, Write, ReadMessage, IsPortOpen and LockThis come from SerialPortDevice; the
    /// overrides here only decide whether the port is opened at all.
    /// </summary>
    public class CAS : SerialPortDevice
    {
        #region ENUM, Constant
        public const byte BYTE_STX = 0x02;//Start character
        public const byte BYTE_ETX = 0x03;//End character
        public const byte BYTE_ACK = 0x06;
        public const byte BYTE_NAK = 0x15;
        public const byte BYTE_PLUS_SIGN  = 0x2B;
        public const byte BYTE_MINUS_SIGN = 0x2D;
        public const byte BYTE_0 = 0x30;
        public const byte BYTE_1 = 0x31;
        public const byte BYTE_5 = 0x35;
        public const byte BYTE_A = 0x41;
        public const byte BYTE_C = 0x43;
        public const byte BYTE_E = 0x45;
        public const byte BYTE_H = 0x48;
        public const byte BYTE_N = 0x4E;
        public const byte BYTE_O = 0x4F;
        public const byte BYTE_P = 0x50;
        public const byte BYTE_S = 0x53;
        public const byte BYTE_T = 0x54;
        public const byte BYTE_CR = 0x0D;//Carriage return
        public const byte BYTE_LF = 0x0A;//Line feed
        public const string CMD_SNO = "SNO";
        public const string CMD_CNO = "CNO";
        public const string CMD_PNO = "PNO";
        public const string CMD_TAR = "TAR";
        public const string CMD_CWT = "CWT";
        public const string CMD_TRS = "TRS";
        public const string CMD_ZER = "ZER";
        public const string CMD_HOL = "HOL";
        public const string CMD_HRS = "HRS";
        public const string CMD_SP1 = "SP1";
        public const string CMD_SP2 = "SP2";
        public const string CMD_STR = "STR";

        public const byte BYTE_REQ_READ  = 0x52;
        public const byte BYTE_REQ_WRITE = 0x57;
        public const byte LENGTH_DEFAULT_MSG        = 0x08; // 메세지 길이(STX + When + Read + Cmd(3) + Lexical(2) + ETX
        public const byte LENGTH_WRITE_REQUEST_MSG  = 0x0E; //  message 길이 (STX + When + Write + Cmd(3) + Lexical(2) + Data(6) +  ETX
        public const byte LENGTH_WRITE_RESPONSE_MSG = 0x09; // message 길이 (STX + When + Read + Cmd(3) + Lexical(2) + ETX
        public const byte LENGTH_SAVE_REQUEST_MSG   = 0x08; //  message 길이 (STX + When + Save + Lexical(2) + ETX;
        public const byte LENGTH_RESPONSE_PNO_MSG   = 0x0A; //PNO read : STX + When + Read + Cmd(3) + PNO(2) + ETX + LF
        public const byte LENGTH_RESPONSE_DEFAULT_MSG = 0x0E; //STX + When + Read + Cmd(3) + Lexical(2) + Data(6) + ETX + LF
        public const byte LENGTH_RESPONSE_CWT_MSG = 0x16; // STX + When + Read + CWT + Lexical(2) + Data(7) + ETX + LF
        public const byte LENGTH_SLAVE_ADDRESS = 0x02;
        public const byte LENGTH_CMD = 0x03; 
        public const byte LENGTH_DATA_INTEGER = 0x05;
        public const byte LENGTH_DATA_DECIMAL_FRACTION = 0x01;
        /// <summary>
        /// Six characters, meaning five integer digits plus one fractional digit. ExtractIntData
        /// reads this many from offset 7, and write requests carry this many data bytes.
        /// </summary>
        public const byte LENGTH_DATA = LENGTH_DATA_INTEGER + LENGTH_DATA_DECIMAL_FRACTION;
        /// <summary>
        /// The seven characters actually read are five digits, the decimal point and one fractional
        /// digit, e.g. "00027.6". ExtractDoubleData takes the sign separately from offset 11.
        /// </summary>
        public const byte LENGTH_DATA_CWT = LENGTH_DATA_INTEGER + LENGTH_DATA_DECIMAL_FRACTION + 1; // (정수5자리 + 소수점 1자리 + 부호 자리)

        public const byte LENGTH_READ_REGISTER_MSG  = 0x11; // ASCII code (0x11)    READ REGISTER        : STX(0x02), WHEN(0x31), READ_CODE(0x41), ADDRESS(2), DATA(6), ETX(0x03)
        public const byte LENGTH_RESPONSE_REGISTER_MSG = 0xFF; // ASCII code (0xFF)    ERROR RESPONSE       : STX(0x02), NAK(0x15), ZONE(2), ERROR CODE(2), ETX(0x03)

        //This variable's value should be always false, except for
        //the case that user want them to be simul mode forcely.
        //In such case, user can check "Simulation Mode" on UI.
        //Also for that case, valid _isSimulBySetting's value should
        //be given during the initialization phase of driver.
        protected bool _isSimulBySetting = false;
        #endregion

        #region  Constructor
        /// <summary>
        /// isSimul seeds _isSimulBySetting, and DoActivate later ORs it with the config flag, so
        /// passing true here cannot be turned off by configuration.
        /// </summary>
        public CAS(string deviceId, bool isSimul)
            : base(deviceId, isSimul)
        {
            DeviceId = deviceId;
            CommType = CommunicationType.Serial;
            Type = DeviceType.Device;

            _isSimulBySetting = isSimul;
        }
        #endregion

        #region - Private Member Variables -
        private CASConfig _CASConfig;
        #endregion

        #region - Device Common -
        /// <summary>
        /// config must be a CASConfig, because the as-cast yields null otherwise and the next line
        /// dereferences it. Returns 0 for success in both modes, or the nonzero code from Open.
        /// </summary>
        protected override int DoActivate(IDeviceConfig config)
        {
            _CASConfig = config as CASConfig;
            // The result is written back to the field, so once simulation is set it stays set
            // across later activations.
            _isSimulBySetting = _CASConfig.IsSimul || _isSimulBySetting;
            IsSimul = _isSimulBySetting;

            // If this device is SIMUL mode forcely, don't need to run below routine which connect to device.
            // Just return true as success to run next step.
            if (IsSimul == true)
            {
                return 0;
            }
            else
            {
                // ConnConfig is cast to SerialConnConfig; CASConfig's constructor supplies one by
                // default.
                int nRet = Open(_CASConfig.ConnConfig as SerialConnConfig);
                if (nRet != DeviceConstants.RET_COM_SUCCESS)
                {
                    return nRet;
                }
            }
            return 0;
        }

        /// <summary>
        /// Mirrors DoActivate: in simulation no port was opened, so nothing is closed.
        /// </summary>
        protected override int DoDeactivate()
        {
            if (IsSimul == true)
            {
                return DeviceConstants.RET_COM_SUCCESS;
            }
            else
            {
                return Close();
            }
        }
        #endregion
        
        // Add Test code for CWT
        public double testCWT()
        {
            double CurrentWeight = 0;
            // Builds a 22-byte CWT reply by hand and runs it through the same parser
            // ReadDoubleData uses. Trace: the sign byte at [11] is '-', and ExtractDoubleData
            // takes "00027.6" from [12..18]. That gives 27 + 6*0.1 = 27.6, and the minus branch
            // below returns -27.6.
            byte[] MsgData = new byte[LENGTH_RESPONSE_CWT_MSG];
            MsgData[0] = BYTE_STX; //STX           [0]
            MsgData[1] = BYTE_0;  //ADD 1st       [1]
            MsgData[2] = BYTE_1;  //ADD2nd        [2]
            MsgData[3] = BYTE_REQ_READ;  //READ           [3]
            MsgData[4] = BYTE_C;  //ASCII 'C'     [4]
            MsgData[5] = 87;  //ASCII 'W'     [5]
            MsgData[6] = BYTE_T;  //ASCII 'T'     [6]
            MsgData[7] = BYTE_S;  //ASCII 'S'     [7]
            // Bytes [7]..[10] sit between the command and the sign, and the parser skips them.
            MsgData[8] = BYTE_T;  //ASCII 'T'     [8]
            MsgData[9] = BYTE_N;  //ASCII 'N'     [9]
            MsgData[10] = BYTE_T; //ASCII 'T'     [10]
            MsgData[11] = BYTE_MINUS_SIGN; //MINUS SIGN    [11]
            MsgData[12] = BYTE_0; //ASCII '0'     [12] 
            MsgData[13] = BYTE_0; //ASCII '0'     [13]
            MsgData[14] = BYTE_0; //ASCII '0'     [14]
            MsgData[15] = 50; //ASCII '2'     [15]
            MsgData[16] = 55; //ASCII '7'     [16]
            MsgData[17] = 46; //ASCII '.'     [17]
            MsgData[18] = 54; //ASCII '6'     [18]
            MsgData[19] = 107;//ASCII 'k'     [19]
            MsgData[20] = 103;//ASCII 'g'     [20]
            MsgData[21] = BYTE_ETX; //ETX            [21]

            byte signOfData = 0;
            CurrentWeight = ExtractDoubleData(MsgData, CMD_CWT, out signOfData);
            // ExtractDoubleData returns only the magnitude, so the sign is applied here; any byte
            // other than '+' or '-' leaves the value positive.
            if (signOfData == BYTE_PLUS_SIGN)
                CurrentWeight = 1.0 * CurrentWeight;
            else if (signOfData == BYTE_MINUS_SIGN) // is minus
                CurrentWeight = -1.0 * CurrentWeight;

            return CurrentWeight;
        }

        /// <summary>
        /// Collapses every error into 0, so callers cannot tell a failed read from a true zero
        /// reading; GetCWT exposes the status code.
        /// </summary>
        public double GetCurrentWeight()
        {
            double CurrentWeight = 0.0;
            if(GetCWT(out CurrentWeight)==DeviceConstants.RET_COM_SUCCESS)
                return CurrentWeight;
            else
                return 0;
            
        }

        /// <summary>
        /// In simulation this reports 0 without touching the port; otherwise it sends a CWT read
        /// and returns ReadDoubleData's status.
        /// </summary>
        public int GetCWT(out double cwt)
        {
            int nRet = 0;

            if (IsSimul == true)
            {
                cwt = 0;
                nRet = DeviceConstants.RET_COM_SUCCESS;
            }
            else
                nRet = ReadDoubleData(CMD_CWT, out cwt);

            return nRet;
        }
        
        /// <summary>
        /// Returns SP1, or 0 on any error.
        /// </summary>
        public int GetLowLimit()
        {
            int Lowlimit = 0;
            if (GetSP1(out Lowlimit) == DeviceConstants.RET_COM_SUCCESS)
                return Lowlimit;
            else
                return 0;
        }

        /// <summary>
        /// Returns SP2, or 0 on any error.
        /// </summary>
        public int GetHighLimit()
        {
            int Highlimit = 0;
            if (GetSP2(out Highlimit) == DeviceConstants.RET_COM_SUCCESS)
                return Highlimit;
            else
                return 0;
        }
        //Sp1 : MinWeight
        public int GetSP1(out int Sp1)
        {
            int nRet = 0;

            if (IsSimul == true)
            {
                Sp1 = 0;
                nRet = DeviceConstants.RET_COM_SUCCESS;
            }
            else
                nRet = ReadIntData(CMD_SP1, out Sp1);

            return nRet;
        }
        //Sp2 : Max Weight
        public int GetSP2(out int Sp2)
        {
            int nRet = 0;

            if (IsSimul == true)
            {
                // The fixed simulation values differ: SP1 reads 0 and SP2 reads 10.
                Sp2 = 10;
                nRet = DeviceConstants.RET_COM_SUCCESS;
            }
            else
                nRet = ReadIntData(CMD_SP2, out Sp2);

            return nRet;
        }

        /// <summary>
        /// Formats value as six zero-padded digits (e.g. 20 -&gt; "000020"), sends it in a write
        /// frame and waits for the 9-byte reply, then reads SP1 back. Success requires the
        /// read-back to equal value. A failed write, an empty reply or a mismatch all return
        /// ERR_COMM_TIMEOUT.
        /// </summary>
        public int SetSP1(int value)
        {
            string stValue = ConvertDataIntToString(value);

            // Send Set Msg
            if (base.IsPortOpen() == false)
            {
                Log.E("Serial Port is NOT Open!", "SetSP1");
                return DeviceConstants.ERR_DEVICE_OR_DRIVER_NOT_INITIALIZED;
            }

            lock (LockThis)
            {
                byte[] msgWrite = CreateWriteRequestMsg(CMD_SP1, stValue);
                if (Write(msgWrite) == true)
                {
                    // Set Msg는 응답으로 수신 메세지가 길이가 9로 설정됨 
                    // 벤더사 매뉴얼팩 참조
                   byte[] Receive_Msg = new byte[LENGTH_WRITE_RESPONSE_MSG]; // write msg를 보낸 다음 장비가 쓰기만 했을 경우 9가 들어옴
                   // The reply content is not parsed; any read of at least one byte counts as
                   // acknowledged.
                   int b_length =base.ReadMessage(Receive_Msg, BYTE_STX, BYTE_ETX);//몇 비트의 데이터가 들어왔는지
                   if (b_length<1)
                   {
                        Log.E("ReadError", "SetSP1");
                        return DeviceConstants.ERR_COMM_TIMEOUT;
                   }
                }
                else
                    return DeviceConstants.ERR_COMM_TIMEOUT;
                
            }
            int Sp1 = 0;
            
            // Runs after the lock is released, and GetSP1 takes the lock again inside ReadIntData.
            // Its status code is not checked; only the value comparison decides the result.
            GetSP1(out Sp1);
            if (value == Sp1)
                return DeviceConstants.RET_COM_SUCCESS;
            else 
                return DeviceConstants.ERR_COMM_TIMEOUT;
        }

        /// <summary>
        /// Same sequence as SetSP1, applied to SP2 and verified through GetSP2.
        /// </summary>
        public int SetSP2(int value)
        {
            string stValue = ConvertDataIntToString(value);

            // Send Set Msg
            if (base.IsPortOpen() == false)
            {
                Log.E("Serial Port is NOT Open!", "SetSP2");
                return DeviceConstants.ERR_DEVICE_OR_DRIVER_NOT_INITIALIZED;
            }

            lock (LockThis)
            {
                byte[] msgWrite = CreateWriteRequestMsg(CMD_SP2, stValue);
                if (Write(msgWrite) == true)
                {
                    // Set Msg는 응답으로 수신 메세지가 길이가 9로 설정됨 
                    // 벤더사 매뉴얼팩 참조
                    byte[] Receive_Msg = new byte[LENGTH_WRITE_RESPONSE_MSG];
                    int b_length = base.ReadMessage(Receive_Msg, BYTE_STX, BYTE_ETX);
                    if (b_length < 1)
                    {
                        Log.E("ReadError", "SetSP2");
                        return DeviceConstants.ERR_COMM_TIMEOUT;
                    }
                }
                else
                    return DeviceConstants.ERR_COMM_TIMEOUT;

            }
            int Sp2 = 0;
            GetSP2(out Sp2);
            if (value == Sp2)
                return DeviceConstants.RET_COM_SUCCESS;
            else
                return DeviceConstants.ERR_COMM_TIMEOUT;
        }
                
        /// <summary>
        /// Six-digit integer read of SNO; returns 0 in simulation.
        /// </summary>
        public int GetSNO(out int SNO)
        {
            int nRet = 0;

            if (IsSimul == true)
            {
                SNO = 0;
                nRet = DeviceConstants.RET_COM_SUCCESS;
            }
            else
                nRet = ReadIntData(CMD_SNO, out SNO);

            return nRet;
        }

        /// <summary>
        /// Sends a read frame for cmd under LockThis, reads the reply into a 22-byte buffer sized
        /// for the CWT layout, and parses it at fixed offsets. readData is set to 0 first so that
        /// every early return leaves a defined value. Returns the not-initialized code if the port
        /// is closed, and ERR_COMM_TIMEOUT if the write fails or nothing is read.
        /// </summary>
        private int ReadDoubleData(string cmd, out double readData)
        {
            readData = 0;

            // Send Get Msg
            if (base.IsPortOpen() == false)
            {
                Log.E("Serial Port is NOT Open!", "ReadDoubleData");
                return DeviceConstants.ERR_DEVICE_OR_DRIVER_NOT_INITIALIZED;
            }

            // Holding the lock across both the write and the read keeps a request from another
            // thread using LockThis from interleaving with this exchange.
            lock (LockThis)
            {
                byte[] msgRead = CreateReadRequestMsg(cmd);
                if (Write(msgRead) == true)
                {
                    byte[] Receive_Msg = new byte[LENGTH_RESPONSE_CWT_MSG];
                    int b_length = base.ReadMessage(Receive_Msg, BYTE_STX, BYTE_ETX);
                    if (b_length < 1)
                    {
                        Log.E("ReadError", "ReadDoubleData");
                        return DeviceConstants.ERR_COMM_TIMEOUT;
                    }

                    byte signOfData = 0;
                    readData = ExtractDoubleData(Receive_Msg, cmd, out signOfData);
                    // Only '-' flips the value; '+' or anything else stays positive.
                    if (signOfData == BYTE_MINUS_SIGN) // is minus
                        readData = -1.0 * readData;
                }
                else
                    return DeviceConstants.ERR_COMM_TIMEOUT;
            }
            return DeviceConstants.RET_COM_SUCCESS;
        }

        /// <summary>
        /// Same exchange as ReadDoubleData but for six-digit integers; PNO replies get a 10-byte
        /// buffer and every other command the 14-byte default.
        /// </summary>
        private int ReadIntData(string cmd, out int readData)
        {
            readData = 0;

            // Send Get Msg
            if (base.IsPortOpen() == false)
            {
                Log.E("Serial Port is NOT Open!", "ReadIntData");
                return DeviceConstants.ERR_DEVICE_OR_DRIVER_NOT_INITIALIZED;
            }

            lock (LockThis)
            {
                byte[] msgRead = CreateReadRequestMsg(cmd);
                if (Write(msgRead) == true)
                {
                    byte[] Receive_Msg;
                    if (cmd == CMD_PNO)
                        Receive_Msg = new byte[LENGTH_RESPONSE_PNO_MSG];
                    else
                        Receive_Msg = new byte[LENGTH_RESPONSE_DEFAULT_MSG];

                    int b_length = base.ReadMessage(Receive_Msg, BYTE_STX, BYTE_ETX);
                    if (b_length < 1)
                    {
                        Log.E("ReadError", "ReadIntData");
                        return DeviceConstants.ERR_COMM_TIMEOUT;
                    }
                    readData = ExtractIntData(Receive_Msg, cmd);
                }
                else
                    return DeviceConstants.ERR_COMM_TIMEOUT;
            }
            return DeviceConstants.RET_COM_SUCCESS;
        }

        /// <summary>
        /// Reads fixed positions whatever cmd is: the sign at [11], then seven characters from
        /// [12], so it matches only the CWT reply layout.
        /// </summary>
        private double ExtractDoubleData(byte[] msg, string cmd, out byte sign)
        {
            sign = msg[11];//부호 자리는 11번째
            // Each ASCII byte maps to one char, so string offsets equal byte offsets.
            string values = System.Text.Encoding.Default.GetString(msg);
            string value = values.Substring(12, LENGTH_DATA_CWT);
            return ConvertDataStringToDouble(value);
        }

        /// <summary>
        /// Data starts at [7], right after STX, the two address bytes, the read code and the
        /// three-letter command; e.g. "000040" yields 40.
        /// </summary>
        private int ExtractIntData(byte[] msg, string cmd)
        {
            string values = System.Text.Encoding.Default.GetString(msg);
            string value = values.Substring(7, LENGTH_DATA);
            return ConvertDataStringToInt(value);
        }
                
        private static int ConvertDataStringToInt(string valueStr)
        {
            // Convert.ToInt32 throws FormatException if the six characters are not a valid
            // integer, and the callers do not catch it.
            return Convert.ToInt32(valueStr);
        }

        /// <summary>
        /// Expects "IIIII.F": indexes 0-4 are the integer part, index 5 (the point) is skipped and
        /// index 6 gives tenths, e.g. "00027.6" -&gt; 27 + 0.6.
        /// </summary>
        private static double ConvertDataStringToDouble(string valueStr)
        {
            string value1 = valueStr.Substring(0, LENGTH_DATA_INTEGER);
            string value2 = valueStr.Substring(6, LENGTH_DATA_DECIMAL_FRACTION);
            return (Convert.ToDouble(value1) + (Convert.ToDouble(value2) * 0.1));
        }

        #region "Read Reg"

        /// <summary>
        /// Builds the 8-byte read frame, e.g. for CWT: STX '0' '1' READ 'C' 'W' 'T' ETX. Only the
        /// first three bytes of cmd are copied, and a shorter cmd makes Array.Copy throw.
        /// </summary>
        private byte[] CreateReadRequestMsg(string cmd)
        {
            byte[] msg = new byte[LENGTH_DEFAULT_MSG];
            byte[] byteRead = System.Text.Encoding.Default.GetBytes(cmd);

            msg[0] = BYTE_STX; //STX
            msg[1] = BYTE_0; //ADD 1st
            msg[2] = BYTE_1; //ADD2nd
            msg[3] = BYTE_REQ_READ; //READ
            Array.Copy(byteRead, 0, msg, 4, LENGTH_CMD);
            msg[msg.Length - 1] = BYTE_ETX; //ETX

            return msg;
        }

        #endregion
        #region "Write Reg"

        /// <summary>
        /// Builds the 14-byte write frame: STX, address '0' '1', the WRITE code, the command at
        /// [4..6], six data bytes at [7..12] and ETX at [13]. writeData must be at least six bytes
        /// or Array.Copy throws.
        /// </summary>
        private byte[] CreateWriteRequestMsg(string cmd, string writeData)
        {
            byte[] msg = new byte[LENGTH_WRITE_REQUEST_MSG];
            byte[] byteCmd = System.Text.Encoding.Default.GetBytes(cmd);
            var byteWriteData = System.Text.Encoding.Default.GetBytes(writeData);
            msg[0] = BYTE_STX; //STX
            msg[1] = BYTE_0; //ADD 1st
            msg[2] = BYTE_1; //ADD2nd
            msg[3] = BYTE_REQ_WRITE; //WRITE
            Array.Copy(byteCmd, 0, msg, 4, LENGTH_CMD);
            Array.Copy(byteWriteData, 0, msg, 7, LENGTH_DATA);
            msg[msg.Length - 1] = BYTE_ETX; //ETX

            return msg;
        }

        private static string ConvertDataIntToString(int value)
        {
            // Pads to at least six digits, e.g. 7 -> "000007".
            return String.Format("{0:000000}", value);
        }
        #endregion
    }
}
