using System;
using System.IO;
using System.Security.Permissions;
using System.Windows.Forms;
using System.Diagnostics;
using System.Linq;

namespace ValvoVan
{
    public partial class ValvoVan : System.Windows.Forms.UserControl, IValvoVan
    {
        #region With all v's err's (miscellaneaous functions we had to add along the way)

        #region public uint AreOtherBoardsAttached (and other attached board functions)
        /// <summary>
        /// 
        /// Is another board attached on comm port 1 or 2.  Returns false if 
        /// nothing found.  Not critically time-demanding, so normal lockout
        /// is OK so we can use with the DLL interface, not just the user interface. 
        /// 
        /// </summary>
        /// <param name="BoardOnComm1">Board is on comm port 1</param>
        /// <param name="BoardOnComm2">Board is on comm port 2</param>
        /// <returns></returns>
        public uint AreOtherBoardsAttached(ref bool BoardOnComm1, ref bool BoardOnComm2)
        {
            // Any value above zero in Reg1 or Reg2 counts as a board present; on a comm or
            // response error both flags are left exactly as the caller passed them in.
            byte[] ReturnedDataArray = new byte[100];
            byte[] DataToSend = new byte[100];
            uint DataOutCount = 0;

            // Send the command, check for timeout, and extract error and response(s)
            uint CommAndTimeoutErrors;
            uint Reg1 = 0;
            uint Reg2 = 0;
            uint Reg3 = 0;
            uint Reg4 = 0;
            uint Reg5 = 0;
            uint Reg6 = 0;
            uint RespErr = 0;

            CommAndTimeoutErrors = SendCommand(COMMAND_IDs.ARE_OTHER_BOARDS_ATTACHED, 0, 0, ref Reg1, ref Reg2, ref Reg3, ref Reg4, ref Reg5, ref Reg6,
                                               ref DataToSend, ref ReturnedDataArray, ref DataOutCount, ref RespErr, false);

            // Transport and timeout errors are checked before the board's own response error, so a
            // failed exchange never reports a stale RespErr.
            if (CommAndTimeoutErrors != 0)
            {
                return CommAndTimeoutErrors;
            }
            else if (RespErr != 0)
            {
                return RespErr;
            }

            // Only zero means absent, so a count of 2 on a port still gives true.
            if (Reg1 > 0) BoardOnComm1 = true;
            else BoardOnComm1 = false;

            if (Reg2 > 0) BoardOnComm2 = true;
            else BoardOnComm2 = false;


            return 0;

        }
        #endregion


        #region public uint MoveRelStepper, StopStepper, etc.
        /// <summary>
        /// 
        /// Move the Tunable Lens a given relative positive or negative amount with a speed/velocity, in rev/s
        /// 
        /// </summary>
        /// <param name="Position">About we wish to move.  Negative allowed</param>
        /// <param name="Speed">Speed/Velocity at which you want to move, in Revs/s.  No negative speeds allowed</param>
        /// <returns></returns>
        public uint MoveRelStepper(float Position, float Speed)
        {
            byte[] ReturnedDataArray = new byte[100];
            byte[] DataToSend = new byte[100];
            uint DataOutCount = 0;

            // Send the command, check for timeout, and extract error and response(s)
            uint CommAndTimeoutErrors;
            uint Reg1 = 0;
            uint Reg2 = 0;
            uint Reg3 = 0;
            uint Reg4 = 0;
            uint Reg5 = 0;
            uint Reg6 = 0;
            uint RespErr = 0;

            // Floats go through SingleToU32 so each one fits a 32-bit register slot; the board
            // receives Position in Reg1 and Speed in Reg2.
            Reg1 = SingleToU32(Position);
            Reg2 = SingleToU32(Speed);

            // Relative lens move; a negative Position moves backwards, and the sign of Speed is
            // not checked here.
            CommAndTimeoutErrors = SendCommand(COMMAND_IDs.MOVE_REL_STEPPER_MOTOR, 0, 0, ref Reg1, ref Reg2, ref Reg3, ref Reg4, ref Reg5, ref Reg6,
                                               ref DataToSend, ref ReturnedDataArray, ref DataOutCount, ref RespErr, false);

            if (CommAndTimeoutErrors != 0)
            {
                return CommAndTimeoutErrors;
            }
            else if (RespErr != 0)
            {
                return RespErr;
            }


            return 0;

        }

        /// <summary>
        /// 
        /// Stop and cancel any pending VDL moves.  Used mostly in case of error.
        /// 
        /// </summary>
        /// <returns></returns>
        public uint StopVDL()
        {
            byte[] ReturnedDataArray = new byte[100];
            byte[] DataToSend = new byte[100];
            uint DataOutCount = 0;

            // Send the command, check for timeout, and extract error and response(s)
            uint CommAndTimeoutErrors;
            uint Reg1 = 0;
            uint Reg2 = 0;
            uint Reg3 = 0;
            uint Reg4 = 0;
            uint Reg5 = 0;
            uint Reg6 = 0;
            uint RespErr = 0;

            // This VDL stop uses its own function code, separate from the lens stop (137); the two
            // are not interchangeable.
            CommAndTimeoutErrors = SendCommand(COMMAND_IDs.STOP_VDL, 0, 0, ref Reg1, ref Reg2, ref Reg3, ref Reg4, ref Reg5, ref Reg6,
                                               ref DataToSend, ref ReturnedDataArray, ref DataOutCount, ref RespErr, false);

            if (CommAndTimeoutErrors != 0)
            {
                return CommAndTimeoutErrors;
            }
            else if (RespErr != 0)
            {
                return RespErr;
            }



            return 0;

        }

        /// <summary>
        /// 
        /// Stop and cancel any pending motor moves.  Used mostly in case of error.
        /// 
        /// </summary>
        /// <returns></returns>
        public uint StopStepper()
        {
            byte[] ReturnedDataArray = new byte[100];
            byte[] DataToSend = new byte[100];
            uint DataOutCount = 0;

            // Send the command, check for timeout, and extract error and response(s)
            uint CommAndTimeoutErrors;
            uint Reg1 = 0;
            uint Reg2 = 0;
            uint Reg3 = 0;
            uint Reg4 = 0;
            uint Reg5 = 0;
            uint Reg6 = 0;
            uint RespErr = 0;

            // Stop for the tunable lens stepper; the VDL has a separate stop command (376).
            CommAndTimeoutErrors = SendCommand(COMMAND_IDs.STOP_STEPPER, 0, 0, ref Reg1, ref Reg2, ref Reg3, ref Reg4, ref Reg5, ref Reg6,
                                               ref DataToSend, ref ReturnedDataArray, ref DataOutCount, ref RespErr, false);

            if (CommAndTimeoutErrors != 0)
            {
                return CommAndTimeoutErrors;
            }
            else if (RespErr != 0)
            {
                return RespErr;
            }

            return 0;

        }


        /// <summary>
        /// 
        /// Move the Tunable Lens to an absolute positive position with a speed/velocity, in rev/s
        /// 
        /// </summary>
        /// <param name="Position">Absolute position to move to</param>
        /// <param name="Speed">Speed/Velocity at which you want to move, in Revs/s.  No negative speeds allowed</param>
        /// <returns></returns>
        public uint MoveAbsStepper(float Position, float Speed)
        {
            byte[] ReturnedDataArray = new byte[100];
            byte[] DataToSend = new byte[100];
            uint DataOutCount = 0;

            // Send the command, check for timeout, and extract error and response(s)
            uint CommAndTimeoutErrors;
            uint Reg1 = 0;
            uint Reg2 = 0;
            uint Reg3 = 0;
            uint Reg4 = 0;
            uint Reg5 = 0;
            uint Reg6 = 0;
            uint RespErr = 0;

            // Same register layout as the relative move (Reg1 position, Reg2 speed); only the
            // function code (133 rather than 134) selects absolute motion.
            Reg1 = SingleToU32(Position);
            Reg2 = SingleToU32(Speed);


            CommAndTimeoutErrors = SendCommand(COMMAND_IDs.MOVE_ABS_STEPPER_MOTOR, 0, 0, ref Reg1, ref Reg2, ref Reg3, ref Reg4, ref Reg5, ref Reg6,
                                               ref DataToSend, ref ReturnedDataArray, ref DataOutCount, ref RespErr, false);

            if (CommAndTimeoutErrors != 0)
            {
                return CommAndTimeoutErrors;
            }
            else if (RespErr != 0)
            {
                return RespErr;
            }


            return 0;

        }

        /// <summary>
        /// 
        /// Move the tunable lens to the most recently measured zero crossing position (i.e. home)
        /// 
        /// </summary>
        /// <returns></returns>
        public uint HomeStepper()
        {
            byte[] ReturnedDataArray = new byte[100];
            byte[] DataToSend = new byte[100];
            uint DataOutCount = 0;

            // Send the command, check for timeout, and extract error and response(s)
            uint CommAndTimeoutErrors;
            uint Reg1 = 0;
            uint Reg2 = 0;
            uint Reg3 = 0;
            uint Reg4 = 0;
            uint Reg5 = 0;
            uint Reg6 = 0;
            uint RespErr = 0;


            // No arguments; the board homes to its own stored zero-crossing position.
            CommAndTimeoutErrors = SendCommand(COMMAND_IDs.HOME_STEPPER_MOTOR, 0, 0, ref Reg1, ref Reg2, ref Reg3, ref Reg4, ref Reg5, ref Reg6,
                                               ref DataToSend, ref ReturnedDataArray, ref DataOutCount, ref RespErr, false);

            if (CommAndTimeoutErrors != 0)
            {
                return CommAndTimeoutErrors;
            }
            else if (RespErr != 0)
            {
                return RespErr;
            }


            return 0;

        }


        /// <summary>
        /// 
        /// Request Status from stepper.  Format is:
        /// 
        /// Reg1 = Position, in rev
        /// Reg2 = Target position, in rev
        /// Reg3 = Speed, 
        /// Reg4 = Bit flags, including:
        ///   Bits 0-7   = State
        ///   Bits 8-15  = Home switch
        ///   Bits 16-23 = Limit switch
        ///   Bits 24-31 = Error
        /// Reg5 = Error from last home
        /// Reg6 = Last move time
        ///   
        /// </summary>
        /// <param name="State"></param>
        /// <param name="Error"></param>
        /// <returns></returns>
        public uint GetStepperStatus(ref float Position, ref float Target, ref float Speed, ref uint State, ref bool HomeSwitch, ref bool LimitSwitch,
                                  ref int ErrorFromLastHome, ref uint LastMoveTime, ref uint Error)
        {
            // Every output is written before the error check, so on failure the caller still
            // receives values decoded from whatever the registers hold (all zero if SendCommand
            // left them untouched).
            byte[] ReturnedDataArray = new byte[100];
            byte[] DataToSend = new byte[100];
            uint DataOutCount = 0;

            // Send the command, check for timeout, and extract error and response(s)
            uint CommAndTimeoutErrors;
            uint Reg1 = 0;
            uint Reg2 = 0;
            uint Reg3 = 0;
            uint Reg4 = 0;
            uint Reg5 = 0;
            uint Reg6 = 0;
            uint RespErr = 0;

            CommAndTimeoutErrors = SendCommand(COMMAND_IDs.GET_STEPPER_STATUS, 0, 0, ref Reg1, ref Reg2, ref Reg3, ref Reg4, ref Reg5, ref Reg6,
                                               ref DataToSend, ref ReturnedDataArray, ref DataOutCount, ref RespErr, false);

            // Registers carry float bit patterns and must be turned back with U32ToSingle; a plain
            // cast would give the raw integer.
            Position = U32ToSingle(Reg1);
            Target = U32ToSingle(Reg2);
            Speed = U32ToSingle(Reg3);

            // The cast keeps the bit pattern, so a negative homing error survives: 0xFFFFFFFE
            // becomes -2.
            ErrorFromLastHome = (int)Reg5;
            LastMoveTime = Reg6;

            // Reg4 packs four byte fields. Example: 0x01000102 gives State 2, HomeSwitch true,
            // LimitSwitch false, Error 1.
            State = (Reg4 & 0xFF);

            // Any nonzero value in the byte counts as the switch being active, not just 1.
            if (((Reg4 >> 8) & 0xFF) == 0) HomeSwitch = false;
            else HomeSwitch = true;

            if (((Reg4 >> 16) & 0xFF) == 0) LimitSwitch = false;
            else LimitSwitch = true;

            Error = ((Reg4 >> 24) & 0xFF);

            if (CommAndTimeoutErrors != 0)
            {
                return CommAndTimeoutErrors;
            }
            else if (RespErr != 0)
            {
                return RespErr;
            }


            return 0;

        }


        /// <summary>
        /// 
        /// Request a Master reset of the FPGA PHY (really a PLL counter, gone wrong)
        /// </summary>
        /// <returns></returns>
        public uint ResetPHY()
        {
            byte[] ReturnedDataArray = new byte[100];
            byte[] DataToSend = new byte[100];
            uint DataOutCount = 0;
            uint ErrorCode;

            // Send the command, check for timeout, and extract error and response(s)
            uint CommAndTimeoutErrors;
            uint Reg1 = 0;
            uint Reg2 = 0;
            uint Reg3 = 0;
            uint Reg4 = 0;
            uint Reg5 = 0;
            uint Reg6 = 0;
            uint RespErr = 0;

            CommAndTimeoutErrors = SendCommand(COMMAND_IDs.RESET_PHY, 0, 0, ref Reg1, ref Reg2, ref Reg3, ref Reg4, ref Reg5, ref Reg6,
                                               ref DataToSend, ref ReturnedDataArray, ref DataOutCount, ref RespErr, false);

            // Unlike most methods here, the board's response error is returned directly, and it is
            // 0 on success.
            ErrorCode = RespErr;


            if (CommAndTimeoutErrors != 0)
            {
                return CommAndTimeoutErrors;
            }
            else
            {
                return ErrorCode;
            }

        }



        /// <summary>
        /// 
        /// Read the contents of a Gen 2 FPGA register.
        /// </summary>
        /// <param name="Regnum"></param>
        /// <param name="Regval"></param>
        /// <returns></returns>
        public uint GetFPGARegister(uint Regnum, ref uint Regval)
        {
            byte[] ReturnedDataArray = new byte[100];
            byte[] DataToSend = new byte[100];
            uint DataOutCount = 0;
            uint ErrorCode;

            // Send the command, check for timeout, and extract error and response(s)
            uint CommAndTimeoutErrors;
            uint Reg1 = 0;
            uint Reg2 = 0;
            uint Reg3 = 0;
            uint Reg4 = 0;
            uint Reg5 = 0;
            uint Reg6 = 0;
            uint RespErr = 0;

            // Only Reg1 is sent; the value read back arrives in Reg2.
            Reg1 = Regnum;

            CommAndTimeoutErrors = SendCommand(COMMAND_IDs.READ_FPGA_REGISTER, 0, 0, ref Reg1, ref Reg2, ref Reg3, ref Reg4, ref Reg5, ref Reg6,
                                               ref DataToSend, ref ReturnedDataArray, ref DataOutCount, ref RespErr, false);

            // Regval is assigned before the error check, so it is overwritten even when the call
            // fails.
            Regval = Reg2;


            ErrorCode = RespErr;


            if (CommAndTimeoutErrors != 0)
            {
                return CommAndTimeoutErrors;
            }
            else
            {
                return ErrorCode;
            }

        }

        /// <summary>
        /// 
        /// Read the contents of a range of registers
        /// </summary>
        /// <param name="StartRegnum"></param>
        /// <param name="EndRegnum"></param>
        /// <param name="Regvals"></param>
        /// <returns></returns>
        public uint GetFPGARegisterRange(uint StartRegnum, uint EndRegnum,
                                         ref UInt32[] Regvals)
        {
            byte[] ReturnedDataArray = new byte[100];
            // The returned register bytes land in this array, because it sits in the receive
            // position of the SendCommand call below. Example: Start 10, End 14 gives a 16-byte
            // buffer.
            byte[] DataToSend = new byte[(EndRegnum - StartRegnum) * 4];
            uint DataOutCount = 0;
            uint ErrorCode;

            // Send the command, check for timeout, and extract error and response(s)
            uint Reg1 = 0;
            uint Reg2 = 0;
            uint Reg3 = 0;
            uint Reg4 = 0;
            uint Reg7 = 0;

            int Loop;

            MemoryStream memstream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(memstream);
            BinaryReader reader = new BinaryReader(memstream);

            // Arguments here are not in the usual order: the start and end numbers take the first
            // two register slots, the 100-byte array is in the send position, and the response
            // error comes back in Reg7.
            ErrorCode = SendCommand(COMMAND_IDs.READ_FPGA_REGISTER_RANGE, 0, 0, ref StartRegnum, ref EndRegnum, ref Reg1, ref Reg2, ref Reg3, ref Reg4, ref ReturnedDataArray,
                                    ref DataToSend, ref DataOutCount, ref Reg7, false);

            // This holds only the transport or timeout result; the board's own error is Reg7,
            // which becomes the return value.
            if (ErrorCode != 0)
            {
                return ErrorCode;
            }

            // The bytes are replayed through a MemoryStream so BinaryReader can decode
            // little-endian values.
            for (Loop = 0; Loop < DataOutCount; Loop++)
            {
                writer.Write(DataToSend[Loop]);
            }

            memstream.Seek(0, SeekOrigin.Begin);

            // Each register is read as a 16-bit value, two bytes apiece. Example: DataOutCount 16
            // gives 8 entries, so the caller must supply Regvals with at least DataOutCount/2
            // slots.
            for (Loop = 0; Loop < (DataOutCount / 2); Loop++)
            {
                Regvals[Loop] = reader.ReadUInt16();
            }


            // 0 means success; anything else is the board's response error, with Regvals already
            // filled.
            return Reg7;
        }



        /// <summary>
        /// 
        /// Request Homing of the VDL stage
        /// 
        /// </summary>
        /// <returns></returns>
        public uint HomeVDL()
        {
            byte[] ReturnedDataArray = new byte[100];
            byte[] DataToSend = new byte[100];
            uint DataOutCount = 0;

            // Send the command, check for timeout, and extract error and response(s)
            uint CommAndTimeoutErrors;
            uint Reg1 = 0;
            uint Reg2 = 0;
            uint Reg3 = 0;
            uint Reg4 = 0;
            uint Reg5 = 0;
            uint Reg6 = 0;
            uint RespErr = 0;


            // Homing takes no arguments; the board keeps the resulting reference position.
            CommAndTimeoutErrors = SendCommand(COMMAND_IDs.HOME_VDL, 0, 0, ref Reg1, ref Reg2, ref Reg3, ref Reg4, ref Reg5, ref Reg6,
                                               ref DataToSend, ref ReturnedDataArray, ref DataOutCount, ref RespErr, false);

            if (CommAndTimeoutErrors != 0)
            {
                return CommAndTimeoutErrors;
            }
            else if (RespErr != 0)
            {
                return RespErr;
            }


            return 0;

        }

        /// <summary>
        /// 
        /// Move the VDL a given relative positive or negative amount 
        /// 
        /// </summary>
        /// <param name="Position"></param>
        /// <param name="Speed"></param>
        /// <returns></returns>
        public uint MoveRelVDL(float Position, float Speed)
        {
            byte[] ReturnedDataArray = new byte[100];
            byte[] DataToSend = new byte[100];
            uint DataOutCount = 0;

            // Send the command, check for timeout, and extract error and response(s)
            uint CommAndTimeoutErrors;
            uint Reg1 = 0;
            uint Reg2 = 0;
            uint Reg3 = 0;
            uint Reg4 = 0;
            uint Reg5 = 0;
            uint Reg6 = 0;
            uint RespErr = 0;

            Reg1 = SingleToU32(Position);
            Reg2 = SingleToU32(Speed);

            // Position and Speed are packed exactly as for the lens moves, but VDL codes are in
            // the 300 range.
            CommAndTimeoutErrors = SendCommand(COMMAND_IDs.MOVE_REL_VDL, 0, 0, ref Reg1, ref Reg2, ref Reg3, ref Reg4, ref Reg5, ref Reg6,
                                               ref DataToSend, ref ReturnedDataArray, ref DataOutCount, ref RespErr, false);

            if (CommAndTimeoutErrors != 0)
            {
                return CommAndTimeoutErrors;
            }
            else if (RespErr != 0)
            {
                return RespErr;
            }


            return 0;

        }

        /// <summary>
        /// 
        /// Move the VDL to an absolute position
        ///
        /// </summary>
        /// <param name="Position"></param>
        /// <param name="Speed"></param>
        /// <returns></returns>
        public uint MoveAbsVDL(float Position, float Speed)
        {
            byte[] ReturnedDataArray = new byte[100];
            byte[] DataToSend = new byte[100];
            uint DataOutCount = 0;

            // Send the command, check for timeout, and extract error and response(s)
            uint CommAndTimeoutErrors;
            uint Reg1 = 0;
            uint Reg2 = 0;
            uint Reg3 = 0;
            uint Reg4 = 0;
            uint Reg5 = 0;
            uint Reg6 = 0;
            uint RespErr = 0;

            Reg1 = SingleToU32(Position);
            Reg2 = SingleToU32(Speed);

            CommAndTimeoutErrors = SendCommand(COMMAND_IDs.MOVE_ABS_VDL, 0, 0, ref Reg1, ref Reg2, ref Reg3, ref Reg4, ref Reg5, ref Reg6,
                                               ref DataToSend, ref ReturnedDataArray, ref DataOutCount, ref RespErr, false);

            if (CommAndTimeoutErrors != 0)
            {
                return CommAndTimeoutErrors;
            }
            else if (RespErr != 0)
            {
                return RespErr;
            }


            return 0;

        }
        #endregion

        /// <summary>
        /// 
        /// Erase the NVRAM - used usually in the defaults process.  Process takes ~ 1 sec.
        /// 
        /// </summary>
        /// <returns></returns>
        public uint EraseNVRAM()
        {
            byte[] ReturnedDataArray = new byte[100];
            byte[] DataToSend = new byte[100];
            uint DataOutCount = 0;

            // Send the command, check for timeout, and extract error and response(s)
            uint CommAndTimeoutErrors;
            uint Reg1 = 0;
            uint Reg2 = 0;
            uint Reg3 = 0;
            uint Reg4 = 0;
            uint Reg5 = 0;
            uint Reg6 = 0;
            uint RespErr = 0;

            // The final argument is true here, unlike most commands, as it is for the FPGA data
            // download; the erase itself takes about a second.
            CommAndTimeoutErrors = SendCommand(COMMAND_IDs.ERASE_NVRAM, 0, 0, ref Reg1, ref Reg2, ref Reg3, ref Reg4, ref Reg5, ref Reg6,
                                               ref DataToSend, ref ReturnedDataArray, ref DataOutCount, ref RespErr, true);

            if (CommAndTimeoutErrors != 0)
            {
                return CommAndTimeoutErrors;
            }
            else if (RespErr != 0)
            {
                return RespErr;
            }


            return 0;

        }

        #region Save DAC Table and high voltage on during download, read and set
        /// <summary>
        /// 
		/// Called by DLL with boolean directions 
        /// whether user wants DACTable saving to flash ON or OFF. 
		/// 
        /// </summary>
        public uint SetSaveDACTableToFlash(bool SaveToFlash)
        {

			byte[] ReturnedDataArray = new byte[100];
			byte[] DataToSend = new byte[100];
			uint DataOutCount = 0;

			// Send the command, check for timeout, and extract error and response(s)
			uint CommAndTimeoutErrors;
			uint Reg1 = 0;
			uint Reg2 = 0;
			uint Reg3 = 0;
			uint Reg4 = 0;
			uint Reg5 = 0;
			uint Reg6 = 0;
			uint RespErr = 0;

			// The board expects exactly 0 or 1 in Reg1.
			if (SaveToFlash)
			    Reg1 = 1;
            else
                Reg1 = 0;

			// The getter pairs with this code as 184; the high-voltage setting uses 458 and 459.
			CommAndTimeoutErrors = SendCommand(COMMAND_IDs.SAVE_DAC_TO_FLASH, 0, 0, ref Reg1, ref Reg2, ref Reg3, ref Reg4, ref Reg5, ref Reg6,
			                                   ref DataToSend, ref ReturnedDataArray, ref DataOutCount, ref RespErr, false);
				

			if (CommAndTimeoutErrors != 0)
			{
                    return CommAndTimeoutErrors;
			}
			else if (RespErr != 0)
			{
                    return RespErr;
			}


			return 0;

		}

        public uint SetHighVoltageOnDuringDACDownload(bool HVOnDuringDACDownload)
        {

			byte[] ReturnedDataArray = new byte[100];
			byte[] DataToSend = new byte[100];
			uint DataOutCount = 0;

			// Send the command, check for timeout, and extract error and response(s)
			uint CommAndTimeoutErrors;
			uint Reg1 = 0;
			uint Reg2 = 0;
			uint Reg3 = 0;
			uint Reg4 = 0;
			uint Reg5 = 0;
			uint Reg6 = 0;
			uint RespErr = 0;

			if (HVOnDuringDACDownload)
			    Reg1 = 1;
            else
                Reg1 = 0;

			CommAndTimeoutErrors = SendCommand(COMMAND_IDs.SET_HIGH_VOLTAGE_ON_DURING_DAC_DOWNLOAD, 0, 0, ref Reg1, ref Reg2, ref Reg3, ref Reg4, ref Reg5, ref Reg6,
			                                   ref DataToSend, ref ReturnedDataArray, ref DataOutCount, ref RespErr, false);
				

			if (CommAndTimeoutErrors != 0)
			{
                    return CommAndTimeoutErrors;
			}
			else if (RespErr != 0)
			{
                    return RespErr;
			}


			return 0;

		}

        public uint GetSaveDACTableToFlash(ref bool SaveToFlash)
        {

			byte[] ReturnedDataArray = new byte[100];
			byte[] DataToSend = new byte[100];
			uint DataOutCount = 0;
            uint ErrorCode;

			// Send the command, check for timeout, and extract error and response(s)
			uint CommAndTimeoutErrors;
			uint Reg1 = 0;
			uint Reg2 = 0;
			uint Reg3 = 0;
			uint Reg4 = 0;
			uint Reg5 = 0;
			uint Reg6 = 0;
			uint RespErr = 0;


			CommAndTimeoutErrors = SendCommand(COMMAND_IDs.GET_SAVE_DAC_STATUS, 0, 0, ref Reg1, ref Reg2, ref Reg3, ref Reg4, ref Reg5, ref Reg6,
			                                   ref DataToSend, ref ReturnedDataArray, ref DataOutCount, ref RespErr, false);

            // The flag is decoded before the error check, so on failure it reflects Reg1's value
            // (false if Reg1 was left at 0).
            if (Reg1 == 0)
                SaveToFlash = false;
            else
                SaveToFlash = true;

			if (CommAndTimeoutErrors != 0)
			{
                    ErrorCode = CommAndTimeoutErrors;
			}
			else if (RespErr != 0)
			{
                    ErrorCode = RespErr;
			}
			else
			{
				ErrorCode = 0;
			}

			return ErrorCode;

		}

        public uint GetHighVoltageOnDuringDACDownload(ref bool HighVoltageOnDuringDACDownload)
        {

			byte[] ReturnedDataArray = new byte[100];
			byte[] DataToSend = new byte[100];
			uint DataOutCount = 0;
            uint ErrorCode;

			// Send the command, check for timeout, and extract error and response(s)
			uint CommAndTimeoutErrors;
			uint Reg1 = 0;
			uint Reg2 = 0;
			uint Reg3 = 0;
			uint Reg4 = 0;
			uint Reg5 = 0;
			uint Reg6 = 0;
			uint RespErr = 0;


			CommAndTimeoutErrors = SendCommand(COMMAND_IDs.GET_HIGH_VOLTAGE_ON_DURING_DAC_DOWNLOAD_STATUS, 0, 0, ref Reg1, ref Reg2, ref Reg3, ref Reg4, ref Reg5, ref Reg6,
			                                   ref DataToSend, ref ReturnedDataArray, ref DataOutCount, ref RespErr, false);

            // Same ordering as GetSaveDACTableToFlash: the output is set even when the call fails.
            if (Reg1 == 0)
                HighVoltageOnDuringDACDownload = false;
            else
                HighVoltageOnDuringDACDownload = true;

			if (CommAndTimeoutErrors != 0)
			{
                    ErrorCode = CommAndTimeoutErrors;
			}
			else if (RespErr != 0)
			{
                    ErrorCode = RespErr;
			}
			else
			{
				ErrorCode = 0;
			}

			return ErrorCode;

		}
        #endregion

        #region Laser on time stuff
        public uint GetLaserOnTime(ref uint LaserOnTimeSeconds)
        {

			byte[] ReturnedDataArray = new byte[100];
			byte[] DataToSend = new byte[100];
			uint DataOutCount = 0;

			// Send the command, check for timeout, and extract error and response(s)
			uint CommAndTimeoutErrors;
			uint Reg1 = 0;
			uint Reg2 = 0;
			uint Reg3 = 0;
			uint Reg4 = 0;
			uint Reg5 = 0;
			uint Reg6 = 0;
			uint RespErr = 0;

			// Cleared first so that a failed call reports 0 seconds rather than the caller's old
			// value.
			LaserOnTimeSeconds = 0;

			CommAndTimeoutErrors = SendCommand(COMMAND_IDs.GET_LASER_ON_TIME, 0, 0, ref Reg1, ref Reg2, ref Reg3, ref Reg4, ref Reg5, ref Reg6,
			                                   ref DataToSend, ref ReturnedDataArray, ref DataOutCount, ref RespErr, false);
				

			if (CommAndTimeoutErrors != 0)
			{
                    return CommAndTimeoutErrors;
			}
			else if (RespErr != 0)
			{
                    return RespErr;
			}

            // Only a fully successful exchange writes the counter.
            LaserOnTimeSeconds = Reg1;

			return 0;

		}

        public uint ResetLaserOnTime()
        {

			byte[] ReturnedDataArray = new byte[100];
			byte[] DataToSend = new byte[100];
			uint DataOutCount = 0;

			// Send the command, check for timeout, and extract error and response(s)
			uint CommAndTimeoutErrors;
			uint Reg1 = 0;
			uint Reg2 = 0;
			uint Reg3 = 0;
			uint Reg4 = 0;
			uint Reg5 = 0;
			uint Reg6 = 0;
			uint RespErr = 0;

			// Resets the board-side laser counter; it needs no arguments.
			CommAndTimeoutErrors = SendCommand(COMMAND_IDs.RESET_LASER_TIMER, 0, 0, ref Reg1, ref Reg2, ref Reg3, ref Reg4, ref Reg5, ref Reg6,
			                                   ref DataToSend, ref ReturnedDataArray, ref DataOutCount, ref RespErr, false);
				

			if (CommAndTimeoutErrors != 0)
			{
                    return CommAndTimeoutErrors;
			}
			else if (RespErr != 0)
			{
                    return RespErr;
			}



			return 0;

		}

        public uint SetLaserOnTime(uint LaserOnTime)
        {

			byte[] ReturnedDataArray = new byte[100];
			byte[] DataToSend = new byte[100];
			uint DataOutCount = 0;

			// Send the command, check for timeout, and extract error and response(s)
			uint CommAndTimeoutErrors;
			uint Reg1 = 0;
			uint Reg2 = 0;
			uint Reg3 = 0;
			uint Reg4 = 0;
			uint Reg5 = 0;
			uint Reg6 = 0;
			uint RespErr = 0;

			// Seconds, the same unit GetLaserOnTime returns.
			Reg1 = LaserOnTime;

			CommAndTimeoutErrors = SendCommand(COMMAND_IDs.SET_LASER_TIMER, 0, 0, ref Reg1, ref Reg2, ref Reg3, ref Reg4, ref Reg5, ref Reg6,
			                                   ref DataToSend, ref ReturnedDataArray, ref DataOutCount, ref RespErr, false);
				

			if (CommAndTimeoutErrors != 0)
			{
                    return CommAndTimeoutErrors;
			}
			else if (RespErr != 0)
			{
                    return RespErr;
			}

			return 0;

		}
        #endregion


        #region System on time stuff
        public uint GetSystemOnTime(ref uint SystemOnTimeSeconds)
        {

			byte[] ReturnedDataArray = new byte[100];
			byte[] DataToSend = new byte[100];
			uint DataOutCount = 0;

			// Send the command, check for timeout, and extract error and response(s)
			uint CommAndTimeoutErrors;
			uint Reg1 = 0;
			uint Reg2 = 0;
			uint Reg3 = 0;
			uint Reg4 = 0;
			uint Reg5 = 0;
			uint Reg6 = 0;
			uint RespErr = 0;

			// Cleared first so that a failed call reports 0 seconds.
			SystemOnTimeSeconds = 0;


			CommAndTimeoutErrors = SendCommand(COMMAND_IDs.GET_SYSTEM_ON_TIME, 0, 0, ref Reg1, ref Reg2, ref Reg3, ref Reg4, ref Reg5, ref Reg6,
			                                   ref DataToSend, ref ReturnedDataArray, ref DataOutCount, ref RespErr, false);
				

			if (CommAndTimeoutErrors != 0)
			{
                    return CommAndTimeoutErrors;
			}
			else if (RespErr != 0)
			{
                    return RespErr;
			}

			SystemOnTimeSeconds = Reg1;

			return 0;

		}

		public uint ResetSystemOnTime()
		{
			
			byte[] ReturnedDataArray = new byte[100];
            byte[] DataToSend = new byte[100];
            uint DataOutCount = 0;

            // Send the command, check for timeout, and extract error and response(s)
            uint CommAndTimeoutErrors;
            uint Reg1 = 0;
            uint Reg2 = 0;
            uint Reg3 = 0;
            uint Reg4 = 0;
            uint Reg5 = 0;
            uint Reg6 = 0;
            uint RespErr = 0;

            // System counter reset; it does not touch the laser counter (191).
            CommAndTimeoutErrors = SendCommand(COMMAND_IDs.RESET_SYSTEM_ON_TIMER, 0, 0, ref Reg1, ref Reg2, ref Reg3, ref Reg4, ref Reg5, ref Reg6,
                                               ref DataToSend, ref ReturnedDataArray, ref DataOutCount, ref RespErr, false);


            if (CommAndTimeoutErrors != 0)
			{
                return CommAndTimeoutErrors;
			}
			else if (RespErr != 0)
			{
                return RespErr;
			}



			return 0;
			
		}
		
		public uint SetSystemOnTime(uint SystemOnTime)
        {
		
			byte[] ReturnedDataArray = new byte[100];
			byte[] DataToSend = new byte[100];
			uint DataOutCount = 0;
			
			// Send the command, check for timeout, and extract error and response(s)
			uint CommAndTimeoutErrors;
			uint Reg1 = 0;
			uint Reg2 = 0;
			uint Reg3 = 0;
			uint Reg4 = 0;
			uint Reg5 = 0;
			uint Reg6 = 0;
			uint RespErr = 0;

			// Seconds, matching GetSystemOnTime.
			Reg1 = SystemOnTime;

			CommAndTimeoutErrors = SendCommand(COMMAND_IDs.SET_SYSTEM_ON_TIMER, 0, 0, ref Reg1, ref Reg2, ref Reg3, ref Reg4, ref Reg5, ref Reg6,
			                                   ref DataToSend, ref ReturnedDataArray, ref DataOutCount, ref RespErr, false);
				

			if (CommAndTimeoutErrors != 0)
            {
                return CommAndTimeoutErrors;
            }
            else if (RespErr != 0)
			{
                return RespErr;
			}


			return 0;
			
		}
		
		#endregion


		#region Debug routines NOT to be used during normal operation
		public uint DebugCommand (uint CommandNumber, uint ValueOut, ref uint CommandIn, ref uint ValueIn)
		{
			byte[] ReturnedDataArray = new byte[100];
			byte[] DataToSend = new byte[100];
			uint DataOutCount = 0;
	
			// Send the command, check for timeout, and extract error and response(s)
			uint CommAndTimeoutErrors;
			uint Reg1 = 0;
			uint Reg2 = 0;
			uint Reg3 = 0;
			uint Reg4 = 0;
			uint Reg5 = 0;
			uint Reg6 = 0;
			uint RespErr = 0;

			// Both values are passed through without interpretation; their meaning depends on
			// firmware for the given CommandNumber.
			Reg1 = CommandNumber;
			Reg2 = ValueOut;


			CommAndTimeoutErrors = SendCommand(COMMAND_IDs.DEBUG_COMMAND, 0, 0, ref Reg1, ref Reg2, ref Reg3, ref Reg4, ref Reg5, ref Reg6,
			                                   ref DataToSend, ref ReturnedDataArray, ref DataOutCount, ref RespErr, false);
				

			if (CommAndTimeoutErrors != 0)
			{
                    return CommAndTimeoutErrors;
			}
			else if (RespErr != 0)
			{
                    return RespErr;
			}

			// The board's reply comes back in the same two registers the request used.
			CommandIn = Reg1;
			ValueIn = Reg2;

			return 0;

		}
		
		/// <summary>
		/// 
		/// Send a debug command to the board, receive a variable number of bytes in return
		/// 
		/// </summary>
		/// <param name="CommandNumber"></param>
		/// <param name="ValueOut"></param>
		/// <param name="BytesReturned"></param>
		/// <param name="ArrayDataReturned"></param>
		/// <returns></returns>
		public uint DebugCommandWithDataReadback (uint CommandNumber, uint ValueOut, ref uint BytesReturned, ref uint [] ArrayDataReturned)
		{

			byte[] DataToSend = new byte[100];
			
			// Upper bound on the reply size; BytesReturned must be below this before any
			// conversion happens.
			const int MaxReturnDataSize = 10000;
            byte[] RawReturnedDataArray = new byte[MaxReturnDataSize];

			uint Reg1 = 0;
			uint Reg2 = 0;
			uint Reg3 = 0;
			uint Reg4 = 0;
			uint Reg5 = 0;
			uint Reg7 = 0;
            uint CommandToSend;

            // The final SendCommand argument, WritesToFlash, stays false for debug traffic.
            bool WritesToFlash = false;


			CommandToSend = CommandNumber;
			Reg1 = ValueOut;
			BytesReturned = 0;

			// Send the command, check for timeout, and extract error and response(s)
			uint CommAndTimeoutErrors;

			uint ErrorCode = 0;

			int ResultArraySize = 0;

			// Same function code as DebugCommand (194), but with the command number in the first
			// register slot and the byte count returned in BytesReturned.
			CommAndTimeoutErrors = SendCommand(COMMAND_IDs.DEBUG_COMMAND, 0, 0,
			                                   ref CommandToSend, ref Reg1, ref Reg2, ref Reg3, ref Reg4, 
			                                   ref Reg5, ref DataToSend, 
			                                   ref RawReturnedDataArray, ref BytesReturned,
                                               ref Reg7, WritesToFlash);
				

			if (CommAndTimeoutErrors != 0)
			{
                return CommAndTimeoutErrors;
			}

			// Reg7 carries the board's response error in this call layout.
			if (Reg7 != 0) return Reg7;

			// When the reply reaches 10000 bytes, ArrayDataReturned is left unchanged while
			// BytesReturned still shows the reported count.
			if (BytesReturned < MaxReturnDataSize)
            {
                // Whole 32-bit words only. Example: 10 bytes give 2 values and the last 2 bytes
                // are dropped.
                ResultArraySize = (int)BytesReturned/4;
                ArrayDataReturned = new uint [ResultArraySize];
                ByteArrayToUInt32(ref RawReturnedDataArray, ref ArrayDataReturned, BytesReturned, 0);
            }

			// ErrorCode is never changed from 0, so the conversion's own result does not reach the
			// caller.
			return ErrorCode;

		}

	
		/// <summary>
		/// 
		/// Send a debug command to write a given bit in a given DAQ register.
		/// 
		/// </summary>
		/// <param name="RegisterNumber"></param>
		/// <param name="Bit"></param>
		/// <param name="Value"></param>
		public uint WriteDAQRegisterBit (uint RegisterNumber, uint Bit, uint Value)
		{

			uint ErrorCode;

			byte[] ReturnedDataArray = new byte[100];
			byte[] DataToSend = new byte[100];
			uint DataOutCount = 0;
	
			// Send the command, check for timeout, and extract error and response(s)
			uint CommAndTimeoutErrors;
			uint Reg1 = 0;
			uint Reg2 = 0;
			uint Reg3 = 0;
			uint Reg4 = 0;
			uint Reg5 = 0;
			uint Reg6 = 0;
			uint RespErr = 0;

			// Register, bit index and value go in Reg1 to Reg3; the bit range is checked by the
			// board, not here.
			Reg1 = RegisterNumber;
			Reg2 = Bit;
			Reg3 = Value;


			CommAndTimeoutErrors = SendCommand(COMMAND_IDs.WRITE_DAQ_REGISTER_BIT, 0, 0, ref Reg1, ref Reg2, ref Reg3, ref Reg4, ref Reg5, ref Reg6,
			                                   ref DataToSend, ref ReturnedDataArray, ref DataOutCount, ref RespErr, false);
				
			if (CommAndTimeoutErrors != 0)
			{
					ErrorCode = CommAndTimeoutErrors;
			}
			else if (RespErr != 0)
			{
					ErrorCode = RespErr;
			}
			else
			{
				ErrorCode = 0;
			}

			return ErrorCode;

		}
		
		/// <summary>
		/// 
		/// Send a debug command to read a given bit in a given DAQ register.
		/// 
		/// </summary>
		/// <param name="RegisterNumber"></param>
		/// <param name="Bit"></param>
		/// <param name="Value"></param>
		public uint ReadDAQRegisterBit (uint RegisterNumber, uint Bit, ref uint Value)
		{
			
			uint ErrorCode;
			
			byte[] ReturnedDataArray = new byte[100];
			byte[] DataToSend = new byte[100];
			uint DataOutCount = 0;
	
			// Send the command, check for timeout, and extract error and response(s)
			uint CommAndTimeoutErrors;
			uint Reg1 = 0;
			uint Reg2 = 0;
			uint Reg3 = 0;
			uint Reg4 = 0;
			uint Reg5 = 0;
			uint Reg6 = 0;
			uint RespErr = 0;
			
			Reg1 = RegisterNumber;
			Reg2 = Bit;

			CommAndTimeoutErrors = SendCommand(COMMAND_IDs.READ_DAQ_REGISTER_BIT, 0, 0, ref Reg1, ref Reg2, ref Reg3, ref Reg4, ref Reg5, ref Reg6,
			                                   ref DataToSend, ref ReturnedDataArray, ref DataOutCount, ref RespErr, false);

			// The bit value is taken before the error check, so it is written even when the call
			// fails.
			Value = Reg1;


			if (CommAndTimeoutErrors != 0)
			{
					ErrorCode = CommAndTimeoutErrors;
			}
			else if (RespErr != 0)
			{
					ErrorCode = RespErr;
			}
			else
			{
				ErrorCode = 0;
			}

			return ErrorCode;

		}
		
		/// <summary>
		/// 
		/// Read a DAQ PHY register
		/// 
		/// </summary>
		/// <param name="PHYNumber"></param>
		/// <param name="RegisterNumber"></param>
		/// <param name="Value"></param>
		public uint ReadDAQPHYRegister (uint PHYNumber, uint RegisterNumber, ref uint Value)
		{
					
			byte[] ReturnedDataArray = new byte[100];
			byte[] DataToSend = new byte[100];
			uint DataOutCount = 0;
	
			// Send the command, check for timeout, and extract error and response(s)
			uint CommAndTimeoutErrors;
			uint Reg1 = 0;
			uint Reg2 = 0;
			uint Reg3 = 0;
			uint Reg4 = 0;
			uint Reg5 = 0;
			uint Reg6 = 0;
			uint RespErr = 0;
			
			// Read code 198 pairs with write code 197; the value comes back in Reg1.
			Reg1 = PHYNumber;
			Reg2 = RegisterNumber;
			
			CommAndTimeoutErrors = SendCommand(COMMAND_IDs.READ_DAQ_PHY_REGISTER, 0, 0, ref Reg1, ref Reg2, ref Reg3, ref Reg4, ref Reg5, ref Reg6,
			                                   ref DataToSend, ref ReturnedDataArray, ref DataOutCount, ref RespErr, false);


			if (CommAndTimeoutErrors != 0)
			{
                return CommAndTimeoutErrors;
			}
			else if (RespErr != 0)
			{
                return RespErr;
			}

			// Written only on success, so on failure the caller's Value is kept.
			Value = Reg1;

			return 0;

		}
		
		/// <summary>
		/// 
		/// Write a DAQ PHY register
		/// 
		/// </summary>
		/// <param name="PHYNumber"></param>
		/// <param name="RegisterNumber"></param>
		/// <param name="Value"></param>
		public uint WriteDAQPHYRegister (uint PHYNumber, uint RegisterNumber, uint Value)
		{
					
			uint ErrorCode;
			
			byte[] ReturnedDataArray = new byte[100];
			byte[] DataToSend = new byte[100];
			uint DataOutCount = 0;
	
			// Send the command, check for timeout, and extract error and response(s)
			uint CommAndTimeoutErrors;
			uint Reg1 = 0;
			uint Reg2 = 0;
			uint Reg3 = 0;
			uint Reg4 = 0;
			uint Reg5 = 0;
			uint Reg6 = 0;
			uint RespErr = 0;

			Reg1 = PHYNumber;
			Reg2 = RegisterNumber;			
			Reg3 = Value;


			CommAndTimeoutErrors = SendCommand(COMMAND_IDs.WRITE_DAQ_PHY_REGISTER, 0, 0, ref Reg1, ref Reg2, ref Reg3, ref Reg4, ref Reg5, ref Reg6,
			                                   ref DataToSend, ref ReturnedDataArray, ref DataOutCount, ref RespErr, false);
				
			if (CommAndTimeoutErrors != 0)
			{
					ErrorCode = CommAndTimeoutErrors;
			}
			else if (RespErr != 0)
			{
					ErrorCode = RespErr;
			}
			else
			{
				ErrorCode = 0;
			}

			return ErrorCode;

		}



        /// <summary>
        /// 
        /// Gets the wavelength at the sweep trigger point
        /// 
        /// </summary>
        /// <param name="Wavelength"></param>
        public uint GetWavelengthAtSweepTrigger (ref double Wavelength)
        {
					
			byte[] ReturnedDataArray = new byte[100];
			byte[] DataToSend = new byte[100];
			uint DataOutCount = 0;
	
			// Send the command, check for timeout, and extract error and response(s)
			uint CommAndTimeoutErrors;
			uint Reg1 = 0;
			uint Reg2 = 0;
			uint Reg3 = 0;
			uint Reg4 = 0;
			uint Reg5 = 0;
			uint Reg6 = 0;
			uint RespErr = 0;

            // Cleared first so that a failure reports 0.
            Wavelength = 0;
			
			CommAndTimeoutErrors = SendCommand(COMMAND_IDs.GET_WAVELENGTH_AT_SWEEP_TRIGGER, 0, 0, ref Reg1, ref Reg2, ref Reg3, ref Reg4, ref Reg5, ref Reg6,
			                                   ref DataToSend, ref ReturnedDataArray, ref DataOutCount, ref RespErr, false);


			if (CommAndTimeoutErrors != 0)
			{
                return CommAndTimeoutErrors;
			}
			else if (RespErr != 0)
			{
                return RespErr;
			}

            // The board sends a single-precision float; widening to double adds no precision.
            Wavelength = U32ToSingle(Reg1);

			return 0;

        }
		#endregion

		/// <summary>
		/// 
		/// Utility function to convert a byte array of data to U32 output format needed by
		/// FLCController interface.
		/// 
		/// </summary>
		/// <param name="bytearray"></param>
		/// <param name="UInt32Array"></param>
		/// <param name="InputArraySize"></param>
		/// <param name="InputStartIndex"></param>
		private uint ByteArrayToUInt32(ref byte [] bytearray, ref uint [] UInt32Array, uint InputArraySize, uint InputStartIndex)
		{
			// Converts exactly InputArraySize bytes starting at InputStartIndex, read as
			// little-endian UInt32 values.
			MemoryStream memstream = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(memstream);
			BinaryReader reader = new BinaryReader(memstream);

			try
			{
				// Write bytes to the streaming buffer and read them back as uint [].  Must
				// first execute a .Write to the memstream stream before .Read works
				int Loop;
				for (Loop = 0; Loop < InputArraySize; Loop++)
				{
					writer.Write(bytearray[Loop + InputStartIndex]);
				}
			
				memstream.Seek(0, SeekOrigin.Begin);
			
				// The count comes from the stream length, so trailing bytes short of four are
				// ignored; UInt32Array must hold InputArraySize/4 entries.
				for (Loop = 0; Loop < (memstream.Length/4); Loop++)
				{
					UInt32Array[Loop] = reader.ReadUInt32();
				}
				return 0;
			}
			catch
			{
				// Any exception, such as an index beyond either array, becomes error 1005 instead
				// of propagating.
				return Host_Error_Codes.INTERNAL_DATA_ERROR;
			}

		}
		
		/// <summary>
		/// 
		/// Utility function to convert a byte array of data to 32-bit signed int array
		/// 
		/// </summary>
		/// <param name="bytearray"></param>
		/// <param name="Int32Array"></param>
		/// <param name="InputArraySize"></param>
		/// <param name="InputStartIndex"></param>
		private uint ByteArrayToInt32(ref byte [] bytearray, ref int [] Int32Array, uint InputArraySize, uint InputStartIndex)
		{
			// Same scheme as ByteArrayToUInt32, but the values are signed.
			MemoryStream memstream = new MemoryStream();
			BinaryWriter writer = new BinaryWriter(memstream);
			BinaryReader reader = new BinaryReader(memstream);

			try
			{
				// Write bytes to the streaming buffer and read them back as int [].  Must
				// first execute a .Write to the memstream stream before .Read works
				int Loop;
				for (Loop = 0; Loop < InputArraySize; Loop++)
				{
					writer.Write(bytearray[Loop + InputStartIndex]);
				}
			
				memstream.Seek(0, SeekOrigin.Begin);
			
				for (Loop = 0; Loop < (memstream.Length/4); Loop++)
				{
					// Signed read: bytes FF FF FF FF give -1.
					Int32Array[Loop] = reader.ReadInt32 ();
				}
				return 0;
			}
			catch
			{
				return Host_Error_Codes.INTERNAL_DATA_ERROR;
			}
		}

        /// <summary>
        /// 
        /// Open and read a binary file into memory
        /// 
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="FirmwareBIN"></param>
        /// <param name="BytesLoaded"></param>
        public void LoadFirmwareFromFile(String FileName, ref byte [] FirmwareBIN, ref int BytesLoaded)
        {

            // Open the file to load
            try
            {
                // Any failure to open or read is shown with its cause, and the method returns
                // with BytesLoaded set to 0.
                FileStream fs = File.OpenRead(FileName);
                FirmwareBIN = ReadFully(fs, 0);
                fs.Close();
            }
            catch (Exception e)
            {
                BytesLoaded = 0;
                System.Windows.Forms.MessageBox.Show("File " + FileName + "\r\n" + e.Message,
                    System.Windows.Forms.Application.ProductName);
                return;
            }


            // The number of bytes read. Example: a 4096-byte file gives 4096.
            BytesLoaded = FirmwareBIN.Length;

        }

        /// <summary>
        /// 
        /// Open and read a binary file into memory
        /// 
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="FPGABIT"></param>
        /// <param name="BytesLoaded"></param>
        public void LoadFPGAFromFile(String FileName, ref byte[] FPGABIT, ref int BytesLoaded)
        {

            // Open the file to load
            try
            {
                FileStream fs = File.OpenRead(FileName);
                FPGABIT = ReadFully(fs, 0);
                fs.Close();
            }
            catch (Exception e)
            {
                BytesLoaded = 0;
                System.Windows.Forms.MessageBox.Show("File " + FileName + "\r\n" + e.Message,
                    System.Windows.Forms.Application.ProductName);
                return;
            }


            // Same result as the firmware loader: the number of bytes read. Example: 2048 bytes
            // give 2048.
            BytesLoaded = FPGABIT.Length;

        }

        /// <summary>
        /// 
        /// Extracts 16-bit words from a disk file, stores in memory
        /// 
        /// </summary>
        /// <param name="FileName"></param>
        /// <param name="U16Data"></param>
        /// <param name="DataPointsRead"></param>
        /// <returns></returns>
        public uint ReadFPGADataFile (String FileName, ref UInt16 [] U16Data, ref int DataPointsRead)
        {
            
            // Reads one 16-bit value per text line, converted by GetU16, into the caller's
            // preallocated array.
            string LineRead = "";
            DataPointsRead = 0;

            StreamReader reader;

            try
            {
                reader = new StreamReader (FileName);
            }
            catch
            {
                // The same code, 0x403, means both "cannot open" and "too many lines", so the
                // caller cannot tell the two apart.
                return Host_Error_Codes.ERROR_READING_FPGA_DATA_FILE;
            }

            DataPointsRead = 0;

            LineRead = reader.ReadLine();

            while (LineRead != null)
            {
                // Capacity is fixed by U16Data.Length. DataPointsRead still holds the number of
                // lines already stored when the method returns early.
                if (DataPointsRead >= U16Data.Length)
                {
                    reader.Close();
                    return Host_Error_Codes.ERROR_READING_FPGA_DATA_FILE;
                }
                GetU16(LineRead, ref U16Data[DataPointsRead]);
                DataPointsRead = DataPointsRead + 1;
                LineRead = reader.ReadLine();
            }

            reader.Close();

            return 0;

        }
        
        /// <summary>
        /// 
        /// Sends FPGA data from memory to FLC
        /// 
        /// </summary>
        /// <param name="FPGAData"></param>
        /// <param name="nWords"></param>
        /// <param name="Location"></param>
        /// <param name="StartAddr"></param>
        /// <returns></returns>
        public uint SendFPGAData(ushort [] FPGAData, int nWords, uint Location, uint StartAddr)
        {
            // Called either by disk file read function above, or from another calling program.

            uint CommAndTimeoutErrors;

            byte[] ReturnedDataArray = new byte[10];
            // Each 16-bit word becomes two bytes, so nWords 500 gives 1000 bytes to send; FPGAData
            // must hold at least nWords entries.
            byte[] RawarraydataUShort = new byte[nWords * 2];
            uint DataOutCount = 0;
            uint WordInCount = 0;
            uint Reg2 = 0;
            uint Reg3 = 0;
            uint Reg4 = 0;
            uint WordOutCount = 0;

            UInt16ArrayToByteArray(ref FPGAData, ref RawarraydataUShort, (uint)nWords, 0);

            WordInCount = (uint)nWords;

            // The byte count goes in the third argument, and the word count, destination location
            // and start address go in the first three register slots.
            CommAndTimeoutErrors = SendCommand(COMMAND_IDs.SET_FPGA_DATA,
                                               0, (uint)nWords * 2,
                                               ref WordInCount, ref Location, ref StartAddr,
                                               ref Reg2, ref Reg3, ref Reg4, ref RawarraydataUShort,
                                               ref ReturnedDataArray, ref DataOutCount, ref WordOutCount,
                                               true);

            // Only transport errors are returned as errors here.
            if (CommAndTimeoutErrors != 0)
            {
                return CommAndTimeoutErrors;
            }

            // On success the board's reply count is returned, so a nonzero value here is not an
            // error code.
            return WordOutCount;
        }

        /// <summary>
        /// 
        /// Nettle function that puts one of our Multisample class boards into DFU (bootloader) mode
        /// 
        /// </summary>
        /// <returns></returns>
        public uint EnterDFU()
        {
            byte[] ReturnedDataArray = new byte[100];
            byte[] DataToSend = new byte[100];
            uint DataOutCount = 0;



            // Send the command, check for timeout, and extract error and response(s)
            uint CommAndTimeoutErrors;
            uint Reg1 = 0;
            uint Reg2 = 0;
            uint Reg3 = 0;
            uint Reg4 = 0;
            uint Reg5 = 0;
            uint Reg6 = 0;
            uint RespErr = 0;

            // After this command succeeds the board is in bootloader mode, and normal commands may
            // not be answered until it returns to normal mode.
            CommAndTimeoutErrors = SendCommand(COMMAND_IDs.ENTER_DFU, 0, 0, ref Reg1, ref Reg2, ref Reg3, ref Reg4, ref Reg5, ref Reg6,
                                               ref DataToSend, ref ReturnedDataArray, ref DataOutCount, ref RespErr, false);

            if (CommAndTimeoutErrors != 0)
            {
                return CommAndTimeoutErrors;
            }
            else if (RespErr != 0)
            {
                return RespErr;
            }


            return 0;
        }


        /// <summary>
        /// 
        /// Read the table of contents of the FPGA images stored on the device.
        /// 
        /// </summary>
        public uint ReadFPGATableOfContents(ref OCTGen2FPGATableOfContentsClass TOC)
        {

            // The whole table must fit in this 1000-byte reply; reading past its end throws
            // EndOfStreamException, which this method does not catch.
            byte[] ReturnedDataArray = new byte[1000];
            byte[] DataToSend = new byte[100];
            uint DataOutCount = 0;

            // Send the command, check for timeout, and extract error and response(s)
            uint CommAndTimeoutErrors;
            uint Reg1 = 0;
            uint Reg2 = 0;
            uint Reg3 = 0;
            uint Reg4 = 0;
            uint Reg5 = 0;
            uint Reg6 = 0;
            uint RespErr = 0;

            CommAndTimeoutErrors = SendCommand(COMMAND_IDs.READ_FPGA_TABLE_OF_CONTENTS, 0, 0,
                                               ref Reg1, ref Reg2, ref Reg3, ref Reg4, ref Reg5, ref Reg6,
                                               ref DataToSend, ref ReturnedDataArray,
                                               ref DataOutCount, ref RespErr, false);

            if (CommAndTimeoutErrors != 0)
            {
                return CommAndTimeoutErrors;
            }
            else if (RespErr != 0)
            {
                return RespErr;
            }


            OCTGen2OneFPGATableOfContentsEntryClass OneTOCEntry;

            byte[] CanonicFilename;

            int Loop;
            // Reg2 gives the fixed size of each filename field and Reg4 the number of entries.
            int OneEntryBytes = (int)Reg2;
            int EntriesFound = (int)Reg4;

            BinaryReader BinReader = new BinaryReader(new MemoryStream(ReturnedDataArray));

            // The caller's TOC object is replaced, not merged, even when no entries are found.
            TOC = new OCTGen2FPGATableOfContentsClass();

            for (Loop = 0; Loop < EntriesFound; Loop++)
            {
                OneTOCEntry = new OCTGen2OneFPGATableOfContentsEntryClass();

                // Entry layout: a fixed-size name field, then an Int32 filename length, then Bytes
                // and Sectors only for named entries.
                CanonicFilename = BinReader.ReadBytes(OneEntryBytes);

                OneTOCEntry.FilenameLength = BinReader.ReadInt32();

                // An entry with length 0 or 1 is treated as empty and has no Bytes or Sectors
                // fields, so the next entry starts right after its length.
                if (OneTOCEntry.FilenameLength > 1)
                {

                    OneTOCEntry.TableName.FromByteArray(CanonicFilename);

                    OneTOCEntry.Bytes = BinReader.ReadInt32();
                    OneTOCEntry.Sectors = BinReader.ReadInt32();
                    // Index keeps the device slot number, so TOC positions match board locations
                    // even when some slots are skipped.
                    OneTOCEntry.Index = Loop;
                    // Sizes outside 1 to 0x0FFFFFFE are treated as invalid, and that slot keeps
                    // whatever the new TOC object put there.
                    if ((OneTOCEntry.Bytes > 0) && (OneTOCEntry.Bytes < 0x0FFFFFFF))
                        TOC.TableOfContents[Loop] = OneTOCEntry;
                }


            }

            return 0;

        }


        /// <summary>
        /// 
        /// Read one sector of a stored FPGA image from the device.  At most 10000 bytes.
        /// 
        /// </summary>
        private uint ReadOneFPGASector(int FPGALocation, int Sector,
                                       ref int SectorSize, ref int Bytes, ref byte[] FPGASector)
        {

            byte[] ReturnedDataArray = new byte[10000];
            byte[] DataToSend = new byte[100];
            uint DataOutCount = 0;

            // Send the command, check for timeout, and extract error and response(s)
            uint CommAndTimeoutErrors;
            uint Reg1 = 0;
            uint Reg2 = 0;
            uint Reg3 = 0;
            uint Reg4 = 0;
            uint Reg5 = 0;
            uint Reg6 = 0;
            uint RespErr = 0;

            // The device location and sector number go in Reg1 and Reg2; the sector's size comes
            // back in Reg1.
            Reg1 = (uint)FPGALocation;
            Reg2 = (uint)Sector;

            CommAndTimeoutErrors = SendCommand(COMMAND_IDs.READ_FPGA_PACKET_FROM_FLASH, 0, 0,
                                               ref Reg1, ref Reg2, ref Reg3, ref Reg4, ref Reg5, ref Reg6,
                                               ref DataToSend, ref ReturnedDataArray,
                                               ref DataOutCount, ref RespErr, false);

            if (CommAndTimeoutErrors != 0)
            {
                return CommAndTimeoutErrors;
            }
            else if (RespErr != 0)
            {
                return RespErr;
            }

            // Replies larger than 10000 bytes are refused with error 1, and FPGASector is left
            // unchanged.
            if (DataOutCount > 10000) return 1;

            // The caller's buffer only ever grows; when it is larger, bytes past DataOutCount keep
            // their old contents.
            if (FPGASector.Length < DataOutCount)
            {
                Array.Resize(ref FPGASector, (int)DataOutCount);
            }

            Array.Copy(ReturnedDataArray, 0, FPGASector, 0, (int)DataOutCount);

            // SectorSize comes from Reg1, and Bytes is the number of bytes actually copied.
            SectorSize = (int)Reg1;
            Bytes = (int)DataOutCount;

            return 0;
        }
        #endregion
    }
}
