/*
 * Declares the control surface for an OCT device: scanning, source current, FPGA registers and
 * settings, low-speed AD channels, TEC status, the VDL stepper, configuration and connection
 * handling. Most methods return a uint status code and pass results back through ref parameters,
 * and GetCErrorString takes such a code and returns text. Only signatures are declared, so the
 * meaning of each code is set by the implementing class.
 */
namespace ValvoVan
{
    /// <summary>
    /// Public interface for controlling an OCT device.
    /// </summary>
    public interface IValvoVan
    {
        uint StartScan();
        uint StopScan();
        uint SourceCurrentOn();
        uint SourceCurrentOff();
        int GetNumberOfOCTDevicesPresent();
        bool ConnectToOCTDevice(int DeviceNum);
        uint GetFirmwareVersion(ref string FirmwareVersion);
        uint GetSerialNum(ref string SerialNum);
        /// <summary>
        /// StatusArray and StatusWordsReturned are filled together, so the count gives how many
        /// array entries hold data.
        /// </summary>
        uint GetSystemStatus(ref uint[] StatusArray, ref uint StatusWordsReturned);
        uint FPGAADCEnable(bool Enable);
        uint GetSystemType(ref uint SystemType, ref string SystemTypeString);
        uint GetSystemTypeAndBoardVersion(ref uint SystemType, ref uint BoardVersion, ref string SystemTypeString, ref string BoardVersionString);
        void GetCErrorString(uint ErrorCode, ref string ErrorString);
        uint SetClockDelay(uint Delay);
        uint GetClockDelay(ref uint Delay);
        /// <summary>
        /// RawVals, ScaledVals and FieldNames are parallel arrays of the same channels, and
        /// ChannelsReturned gives their used length.
        /// </summary>
        uint GetLowSpeedAD(ref uint[] RawVals, ref float[] ScaledVals, ref string[] FieldNames, ref uint ChannelsReturned);
        /// <summary>
        /// ReadLowSpeedAD returns only a count. GetLowSpeedADOneChannel then takes a channel index
        /// in place of arrays and returns no status code.
        /// </summary>
        uint ReadLowSpeedAD(ref uint ChannelsReturned);
        void GetLowSpeedADOneChannel(uint Channel, ref uint RawVal, ref float ScaledVal, ref string FieldName);
        /// <summary>
        /// ReadFPGARegisters and ReadSystemStatus pair the same way with GetOneFPGARegister and
        /// GetOneSystemStatus, which take an index.
        /// </summary>
        uint ReadFPGARegisters(ref uint RegisteresReturned);
        void GetOneFPGARegister(uint RegNum, ref uint RegVal);
        void GetOneFPGARegisterName(uint RegNum, ref string RegName);
        uint SetFPGARegister(uint RegNum, uint RegVal);
        uint GetFPGARegister(uint Regnum, ref uint Regval);
        uint SendFPGAData(ushort[] FPGAData, int nWords, uint Location, uint StartAddr);
        uint ReadSystemStatus(ref uint StatusWordsReturned);
        void GetOneSystemStatus(uint StatusIndex, ref uint StatusValue);
        /// <summary>
        /// The leading ref values are single readings. TECTemps, TECTimes and TECStates are
        /// parallel arrays whose used length is PointsReturned.
        /// </summary>
        uint GetTECStatus(ref uint LaserTECState, ref uint CountsInRange, ref uint CountsWarmingUp, ref uint CountsOutOfRange, ref uint TECError, ref int TECTemp, ref uint PointsReturned, ref int[] TECTemps, ref uint[] TECTimes, ref uint[] TECStates);
        /// <summary>
        /// FPGA settings travel as an int array with a separate count, and the same shape is used
        /// for files and for the device.
        /// </summary>
        uint WriteFPGASettingsToLocalFile(string filename, ref int[] FPGASettings, uint NumFPGASettings);
        uint ReadFPGASettingsFromLocalFile(string filename, ref int[] FPGASettings, ref uint NumFPGASettings);
        uint SendFPGASettingsToDevice(ref int[] FPGASettings, uint NumFPGASettings);
        uint GetFPGASettingsFromDevice(ref int[] FPGASettings, ref uint NumFPGASettings);
        uint GetFPGASettingNamesFromFile(string filename, ref string[] FPGASettingNames, ref uint NumFPGASettings);
        uint GetFPGASettingNamesFromDevice(ref string[] FPGASettingNames, ref uint NumFPGASettings);
        uint GetLaserOnTime(ref uint LaserOnTimeSeconds);
        uint GetSystemOnTime(ref uint LaserOnTimeSeconds);
        uint HomeVDL();
        uint MoveRelVDL(float Position, float Speed);
        uint MoveAbsVDL(float Position, float Speed);
        /// <summary>
        /// All stepper readings come back through ref parameters, with Error separate from the uint
        /// return value.
        /// </summary>
        uint GetStepperStatus(ref float Position, ref float Target, ref float Speed, ref uint State, ref bool HomeSwitch, ref bool LimitSwitch, ref int ErrorFromLastHome, ref uint LastMoveTime, ref uint Error);
        void StartDAQInterface();
        bool IsOCTDeviceConnected();
        bool CheckIfOCTDevicePresent();
        bool CheckIfDAQPresent();
        void CloseConnections();
        void ShutdownOCTControl();
        uint StartNetworkControlInterface();
        uint StopNetworkControlInterface();
        uint SwitchConfiguration(int ConfigNumber);
        uint GetConfiguration(ref int ConfigNumber);
        uint SetPointingLaserEnable(bool PointingLaserOn);
        uint GetPointingLaserEnable(ref bool PointingLaserOn);
    }
}
