/*
 * Moves the instrument's tables and settings between CSV or XML files, in-memory table classes and
 * the device, sending device commands through SendCommand with six payload words and a send and
 * receive buffer, or through the Set/Get settings calls. The Gen2 DAC table goes to the device
 * split into fixed-size sectors downloaded in order. It is read back by fetching a table of
 * contents, then each sector, and rebuilding the point arrays from them. FPGA configuration tables
 * are packed into one byte buffer as all registers followed by all data words, and unpacked from
 * the same layout. Settings classes are saved and loaded whole with XmlSerializer, flattened into
 * value arrays before sending, and rebuilt from the name and value arrays the device returns.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Security.Policy;
using System.Security.Permissions;

using System.Collections.Generic;
using System.Linq;

using System.Xml.Serialization;




namespace ValvoVan
{
   public partial class ValvoVan: System.Windows.Forms.UserControl, IValvoVan
   {
      /// <summary>
      /// Writes a DAC table as CSV: a title line, a Speed line, a FastOrSlow line, a column
      /// heading, then one six-column row per point. All six arrays must hold at least Points
      /// entries.
      /// </summary>
      public void SaveGen2DACFile(string FileName, OCTGen2DACTableClass DACTable)
      {
         int i;
         StreamWriter sw;

         try
         {
            // If the file cannot be created, the user sees a message box and the method returns
            // with nothing written.
            sw = new StreamWriter(FileName);
         }
         catch (Exception exc)
         {
            MessageBox.Show("Error.  File " + FileName +  " is open.\r\n" + exc.ToString());
            return;
         }
         sw.WriteLine("Beldevio OCT Gen2 DAC File,");
         sw.WriteLine(DACTable.Speed.ToString() + ",Speed");
         sw.WriteLine(DACTable.FastOrSlow.ToString() + ",0 = Fast, 1 = Slow");
         sw.WriteLine("Filter,Pullin,SOA,Pump,Sweep Trigger,Trigger 2");

         for (i = 0; i < DACTable.Points; i++)
         {
            // BlankingTrigger is written under the "Trigger 2" heading. Both trigger columns hold
            // the 0/1 values that AddSectorToDACTable decodes from bits 0 and 1 of each point's
            // flag word.
            sw.WriteLine(DACTable.Filter[i].ToString() + "," +
               DACTable.Pullin[i].ToString() + "," +
               DACTable.SOA[i].ToString() + "," +
               DACTable.Pump[i].ToString() + "," +
               DACTable.SweepTrigger[i].ToString() + "," +
               DACTable.BlankingTrigger[i].ToString());
         }

         sw.Close();
      }

      /// <summary>
      /// Reads register/data pairs from a CSV file into FPGAConfigTable. Returns 1010 if the file
      /// cannot be opened or read to its end, for example when it holds more rows than the table.
      /// </summary>
      public uint ReadFPGAConfigFile(string FileName, ref FPGAConfigTableClass FPGAConfigTable)
      {
         string[] StringElements;
         string str = "";
         UInt32 Rtn = 0;

         StreamReader sr;
         try
         {
            sr = new StreamReader(FileName);
         }
         catch (Exception e)
         {
            MessageBox.Show(e.Message);
            return 1010;
         }
         try
         {
            // Leading lines are skipped for as long as GetU32 on their first field returns
            // nonzero. If the file runs out first, str is null and Split throws, which the catch
            // below turns into 1010.
            str = sr.ReadLine();
            StringElements = str.Split(',');
            while (GetU32(StringElements[0], ref Rtn) != 0)
            {
               str = sr.ReadLine();
               StringElements = str.Split(',');
            }
            // Points restarts at 0, so earlier contents of the table are overwritten from index 0
            // and not appended to.
            FPGAConfigTable.Points = 0;
            while (str != null)
            {
               StringElements = str.Split(',');
               // Each row needs at least two fields. A blank or one-field row makes index 1 out of
               // range, which throws and returns 1010, with Points already counting the rows
               // before it.
               GetU16(StringElements[0], ref FPGAConfigTable.Register[FPGAConfigTable.Points]);
               GetU16(StringElements[1], ref FPGAConfigTable.Data[FPGAConfigTable.Points]);
               FPGAConfigTable.Points++;
               str = sr.ReadLine();
               if (str == null) break;
            }
         }
         catch
         {
            sr.Close();
            return 1010;
         }
         sr.Close();
         return 0;
      }

      /// <summary>
      /// Writes one title line, then one Register,Data row per point, the layout ReadFPGAConfigFile
      /// parses.
      /// </summary>
      public void SaveFPGAConfigFile(string FileName, FPGAConfigTableClass FPGAConfigTable)
      {
         int i;
         StreamWriter sw;
         try
         {
            sw = new StreamWriter(FileName);
         }
         catch
         {
            MessageBox.Show("Error.  File " + FileName +  " is open.");
            return;
         }
         sw.WriteLine("Beldevio OCT FPGA Configuration File,");
         for (i = 0; i < FPGAConfigTable.Points; i++)
         {
            sw.WriteLine(FPGAConfigTable.Register[i].ToString() + "," +
               FPGAConfigTable.Data[i].ToString());
         }
         sw.Close();
      }

      /// <summary>
      /// Sends the whole FPGA configuration table in one SET_FPGA_CONFIG_TABLE command. Payload1
      /// carries the point count, and the buffer carries four bytes per point.
      /// </summary>
      public UInt32 SendFPGAConfig(FPGAConfigTableClass FPGAConfigTable)
      {
         UInt32 Rtn = 0;
         UInt32 BytesTransferred = 0;
         UInt32 ExternalStatus = 0;
         UInt32 Payload1 = 0, Payload2 = 0, Payload3 = 0, Payload4 = 0, Payload5 = 0, Payload6 = 0;
         byte[] Spare = new byte[10];
         byte[] Data = new byte[200 * 100 * 2 * 2 * 4];	//2 is 16bit to 8-bit, 2 is peak+mean, 4 is frames per buffer, 100 max vectors

         // Lets the form process pending messages before the blocking transfer starts.
         System.Windows.Forms.Application.DoEvents();

         // Registers fill the buffer from offset 0, and data words start at Points*2, directly
         // after them. For 3 points, registers take bytes 0 to 5, data takes bytes 6 to 11, and
         // the payload size below is 3*4 = 12.
         UInt16ArrayToByteArray(ref FPGAConfigTable.Register, ref Data, FPGAConfigTable.Points, 0);
         UInt16ArrayToByteArray(ref FPGAConfigTable.Data, ref Data, FPGAConfigTable.Points, FPGAConfigTable.Points * 2);

         Payload1 = FPGAConfigTable.Points;

         Rtn = SendCommand(
            COMMAND_IDs.SET_FPGA_CONFIG_TABLE,
            0,//offset
            FPGAConfigTable.Points * 4,//payload size
            ref Payload1,
            ref Payload2,
            ref Payload3,
            ref Payload4,
            ref Payload5,
            ref Payload6,
            ref Data,
            ref Spare,
            ref BytesTransferred,
            ref ExternalStatus
            , true);

         // A transport error from SendCommand takes precedence. Otherwise the device's own status
         // is returned, with 0 meaning success.
         if (Rtn != 0) return (Rtn);
         return (ExternalStatus);
      }

      /// <summary>
      /// Reads the FPGA configuration table back from the device and unpacks it with the same
      /// registers-then-data layout that SendFPGAConfig uses.
      /// </summary>
      public UInt32 RequestFPGAConfig(ref FPGAConfigTableClass FPGAConfigTable)
      {
         UInt32 Rtn;
         UInt32 BytesTransferred = 0;
         UInt32 ExternalStatus = 0;
         UInt32 Payload1 = 0, Payload2 = 0, Payload3 = 0, Payload4 = 0, Payload5 = 0, Payload6 = 0;
         byte[] Data = new byte[200 * 100 * 2 * 2 * 4];	//2 is 16bit to 8-bit, 2 is peak+mean, 4 is frames per buffer, 100 max vectors
         byte[] Spare = new byte[10];

         Rtn = SendCommand(
            COMMAND_IDs.GET_FPGA_CONFIG_TABLE,
            0,//offset
            0,//payload size
            ref Payload1,
            ref Payload2,
            ref Payload3,
            ref Payload4,
            ref Payload5,
            ref Payload6,
            ref Spare,
            ref Data,
            ref BytesTransferred,
            ref ExternalStatus,
            false);
         // Points is taken from Payload1 before the status checks, so it changes even when the
         // call then fails.
         FPGAConfigTable.Points = Payload1;

         if (Rtn != 0) return (Rtn);
         if (ExternalStatus != 0) return (ExternalStatus);

         // Each half is Points*2 bytes. The data words are read from offset Points*2, mirroring
         // the packing in SendFPGAConfig.
         ByteArrayToUInt16(ref Data, ref  FPGAConfigTable.Register, FPGAConfigTable.Points * 2, 0);
         ByteArrayToUInt16(ref Data, ref  FPGAConfigTable.Data, FPGAConfigTable.Points * 2, FPGAConfigTable.Points * 2);

         return (0);
      }


      /// <summary>
      /// Asks the device to switch to the numbered configuration, which is passed in Payload1. No
      /// data buffer content is used.
      /// </summary>
      public UInt32 SwitchConfiguration(int ConfigNumber)
      {
         UInt32 Rtn;
         UInt32 BytesTransferred = 0;
         UInt32 ExternalStatus = 0;
         UInt32 Payload1 = 0, Payload2 = 0, Payload3 = 0, Payload4 = 0, Payload5 = 0, Payload6 = 0;
         byte[] Data = new byte[10];	//dummy
         byte[] Spare = new byte[10];

         Payload1 = (UInt32)ConfigNumber;

         Rtn = SendCommand(
            COMMAND_IDs.SWITCH_CONFIGURATION,
            0,//offset
            0,//payload size
            ref Payload1,
            ref Payload2,
            ref Payload3,
            ref Payload4,
            ref Payload5,
            ref Payload6,
            ref Data,
            ref Spare,
            ref BytesTransferred,
            ref ExternalStatus,
            false);

         if (Rtn == 0x21) return (1048);	//"no add-on board attached" will prevent switching configurations
         if (Rtn != 0) return (Rtn);
         if (ExternalStatus != 0) return (ExternalStatus);
         return (0);
      }

      /// <summary>
      /// ConfigNumber is written only on success. On any error it keeps the caller's value.
      /// </summary>
      public UInt32 GetConfiguration(ref int ConfigNumber)
      {
         UInt32 Rtn;
         UInt32 BytesTransferred = 0;
         UInt32 ExternalStatus = 0;
         UInt32 Payload1 = 0, Payload2 = 0, Payload3 = 0, Payload4 = 0, Payload5 = 0, Payload6 = 0;
         byte[] Data = new byte[10];	//dummy
         byte[] Spare = new byte[10];

         Rtn = SendCommand(
            COMMAND_IDs.GET_CONFIGURATION,
            0,//offset
            0,//payload size
            ref Payload1,
            ref Payload2,
            ref Payload3,
            ref Payload4,
            ref Payload5,
            ref Payload6,
            ref Data,
            ref Spare,
            ref BytesTransferred,
            ref ExternalStatus,
            false);

         if (Rtn != 0) return (Rtn);
         if (ExternalStatus != 0) return (ExternalStatus);
         // The current configuration number comes back in Payload1.
         ConfigNumber = (int)Payload1;
         return (0);
      }

      /// <summary>
      /// Reads a count of loaded configurations from Payload1. The output is left unchanged on
      /// error.
      /// </summary>
      public UInt32 GetLoadedConfiguration(ref int LoadedConfigurations)
      {
         UInt32 Rtn;
         UInt32 BytesTransferred = 0;
         UInt32 ExternalStatus = 0;
         UInt32 Payload1 = 0, Payload2 = 0, Payload3 = 0, Payload4 = 0, Payload5 = 0, Payload6 = 0;
         byte[] Data = new byte[10];	//dummy
         byte[] Spare = new byte[10];

         Rtn = SendCommand(
            COMMAND_IDs.GET_LOADED_CONFIGURATIONS,
            0,//offset
            0,//payload size
            ref Payload1,
            ref Payload2,
            ref Payload3,
            ref Payload4,
            ref Payload5,
            ref Payload6,
            ref Data,
            ref Spare,
            ref BytesTransferred,
            ref ExternalStatus,
            false);

         if (Rtn != 0) return (Rtn);
         if (ExternalStatus != 0) return (ExternalStatus);
         LoadedConfigurations = (int)Payload1;
         return (0);
      }

      /// <summary>
      /// Rebuilds a DAC table from the device: the table of contents gives the point count, speed
      /// and mode, and each sector then fills its slice of the point arrays.
      /// </summary>
      public UInt32 RequestGen2DAC(ref OCTGen2DACTableClass DACTable)
      {
         UInt32 Rtn;
         int i;
         OCTGen2DACTableOfContentsClass ContentsElementsFromDevice = new OCTGen2DACTableOfContentsClass();
         OCTGen2DACTableSectorClass SectorElementsFromDevice = new OCTGen2DACTableSectorClass();

         Rtn = ReadDACTableOfContents(ref ContentsElementsFromDevice);
         // The caller's table is replaced before the status check. On a failed contents read it is
         // therefore set from a default-constructed contents object.
         DACTable = new OCTGen2DACTableClass();
         SetDACTableDataFromTableOfContents(ref DACTable, ContentsElementsFromDevice);
         if (Rtn != 0) return (Rtn);
         // A sector count above 100 returns success with only the header fields set and no point
         // data loaded.
         if (ContentsElementsFromDevice.Sectors > 100) return (0);

         for (i = 0; i < ContentsElementsFromDevice.Sectors; i++)
         {
            // The same sector object is reassigned on each pass. It is copied into DACTable before
            // the next read.
            Rtn = ReadOneDACSector(i, ref SectorElementsFromDevice);
            if (Rtn != 0) return (Rtn);

            AddSectorToDACTable(DACTable, SectorElementsFromDevice);
         }
         return 0;
      }

      /// <summary>
      /// Copies only the header fields. The point arrays are sized later, from the first sector, in
      /// AddSectorToDACTable.
      /// </summary>
      private void SetDACTableDataFromTableOfContents(ref OCTGen2DACTableClass DACTable, OCTGen2DACTableOfContentsClass TOC)
      {
         DACTable.Points = TOC.NumberofPoints;
         DACTable.Speed = TOC.Speed;
         DACTable.FastOrSlow = TOC.FastOrSlow;
      }

      /// <summary>
      /// Each point takes five consecutive DACData words: Filter, Pullin, SOA, Pump, then a flag
      /// word. Values are placed at ThisSectorStartPoint onward, so sectors can fill the table in
      /// any order.
      /// </summary>
      private void AddSectorToDACTable(OCTGen2DACTableClass DACTable, OCTGen2DACTableSectorClass Sector)
      {
         // The arrays are resized through SetSize when absent or when their length differs from
         // the sector's TotalPoints.
         if (DACTable.Filter == null) DACTable.SetSize(Sector.TotalPoints);
         if (DACTable.Filter.Length != Sector.TotalPoints) DACTable.SetSize(Sector.TotalPoints);
         int i, j = 0;
         for (i = 0; i < Sector.ThisSectorPoints; i++)
         {
            DACTable.Filter[Sector.ThisSectorStartPoint + i] = Sector.DACData[j++];
            DACTable.Pullin[Sector.ThisSectorStartPoint + i] = Sector.DACData[j++];
            DACTable.SOA[Sector.ThisSectorStartPoint + i] = Sector.DACData[j++];
            DACTable.Pump[Sector.ThisSectorStartPoint + i] = Sector.DACData[j++];

            // Both triggers are cleared first, so a flag bit that is not set leaves 0.
            DACTable.SweepTrigger[Sector.ThisSectorStartPoint + i] = 0;
            DACTable.BlankingTrigger[Sector.ThisSectorStartPoint + i] = 0;
            // Bit 0 of the flag word sets SweepTrigger and bit 1 sets BlankingTrigger. A flag word
            // of 3 sets both, and 2 sets only BlankingTrigger. j advances only on the second test,
            // so both tests read the same word.
            if ((Sector.DACData[j] & 1) != 0) DACTable.SweepTrigger[Sector.ThisSectorStartPoint + i] = 1;
            if ((Sector.DACData[j++] & 2) != 0) DACTable.BlankingTrigger[Sector.ThisSectorStartPoint + i] = 1;
         }
      }

      /// <summary>
      /// Downloads the DAC table sector by sector, stopping at the first failing sector and
      /// returning its code. A table with 0 points sends nothing and returns 0.
      /// </summary>
      public UInt32 SendGen2DAC(OCTGen2DACTableClass DACTable)
      {
         UInt32 Rtn;
         OCTGen2DACTableSectorClass Sector;

         const int MaxPointsPerSector = OCT_DATA_SIZES.DAC_TABLE_POINTS_PER_SECTOR;

         int PointsDone = 0;
         int ThisSectorPoints = 0;
         int ThisSectorStartPoint = 0;
         int ThisSectorNumber = 0;
         // This is a rounding-up division. For example, 250 points at 100 per sector gives
         // (250+99)/100 = 3 sectors.
         int TotalSectors = (DACTable.Points + MaxPointsPerSector - 1) / MaxPointsPerSector;



         while (PointsDone < DACTable.Points)
         {
            //break table data up into sectors and download 
            ThisSectorPoints = Math.Min(DACTable.Points - PointsDone, MaxPointsPerSector);
            Sector = new OCTGen2DACTableSectorClass(ThisSectorPoints);
            // Each sector is built fresh and holds only its own slice, copied from the full table
            // at ThisSectorStartPoint.
            Sector.CopyPointsFromFullDACTable(DACTable, ThisSectorStartPoint, ThisSectorPoints);

            Sector.ThisSector = ThisSectorNumber;
            Sector.ThisSectorPoints = ThisSectorPoints;
            Sector.ThisSectorStartPoint = ThisSectorStartPoint;
            Sector.TotalSectors = TotalSectors;
            // Byte counts are left at 0 here. The sent size comes from the serialized array length
            // in DownloadOneDACSector.
            Sector.TotalBytes = 0;
            Sector.TotalPoints = DACTable.Points;
            Sector.ThisSectorBytes = 0;

            // The table-wide Speed, FastOrSlow and point count go with every sector, not just the
            // first.
            Rtn = DownloadOneDACSector(Sector, true, (uint)DACTable.Speed, (uint)DACTable.FastOrSlow, (uint)DACTable.Points);
            if (Rtn != 0) return (Rtn);

            PointsDone += ThisSectorPoints;
            ThisSectorStartPoint += ThisSectorPoints;
            ThisSectorNumber++;
         }
         return 0;
      }

      /// <summary>
      /// Sends the point count, speed and fast/slow mode in Payload1 to Payload3 with an empty data
      /// payload. It returns the transport error first, then the device status, else 0.
      /// </summary>
      private UInt32 InitializeDACDownload(int NumberOfPoints, int Speed, int FastOrSlow)
      {
         byte[] Data = new byte[100];
         byte[] Spare = new byte[100];
         UInt32 BytesTransferred = 0;
         UInt32 Payload1 = 0, Payload2 = 0, Payload3 = 0, Payload4 = 0, Payload5 = 0, Payload6 = 0;
         UInt32 ExternalStatus = 0;

         Payload1 = (UInt32)NumberOfPoints;
         Payload2 = (UInt32)Speed;
         Payload3 = (UInt32)FastOrSlow;
         UInt32 Rtn = SendCommand(
            COMMAND_IDs.INITIALIZE_DAC_DOWNLOAD,
            0,//address/register
            0,//payload size
            ref Payload1,
            ref Payload2,
            ref Payload3,
            ref Payload4,
            ref Payload5,
            ref Payload6,
            ref Spare,
            ref Data,
            ref BytesTransferred,
            ref ExternalStatus,
            false);

         if (Rtn != 0) return (Rtn);
         if (ExternalStatus != 0) return (ExternalStatus);
         return (Rtn);
      }

      /// <summary>
      /// Reads the DAC download progress from the device. The three outputs are written only when
      /// both the transport result and the device status are 0.
      /// </summary>
      private UInt32 GetInitDACDownloadStatus(ref int TotalSectors, ref int SectorsRemaining, ref int TotalBytes)
      {
         byte[] Data = new byte[100];
         byte[] Spare = new byte[100];
         UInt32 BytesTransferred = 0;
         UInt32 Payload1 = 0, Payload2 = 0, Payload3 = 0, Payload4 = 0, Payload5 = 0, Payload6 = 0;
         UInt32 ExternalStatus = 0;

         UInt32 Rtn = SendCommand(
            COMMAND_IDs.GET_INIT_DAC_DOWNLOAD_STATUS,
            0,//address/register
            0,//payload size
            ref Payload1,
            ref Payload2,
            ref Payload3,
            ref Payload4,
            ref Payload5,
            ref Payload6,
            ref Spare,
            ref Data,
            ref BytesTransferred,
            ref ExternalStatus,
            false);

         if (Rtn != 0) return (Rtn);
         if (ExternalStatus != 0) return (ExternalStatus);

         // Payload1 to Payload3 carry total sectors, sectors remaining and total bytes, in that
         // order.
         TotalSectors = (int)Payload1;
         SectorsRemaining = (int)Payload2;
         TotalBytes = (int)Payload3;
         return (Rtn);
      }

      /// <summary>
      /// Serializes one sector and sends it in a single DOWNLOAD_DAC_TABLE_SECTOR command. The
      /// payload words carry the sector's point count, speed, mode, a first-sector flag and the
      /// table's total points.
      /// </summary>
      private UInt32 DownloadOneDACSector(OCTGen2DACTableSectorClass DACSector, bool Verify, UInt32 Speed, UInt32 FastOrSlow, UInt32 TotalPoints)
      {
         byte[] r = new byte[100];
         // The bytes sent are exactly what ToByteArray produces, and Data.Length below is passed
         // as the payload size.
         byte[] Data = DACSector.ToByteArray();
         UInt32 BytesTransferred = 0;
         UInt32 Payload1 = 0, Payload2 = 0, Payload3 = 0, Payload4 = 0, Payload5 = 0, Payload6 = 0;
         UInt32 ExternalStatus = 0;

         Payload1 = (UInt32)DACSector.ThisSectorPoints;
         Payload2 = Speed;
         Payload3 = FastOrSlow;
         // Payload4 is 1 only for sector 0 and 0 for every later sector.
         if (DACSector.ThisSector == 0) Payload4 = 1;
         else Payload4 = 0;
         Payload5 = TotalPoints;
         UInt32 Rtn = SendCommand(
            COMMAND_IDs.DOWNLOAD_DAC_TABLE_SECTOR,
            0,//address/register
            (uint)Data.Length,//payload size
            ref Payload1,
            ref Payload2,
            ref Payload3,
            ref Payload4,
            ref Payload5,
            ref Payload6,
            ref Data,
            ref r,
            ref BytesTransferred,
            ref ExternalStatus,
            false);

         if (Rtn != 0) return (Rtn);
         if (ExternalStatus != 0) return (ExternalStatus);
         return (Rtn);

      }

      /// <summary>
      /// Reads the DAC header from flash into a 1000-byte buffer and parses it. TOC is replaced
      /// only when both status checks pass.
      /// </summary>
      private UInt32 ReadDACTableOfContents(ref OCTGen2DACTableOfContentsClass TOC)
      {
         byte[] Data = new byte[1000];
         byte[] Spare = new byte[100];
         UInt32 BytesTransferred = 0;
         UInt32 Payload1 = 0, Payload2 = 0, Payload3 = 0, Payload4 = 0, Payload5 = 0, Payload6 = 0;
         UInt32 ExternalStatus = 0;

         UInt32 Rtn = SendCommand(
            COMMAND_IDs.READ_DAC_HEADER_FROM_FLASH,
            0,//address/register
            0,//payload size
            ref Payload1,
            ref Payload2,
            ref Payload3,
            ref Payload4,
            ref Payload5,
            ref Payload6,
            ref Spare,
            ref Data,
            ref BytesTransferred,
            ref ExternalStatus,
            false);

         if (Rtn != 0) return (Rtn);
         if (ExternalStatus != 0) return (ExternalStatus);
         TOC = new OCTGen2DACTableOfContentsClass(Data);
         return (0);
      }


      /// <summary>
      /// Reads one DAC sector, selected by Payload1, into a 5000-byte buffer and parses it into a
      /// new sector object.
      /// </summary>
      private UInt32 ReadOneDACSector(int Sector, ref OCTGen2DACTableSectorClass DACSector)
      {
         byte[] Data = new byte[5000];
         byte[] Spare = new byte[100];
         UInt32 BytesTransferred = 0;
         UInt32 Payload1 = 0, Payload2 = 0, Payload3 = 0, Payload4 = 0, Payload5 = 0, Payload6 = 0;
         UInt32 ExternalStatus = 0;

         Payload1 = (uint)Sector;
         UInt32 Rtn = SendCommand(
            COMMAND_IDs.READ_DAC_PACKET_FROM_FLASH,
            0,//address/register
            0,//payload size
            ref Payload1,
            ref Payload2,
            ref Payload3,
            ref Payload4,
            ref Payload5,
            ref Payload6,
            ref Spare,
            ref Data,
            ref BytesTransferred,
            ref ExternalStatus,
            false);

         if (Rtn != 0) return (Rtn);
         if (ExternalStatus != 0) return (ExternalStatus);
         // A reported transfer above 10000 bytes is rejected with code 1, before any parsing.
         if (BytesTransferred > 10000) return (1);
         DACSector = new OCTGen2DACTableSectorClass(Data);
         return (0);
      }

      /// <summary>
      /// Writes a heading line and then one WhichDAC,Register,Value row per entry up to TableSize.
      /// These are the three fields ReadGen2DACSetupFile requires on each row.
      /// </summary>
      public void WriteGen2DACSetupFile(string FileName, DACRegisterSetupTableClass DACRegisterSetupTable)
      {
         int i;
         StreamWriter sw;
         try
         {
            sw = new StreamWriter(FileName);
         }
         catch (Exception e)
         {
            MessageBox.Show("Error.  File " + FileName + " is open.\r\n" + e.ToString());
            return;
         }
         sw.WriteLine("Which DAC (0/1),Register,Value");

         for (i = 0; i < DACRegisterSetupTable.TableSize; i++)
         {
            sw.WriteLine(
               DACRegisterSetupTable.WhichDAC[i].ToString() + "," +
               DACRegisterSetupTable.Register[i].ToString() + "," +
               DACRegisterSetupTable.Value[i].ToString());
         }
         sw.Close();
      }

      /// <summary>
      /// Reads register setup rows from a copy of the file, which it deletes again. Returns 1010 if
      /// the file cannot be copied or opened, or the first data row is missing or does not have
      /// exactly three fields.
      /// </summary>
      public UInt32 ReadGen2DACSetupFile(string FileName, ref DACRegisterSetupTableClass DACRegisterSetupTable)
      {
         string[] StringElements;
         string str = "";
         List<string> FileLines = new List<string>();
         //create a copy, we may not have permission to read file in it's original location. Once locked file,
         //if we don't have permission to read, we cannot unlock
         string TempFile = Path.GetTempFileName();
         // GetTempFileName creates an empty file, and File.Copy without overwrite would throw
         // because the target exists, so the file is removed before copying.
         File.Delete(TempFile);

         StreamReader sr;
         try
         {
            File.Copy(FileName, TempFile);
            sr = new StreamReader(TempFile);
         }
         catch
         {
            return Host_Error_Codes.ERROR_READING_DAC_FILE;
         }

         //first line is text line, ignore
         str = sr.ReadLine() ?? "";
         // The first line is skipped only if it contains "Value". Otherwise it is kept and treated
         // as the first data row. A missing line reads as an empty one.
         if (str.Contains("Value")) str = sr.ReadLine() ?? "";
         //next line real data
         StringElements = str.Split(',');
         if (StringElements.Length != 3) { sr.Close(); File.Delete(TempFile); return (Host_Error_Codes.ERROR_READING_DAC_FILE); }
         FileLines.Add(str);

         // Later rows are read until the end of the file or the first row without exactly three
         // fields. That row and everything after it are ignored.
         while (!sr.EndOfStream)
         {
            str = sr.ReadLine();
            StringElements = str.Split(',');
            if (StringElements.Length != 3) break;
            FileLines.Add(str);
         }
         sr.Close();
         File.Delete(TempFile);

         // Rows are parsed only after the file is closed and its copy deleted. The caller's table
         // is replaced by a new one, filled from index 0.
         DACRegisterSetupTable = new DACRegisterSetupTableClass();
         for (int i = 0; i < FileLines.Count; i++)
         {
            StringElements = FileLines[i].Split(',');
            GetI32(StringElements[0], ref DACRegisterSetupTable.WhichDAC[i]);
            GetI32(StringElements[1], ref DACRegisterSetupTable.Register[i]);
            GetI32(StringElements[2], ref DACRegisterSetupTable.Value[i]);
         }
         // TableSize equals the number of accepted rows, at least 1 on this path.
         DACRegisterSetupTable.TableSize = FileLines.Count;
         return 0;
      }

      //Generic FPGA Settings commands

      public UInt32 WriteFPGASettingsToFile(string filename, FPGASettingsClass FPGASettings)
      {
         UInt32 ret = 0;

         // The writer is created outside the try, so failing to open the file throws to the caller
         // instead of returning an error code.
         System.IO.TextWriter writer = new StreamWriter(filename);
         try
         {
            XmlSerializer xs = new XmlSerializer(typeof(FPGASettingsClass));
            xs.Serialize(writer, FPGASettings);
         }
         catch
         {
            ret = Host_Error_Codes.ERROR_WRITING_FPGA_SETTINGS;
         }
         // Errors on closing are ignored, so the return value reflects only serialization.
         try
         {
            writer.Close();
         }
         catch
         {
         }
         return (ret);
      }

      /// <summary>
      /// Deserializes the whole settings object. A failure to open the file throws to the caller.
      /// </summary>
      public UInt32 ReadFPGASettingsFromFile(string filename, ref FPGASettingsClass FPGASettings)
      {
         XmlSerializer xs = new XmlSerializer(typeof(FPGASettingsClass));
         System.IO.TextReader reader = new StreamReader(filename);
         try
         {
            FPGASettings = ((FPGASettingsClass)xs.Deserialize(reader));
         }
         catch
         {
            // When parsing fails, the caller gets the one-entry default settings together with the
            // error code, not a null or partial object.
            FPGASettings = CreateInitialFPGASettings();
            reader.Close();
            return Host_Error_Codes.ERROR_READING_FPGA_SETTINGS;
         }
         reader.Close();
         return (0);
      }

      /// <summary>
      /// Holds one placeholder entry with an empty name and value 0, so the list is never empty and
      /// SendFPGASettings will not reject it.
      /// </summary>
      public FPGASettingsClass CreateInitialFPGASettings()
      {
         FPGASettingsClass NewScanSettings = new FPGASettingsClass();
         NewScanSettings.IntScanSettings.Add(new IntScanSetting("", 0));
         return (NewScanSettings);
      }

      public UInt32 SendFPGASettings(FPGASettingsClass FPGASettings)
      {
         // Only the values are sent, in list order. Names stay on the host.
         if (FPGASettings.IntScanSettings.Count == 0) return (Host_Error_Codes.FPGA_SETTINGS_ARE_EMPTY);
         int i;
         int[] IntVals = new int[FPGASettings.IntScanSettings.Count];
         for (i = 0; i < FPGASettings.IntScanSettings.Count; i++) IntVals[i] = FPGASettings.IntScanSettings[i].val;
         return (SetFPGASettings((UInt32)FPGASettings.IntScanSettings.Count, IntVals));
      }

      /// <summary>
      /// Rebuilds the list from device names and values, in the order the device returns them. The
      /// list is cleared first, so on error it is left empty.
      /// </summary>
      public UInt32 GetFPGASettings(ref FPGASettingsClass FPGASettings)
      {
         UInt32 ret;
         int i;
         UInt32 IntSettingsCount = 0;
         int[] Int_vals = new int[50];
         string[] Int_names = new string[50];
         FPGASettings.IntScanSettings.Clear();
         ret = GetFPGASettings(ref IntSettingsCount, ref Int_vals, ref Int_names);
         if (ret != 0) return (ret);

         for (i = 0; i < IntSettingsCount; i++)
         {
            FPGASettings.IntScanSettings.Add(new IntScanSetting(Int_names[i], Int_vals[i]));
         }
         return (ret);
      }


      //Generic DAQ Settings commands

      public UInt32 WriteDAQSettingsToFile(string filename, DAQSettingsClass DAQSettings)
      {
         UInt32 ret = 0;

         // Opening the file is outside the try, so an open failure reaches the caller as an
         // exception. Serialization errors become ERROR_WRITING_DAQ_SETTINGS.
         System.IO.TextWriter writer = new StreamWriter(filename);
         try
         {
            XmlSerializer xs = new XmlSerializer(typeof(DAQSettingsClass));
            xs.Serialize(writer, DAQSettings);
         }
         catch
         {
            ret = Host_Error_Codes.ERROR_WRITING_DAQ_SETTINGS;
         }
         try
         {
            writer.Close();
         }
         catch
         {
         }

         return (ret);
      }

      /// <summary>
      /// On a parse failure, DAQSettings is replaced with the defaults and
      /// ERROR_READING_DAQ_SETTINGS is returned.
      /// </summary>
      public UInt32 ReadDAQSettingsFromFile(string filename, ref DAQSettingsClass DAQSettings)
      {
         XmlSerializer xs = new XmlSerializer(typeof(DAQSettingsClass));
         System.IO.TextReader reader = new StreamReader(filename);
         try
         {
            DAQSettings = ((DAQSettingsClass)xs.Deserialize(reader));
         }
         catch
         {
            DAQSettings = CreateInitialDAQSettings();
            reader.Close();
            return Host_Error_Codes.ERROR_READING_DAQ_SETTINGS;
         }
         reader.Close();
         return (0);
      }

      /// <summary>
      /// Only the integer list gets a placeholder entry, which is the list SendDAQSettings checks
      /// for emptiness.
      /// </summary>
      public DAQSettingsClass CreateInitialDAQSettings()
      {
         DAQSettingsClass NewDAQSettings = new DAQSettingsClass();
         NewDAQSettings.IntScanSettings.Add(new IntScanSetting("", 0));

         return (NewDAQSettings);
      }

      public UInt32 SendDAQSettings(DAQSettingsClass DAQSettings)
      {
         // Only an empty integer list is rejected. The float and bool lists may be empty, and
         // their counts go out as 0.
         if (DAQSettings.IntScanSettings.Count == 0) return (Host_Error_Codes.DAQ_SETTINGS_ARE_EMPTY);
         int i;
         float[] FloatVals = new float[DAQSettings.FloatScanSettings.Count];
         int[] IntVals = new int[DAQSettings.IntScanSettings.Count];
         bool[] BoolVals = new bool[DAQSettings.BoolScanSettings.Count];

         for (i = 0; i < DAQSettings.FloatScanSettings.Count; i++) FloatVals[i] = DAQSettings.FloatScanSettings[i].val;
         for (i = 0; i < DAQSettings.IntScanSettings.Count; i++) IntVals[i] = DAQSettings.IntScanSettings[i].val;
         for (i = 0; i < DAQSettings.BoolScanSettings.Count; i++) BoolVals[i] = DAQSettings.BoolScanSettings[i].val;

         return (SetDAQSettings((UInt32)DAQSettings.FloatScanSettings.Count, (UInt32)DAQSettings.IntScanSettings.Count,
            (UInt32)DAQSettings.BoolScanSettings.Count, FloatVals, IntVals, BoolVals));
      }

      /// <summary>
      /// All three lists are cleared before the device call, so any error leaves them empty.
      /// </summary>
      public UInt32 GetDAQSettings(ref DAQSettingsClass DAQSettings)
      {
         UInt32 ret = 0;
         int i;
         UInt32 FloatSettingsCount = 0, BoolSettingsCount = 0, IntSettingsCount = 0;
         float[] Float_vals = new float[50];
         int[] Int_vals = new int[50];
         bool[] Bool_vals = new bool[50];
         string[] Float_names = new string[50];
         string[] Int_names = new string[50];
         string[] Bool_names = new string[50];

         DAQSettings.FloatScanSettings.Clear();
         DAQSettings.IntScanSettings.Clear();
         DAQSettings.BoolScanSettings.Clear();

         ret = GetDAQSettings(ref FloatSettingsCount, ref IntSettingsCount, ref BoolSettingsCount,
            ref Float_vals, ref Int_vals, ref Bool_vals, ref Float_names, ref Int_names, ref Bool_names);
         if (ret != 0) return (ret);

         // Counts above the 50-entry buffers return 1018 without filling any list.
         if (FloatSettingsCount > 50) return (1018);
         if (IntSettingsCount > 50) return (1018);
         if (BoolSettingsCount > 50) return (1018);

         for (i = 0; i < FloatSettingsCount; i++)
         {
            DAQSettings.FloatScanSettings.Add(new FloatScanSetting(Float_names[i], Float_vals[i]));
         }
         for (i = 0; i < IntSettingsCount; i++)
         {
            DAQSettings.IntScanSettings.Add(new IntScanSetting(Int_names[i], Int_vals[i]));
         }
         for (i = 0; i < BoolSettingsCount; i++)
         {
            DAQSettings.BoolScanSettings.Add(new BoolScanSetting(Bool_names[i], Bool_vals[i]));
         }
         return (ret);
      }

      //Analysis commands

      public UInt32 WriteScanSettingsToFile(string filename, AllScanSettingsClass ScanSettings)
      {
         UInt32 ret = 0;

         // Opening the file happens outside the try, so an open failure is thrown, not returned as
         // ERROR_WRITING_SCAN_SETTINGS.
         System.IO.TextWriter writer = new StreamWriter(filename);
         try
         {
            XmlSerializer xs = new XmlSerializer(typeof(AllScanSettingsClass));
            xs.Serialize(writer, ScanSettings);
         }
         catch (Exception)
         {
            ret = Host_Error_Codes.ERROR_WRITING_SCAN_SETTINGS;
         }
         try
         {
            writer.Close();
         }
         catch
         {
         }

         return (ret);
      }

      /// <summary>
      /// On a parse failure, ScanSettings becomes the one-entry-per-type defaults from
      /// CreateInitialScanSettings.
      /// </summary>
      public UInt32 ReadScanSettingsFromFile(string filename, ref AllScanSettingsClass ScanSettings)
      {
         XmlSerializer xs = new XmlSerializer(typeof(AllScanSettingsClass));
         System.IO.TextReader reader = new StreamReader(filename);
         try
         {
            ScanSettings = ((AllScanSettingsClass)xs.Deserialize(reader));
         }
         catch (Exception)
         {
            ScanSettings = CreateInitialScanSettings();
            reader.Close();
            return Host_Error_Codes.ERROR_READING_SCAN_SETTINGS;
         }
         reader.Close();
         return (0);
      }

      /// <summary>
      /// Each of the three lists gets one empty-named zero or false entry, so the float list is
      /// non-empty, as SendScanSettings requires.
      /// </summary>
      public AllScanSettingsClass CreateInitialScanSettings()
      {
         AllScanSettingsClass NewScanSettings = new AllScanSettingsClass();
         NewScanSettings.FloatScanSettings.Add(new FloatScanSetting("", 0));
         NewScanSettings.IntScanSettings.Add(new IntScanSetting("", 0));
         NewScanSettings.BoolScanSettings.Add(new BoolScanSetting("", false));
         return (NewScanSettings);
      }

      public UInt32 SendScanSettings(AllScanSettingsClass ScanSettings)
      {
         // Only the float list is checked for emptiness. Empty int or bool lists are sent with a
         // count of 0.
         if (ScanSettings.FloatScanSettings.Count == 0) return (Host_Error_Codes.SCAN_SETTINGS_ARE_EMPTY);
         int i;
         float[] FloatVals = new float[ScanSettings.FloatScanSettings.Count];
         int[] IntVals = new int[ScanSettings.IntScanSettings.Count];
         bool[] BoolVals = new bool[ScanSettings.BoolScanSettings.Count];

         for (i = 0; i < ScanSettings.FloatScanSettings.Count; i++) FloatVals[i] = ScanSettings.FloatScanSettings[i].val;
         for (i = 0; i < ScanSettings.IntScanSettings.Count; i++) IntVals[i] = ScanSettings.IntScanSettings[i].val;
         for (i = 0; i < ScanSettings.BoolScanSettings.Count; i++) BoolVals[i] = ScanSettings.BoolScanSettings[i].val;

         return (SetScanSettings((UInt32)ScanSettings.FloatScanSettings.Count, (UInt32)ScanSettings.IntScanSettings.Count,
            (UInt32)ScanSettings.BoolScanSettings.Count, FloatVals, IntVals, BoolVals));
      }


      public UInt32 GetScanSettings(ref AllScanSettingsClass ScanSettings)
      {
         UInt32 ret;
         int i;
         UInt32 FloatSettingsCount = 0, BoolSettingsCount = 0, IntSettingsCount = 0;
         float[] Float_vals = new float[50];
         int[] Int_vals = new int[50];
         bool[] Bool_vals = new bool[50];
         string[] Float_names = new string[50];
         string[] Int_names = new string[50];
         string[] Bool_names = new string[50];

         ScanSettings.FloatScanSettings.Clear();
         ScanSettings.IntScanSettings.Clear();
         ScanSettings.BoolScanSettings.Clear();

         // The result of this call is not checked until the end. The lists are filled from the
         // returned counts even when ret is nonzero, as long as no count exceeds 50.
         ret = GetScanSettings(ref FloatSettingsCount, ref IntSettingsCount, ref BoolSettingsCount,
            ref Float_vals, ref Int_vals, ref Bool_vals, ref Float_names, ref Int_names, ref Bool_names);

         // Any count above the 50-entry buffers returns an error and leaves all three lists empty.
         if ((FloatSettingsCount > 50) || (IntSettingsCount > 50) || (BoolSettingsCount > 50))
         {
            return (Host_Error_Codes.ERROR_READING_SCAN_SETTINGS);
         }

         for (i = 0; i < FloatSettingsCount; i++)
         {
            ScanSettings.FloatScanSettings.Add(new FloatScanSetting(Float_names[i], Float_vals[i]));
         }
         for (i = 0; i < IntSettingsCount; i++)
         {
            ScanSettings.IntScanSettings.Add(new IntScanSetting(Int_names[i], Int_vals[i]));
         }
         for (i = 0; i < BoolSettingsCount; i++)
         {
            ScanSettings.BoolScanSettings.Add(new BoolScanSetting(Bool_names[i], Bool_vals[i]));
         }
         return (ret);
      }

      public UInt32 WriteModuleSettingsToFile(string filename, ModuleSettingsClass ModuleSettings)
      {
         UInt32 ret = 0;

         System.IO.TextWriter writer = new StreamWriter(filename);
         try
         {
            XmlSerializer xs = new XmlSerializer(typeof(ModuleSettingsClass));
            xs.Serialize(writer, ModuleSettings);
         }
         catch
         {
            // Module settings reuse the scan-settings error codes, here and in
            // ReadModuleSettingsFromFile.
            ret = Host_Error_Codes.ERROR_WRITING_SCAN_SETTINGS;
         }
         try
         {
            writer.Close();
         }
         catch
         {
         }
         return (ret);
      }

      public UInt32 ReadModuleSettingsFromFile(string filename, ref ModuleSettingsClass ModuleSettings)
      {
         XmlSerializer xs = new XmlSerializer(typeof(ModuleSettingsClass));
         System.IO.TextReader reader = new StreamReader(filename);
         try
         {
            ModuleSettings = ((ModuleSettingsClass)xs.Deserialize(reader));
         }
         catch
         {
            // On a parse failure, the caller gets the default module settings and
            // ERROR_READING_SCAN_SETTINGS.
            ModuleSettings = CreateInitialModuleSettings();
            reader.Close();
            return Host_Error_Codes.ERROR_READING_SCAN_SETTINGS;
         }
         reader.Close();
         return (0);
      }

      /// <summary>
      /// The float and int lists each get one placeholder entry. The float one satisfies the
      /// emptiness check in SendModuleSettings.
      /// </summary>
      public ModuleSettingsClass CreateInitialModuleSettings()
      {
         ModuleSettingsClass NewModuleSettings = new ModuleSettingsClass();
         NewModuleSettings.ModuleSettingsFloat.Add(new FloatScanSetting("", 0));
         NewModuleSettings.ModuleSettingsInt.Add(new IntScanSetting("", 0));
         return (NewModuleSettings);
      }

      public UInt32 SendModuleSettings(ModuleSettingsClass ModuleSettings)
      {
         // Only the float list must be non-empty. Names are dropped, and values are sent in list
         // order with their counts.
         if (ModuleSettings.ModuleSettingsFloat.Count == 0) return (Host_Error_Codes.SCAN_SETTINGS_ARE_EMPTY);
         int i;
         float[] FloatVals = new float[ModuleSettings.ModuleSettingsFloat.Count];
         int[] IntVals = new int[ModuleSettings.ModuleSettingsInt.Count];

         for (i = 0; i < ModuleSettings.ModuleSettingsFloat.Count; i++) FloatVals[i] = ModuleSettings.ModuleSettingsFloat[i].val;
         for (i = 0; i < ModuleSettings.ModuleSettingsInt.Count; i++) IntVals[i] = ModuleSettings.ModuleSettingsInt[i].val;

         return (SetModuleSettings((UInt32)ModuleSettings.ModuleSettingsFloat.Count,
            (UInt32)ModuleSettings.ModuleSettingsInt.Count, FloatVals, IntVals));
      }

   }
}
