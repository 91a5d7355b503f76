/*
 * Appends timestamped text lines to a per-run log file, but only when a registry flag turns
 * logging on. The constructor picks a folder from the location choice, builds a file name from the
 * machine, thread and start time, then writes an init line and a header. Each writer waits on a
 * shared semaphore, opens the file in append mode, writes and closes it, so calls from several
 * threads do not interleave lines. Pause sends new text lines to a list in memory, and Resume
 * writes that list out in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.IO;
using System.Windows.Forms;

namespace System
{
    // change the default from enum to a string version of enum in ToString() methods
    internal class EnumWithToString
    {
        string description;
        internal EnumWithToString(string desc)
        {
            description = desc;
        }
        /// <summary>
        /// Returns the description given at construction instead of the type name.
        /// </summary>
        public override string ToString()
        {
            return description;
        }

    }  


    public class DebugLog_Class
    {
        /// <summary>
        /// Its initial count of 1 makes it work as a lock, so only one writer at a time touches the
        /// file or the paused list.
        /// </summary>
        Semaphore ClearToWriteSemaphore = new Semaphore(1, 100);
        string FileName = "";
        /// <summary>
        /// Read once in the constructor; when false, every write method and Resume return at once
        /// and FileName stays empty.
        /// </summary>
        private bool DebugLogEnable;
        public bool WriteCOMMessages = true;


        bool LogIsPaused;
        /// <summary>
        /// Fully formatted lines kept in arrival order until Resume writes them.
        /// </summary>
        List<string> PausedStrings = new List<string>();

        public DebugLog_Class(string LogName, DebugLogLocation Location)
        {
            string FolderName = "";
            string p_drive_folder = "";
            DebugLogEnable = Utilities.ReadRegistryKeyBoolDebug("UseDebugLog", false);
            if (DebugLogEnable == false) return;  // Nothing else to do.

            p_drive_folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BeldevioOCT") + Path.DirectorySeparatorChar;
 
            switch (Location)
            {
                case DebugLogLocation.APP_DATA:
                    // Make sure the OCT  directory exists
                    System.IO.Directory.CreateDirectory(p_drive_folder);
                    FolderName = p_drive_folder;
                    break;
                case DebugLogLocation.LOCAL:
                    // An empty folder makes the file name relative, so the file lands in the
                    // process's current directory.
                    FolderName = "";  // probably not write enabled
                    break;
                case DebugLogLocation.P_DRIVE_ERIC:
                    FolderName = @"P:\Scratch and Transfer\Alex Sample\OCTLogs\";  // shared directory.
                    break;
                case DebugLogLocation.P_DRIVE_NOBLE:
                    FolderName = @"P:\Scratch and Transfer\Jordan Example\RebootLog\";  // shared directory.
                    break;
            }
            // For example, LogName "Run" on machine "PC1" from thread 10 gives "Run-PC1-0xa-",
            // then month-day_hour-minute-second and ".txt".
            FileName = FolderName + LogName + "-" + Environment.MachineName + "-" + "0x" + System.Threading.Thread.CurrentThread.ManagedThreadId.ToString("x") + "-" + String.Format("{0:MM-dd_hh-mm-ss}.txt", DateTime.Now);

            try
            {
                // Append mode creates the file if it is absent; a failure here is swallowed, and
                // later writes try to open it again.
                StreamWriter file1 = new System.IO.StreamWriter(FileName, true);
                file1.WriteLine("Init");
                file1.Close();
            }
            catch (Exception)
            {
            }
            WriteToDebugLog(Environment.MachineName + "," + String.Format("{0:yyyy/MM/dd hh:mm:ss}", DateTime.Now));
            WriteToDebugLog(Application.ProductName);
            WriteToDebugLog(Application.ProductVersion);
        }


        /// <summary>
        /// Builds the line prefix: time to milliseconds, the hex thread id padded to four
        /// characters (10 becomes "a   "), then Utilities.MyMethodName's text padded to the given
        /// width.
        /// </summary>
        private void AppendFront(ref StringBuilder buf, int padding)
        {
            buf.Append( String.Format("{0:hh:mm:ss.fff}", DateTime.Now));
            buf.Append("  T 0x" + System.Threading.Thread.CurrentThread.ManagedThreadId.ToString("x").PadRight(4)+ " ");
            buf.Append(Utilities.MyMethodName().PadRight(padding) + "  ");
        }
        public void WriteToDebugLog(string str)
        {
            // Uses a default width of 40 columns for the method-name column.
            WriteToDebugLog(str, 40);
        }

        public void Pause()
        {
            // Only the flag is set, without taking the semaphore.
            LogIsPaused = true;
        }
        public void Resume()
        {
                if (DebugLogEnable == false) return;
            // Resume takes the semaphore like any writer, so no line is added or written while the
            // paused lines go out.
            ClearToWriteSemaphore.WaitOne();
            try
            {
                LogIsPaused = false;
                StreamWriter file1 = new System.IO.StreamWriter(FileName, true);
                foreach(string str2 in PausedStrings)
                    {
                        file1.WriteLine(str2);
                    }
                    // If opening the file throws, the list is kept, so a later Resume can still
                    // write those lines.
                    PausedStrings.Clear();
                file1.Close();
            }
            catch (Exception)
            {
            }
            ClearToWriteSemaphore.Release();
        }
        public void WriteToDebugLog(string str, int padding)
        {
            if (DebugLogEnable == false) return;
            ClearToWriteSemaphore.WaitOne();
            try
            {
                StringBuilder buf = new StringBuilder();

                this.AppendFront( ref buf, padding);
                buf.Append(str);
                // The stored line already carries its prefix, so its timestamp shows when it was
                // logged, not when Resume wrote it.
                if (LogIsPaused == true)
                {
                    {
                        PausedStrings.Add(buf.ToString());
                    }
                }
                else
                {
                    StreamWriter file1 = new System.IO.StreamWriter(FileName, true);
                    file1.WriteLine(buf.ToString());
                    file1.Close();
                }
            }
            catch (Exception)
            {
            }
            // Reached even when the write failed, because the catch swallows the error; without
            // the release, later writers would block.
            ClearToWriteSemaphore.Release();
        }
        /// <summary>
        /// Writes the header, then the first length bytes as unpadded lowercase hex separated by
        /// spaces, so bytes 10 and 255 give "a ff ". A length larger than the array throws inside
        /// the try, and the line is dropped.
        /// </summary>
        public void WriteByteArrayToLog(string header, ref byte[] bytes, int length)
        {
            if (DebugLogEnable == false) return;
            ClearToWriteSemaphore.WaitOne();
            try
            {
                StreamWriter file1 = new System.IO.StreamWriter(FileName, true);
                StringBuilder buf = new StringBuilder();

                this.AppendFront( ref buf, 40 );
                buf.Append(header + " ");
                for (int i = 0; i < length; i++)
                    buf.Append(bytes[i].ToString("x") + " ");
                file1.WriteLine(buf.ToString());
                file1.Close();
            }
            catch
            {
            }
            ClearToWriteSemaphore.Release();
        }
    }
}
