using System.Windows.Forms;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;
using System.Globalization;
using Microsoft.Win32;
using System.ComponentModel;
using System.Drawing;
using System.Threading;

namespace System
{
    /// <summary>
    /// Shared static helpers. Every "FromGUIThread" method follows one pattern: when called off the
    /// UI thread it marshals the work through Invoke, and otherwise it runs the work directly.
    /// </summary>
    public static class Utilities
    {

        //this DLLImport is for checking to see if required assemblies are present
        [DllImport("kernel32.dll", EntryPoint = "LoadLibrary", CharSet = CharSet.Auto, SetLastError = true)]
        static extern IntPtr LoadLibrary(string libname);

        //This function is used in testing and debugging to print out class properties
        public static string ObjectDumper(object obj)
        {

            // obj must not be null. Each property is written as its name padded to 30 columns, two
            // spaces, then its value.
            StringBuilder s = new StringBuilder();

            s.Append(obj.ToString() + Environment.NewLine);
            foreach (PropertyDescriptor descriptor in TypeDescriptor.GetProperties(obj))
            {
                string name = descriptor.Name;
                object value = descriptor.GetValue(obj);
                s.Append(name.PadRight(30) + "  " + value + Environment.NewLine);
            }

            return (s.ToString());
        }

        //Reads a stream and return an array of bytes
    
        public static byte[] ReadFully(System.IO.Stream stream, int initialLength)
        {
            // If we've been passed an unhelpful initial length, just
            // use 32K.
            if (initialLength < 1)
            {
                initialLength = 32768;
            }

            byte[] buffer = new byte[initialLength];
            int read = 0;

            int chunk;
            // Read fills the buffer from offset read up to its current capacity, and it returns 0
            // only at the end of the stream.
            while ((chunk = stream.Read(buffer, read, buffer.Length - read)) > 0)
            {
                read += chunk;

                // If we've reached the end of our buffer, check to see if there's
                // any more information
                if (read == buffer.Length)
                {
                    // A full buffer does not mean the stream has ended, so one byte is probed
                    // before the buffer is grown.
                    int nextByte = stream.ReadByte();

                    // End of stream? If so, we're done
                    if (nextByte == -1)
                    {
                        return buffer;
                    }

                    // Nope. Resize the buffer, put in the byte we've just
                    // read, and continue
                    byte[] newBuffer = new byte[buffer.Length * 2];
                    // The buffer doubles in size, for example 32768 to 65536. The probed byte goes
                    // at index read, right after the copied data.
                    Array.Copy(buffer, newBuffer, buffer.Length);
                    newBuffer[read] = (byte)nextByte;
                    buffer = newBuffer;
                    read++;
                }
            }
            // Buffer is now too big. Shrink it.
            byte[] ret = new byte[read];
            // Trims the result to exactly the bytes read, so an empty stream yields a zero-length
            // array.
            Array.Copy(buffer, ret, read);
            return ret;
        }

        //This function returns the count of all non-zero values in an array of bytes

        public static int CountNonZerosInByteArray(byte[] ar)
        {
            int x = 0;
            // A null array counts as having no set bytes.
            if (ar == null) { return 0; }
            for (int index = 0; index < ar.Length; index++)
            {
                // Both 0x00 and 0xFF are skipped, so only bytes with other values are counted.
                if ((ar[index] != 0) && (ar[index] != 0xFF))
                {
                    x++;
                }
            }
            return x;
        }

        //Check for a library at a location

        static bool CheckLibrary(string fileName)
        {          
            return LoadLibrary(fileName) == IntPtr.Zero;
        }

    
        // This Swap is for Generic Types, useful for .NET 2.0 and above

        public static void Swap<T>(ref T lhs, ref T rhs)
        {
            T temp = lhs;
            lhs = rhs;
            rhs = temp;
        }

        // This function converts Boolean to 1.0 or 0.0
    
        public static double boolToDouble(bool TheBool)
        {
            if (TheBool == true) { return 1.0; }
            else { return 0.0; }
        }

        // This function converts Boolean to 1 or 0

        public static Int16 boolToInt16(bool TheBool)
        {
            if (TheBool == true) { return 1; }
            else { return 0; }
        }

        // This function returns the highest value in the array
        // between the start index and end index

        public static double GetArrayMax(double[] dArray, int StartIndex, int EndIndex)
        {
            double maxValue = -999999999; // min value .. use this to find the max value

            // If either index is at or beyond the array length, 0.0 is returned and nothing is
            // searched. Within range, the loop covers StartIndex up to but not including EndIndex.
            if (dArray.Length > StartIndex && dArray.Length > EndIndex)
            {
                for (int i = StartIndex; i < EndIndex; i++)
                {
                    if (dArray[i] > maxValue)
                    {
                        maxValue = dArray[i];
                    }
                }
            }
            else
            {
                return 0.0;
            }

            return maxValue;
        }
        
        // This function returns the lowest value in the array
        // between the start index and end index

        public static double GetArrayMin(double[] dArray, int StartIndex, int EndIndex)
        {
            double minValue = 999999999; // max value .. use this to find the min value

            // If either index is at or beyond the array length, 0.0 is returned and nothing is
            // searched. Within range, the loop covers StartIndex up to but not including EndIndex.
            if (dArray.Length > StartIndex && dArray.Length > EndIndex)
            {
                for (int i = StartIndex; i < EndIndex; i++)
                {
                    if (dArray[i] < minValue)
                    {
                        minValue = dArray[i];
                    }
                }
            }
            else
            {
                return 0.0;
            }

            return minValue;
        }

        // This function converts an int32 value to a byte array starting at OutputStartIndex

        public static void Int32ToByteArray(Int32 Int32Val, ref byte[] bytearray, UInt32 OutputStartIndex)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            BinaryReader br = new BinaryReader(ms);

            // BinaryWriter writes the four bytes little-endian. For example, 0x01020304 lands as
            // 04 03 02 01 at OutputStartIndex through OutputStartIndex+3, so the caller's array
            // must have that room.
            bw.Write(Int32Val);
           
            ms.Seek(0, SeekOrigin.Begin);

            for (int i = 0; i < ms.Length; i++)
            {
                bytearray[i + OutputStartIndex] = br.ReadByte();
            }


        }

        // This function converts an int32 array with InputArraySize length to a byte array starting at OutputStartIndex
        public static void Int32ArrayToByteArray(Int32[] Int32Array, ref byte[] bytearray, UInt32 InputArraySize, UInt32 OutputStartIndex)
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter bw = new BinaryWriter(ms);
            BinaryReader br = new BinaryReader(ms);

            // When more values are requested than exist, bytearray is left untouched.
            if (InputArraySize > Int32Array.Length) {return;} // return error, if array size is larger than input array

            for (int i = 0; i < InputArraySize; i++)
            {
                bw.Write(Int32Array[i]);
            }


            ms.Seek(0, SeekOrigin.Begin);

            // Copies InputArraySize * 4 bytes, little-endian per value. For example, 3 values fill
            // 12 bytes starting at OutputStartIndex.
            for (int i = 0; i < ms.Length; i++)
            {
                bytearray[i + OutputStartIndex] = br.ReadByte();
            }


        }

        // get current method name useful for debugging

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string MyMethodName()
        {
            // NoInlining keeps this method as its own stack frame so the fixed frame index stays
            // stable. The indent is one space per frame beyond 10, so a depth of 14 gives 4
            // spaces.
            int i, j;
            string str = "";
            StackTrace lstackTrace = new StackTrace();
            lstackTrace.GetFrames();
            j = lstackTrace.FrameCount;
            for (i = 0; i < (j - 10); i++)
            { str += " "; }
            str += lstackTrace.GetFrame(4).GetMethod().Name;
            return str;
        }

        // get current method name useful for debugging

        public static string MyMethodName2()
        {
            // Same frame counting as MyMethodName, but it lists frames 4, 3 and 2 from this
            // method, each followed by a space.
            int i, j;
            string str = "";
            StackTrace lstackTrace = new StackTrace();
            lstackTrace.GetFrames();
            j = lstackTrace.FrameCount;
            for (i = 0; i < (j - 10); i++)
            { str += " "; }
            str += lstackTrace.GetFrame(4).GetMethod().Name + " ";
            str += lstackTrace.GetFrame(3).GetMethod().Name + " ";
            str += lstackTrace.GetFrame(2).GetMethod().Name + " ";
            return str;
        }

        // deep clone object in memory
        // just call y = Utilities.DeepClone(x) where x is the object 
        public static T DeepClone<T>(T obj)
        {
            // The object graph must be serializable by BinaryFormatter. The whole graph is copied,
            // so the result shares no references with obj.
            using (var ms = new MemoryStream())
            {
                var formatter = new BinaryFormatter();
                formatter.Serialize(ms, obj);
                ms.Position = 0;
                return (T)formatter.Deserialize(ms);
            }
        }

        //Suspends drawing on a control , stops flicker
    
        const int WM_SETREDRAW = 11;
        
        public static void SuspendDrawing(Control control)
        {
            // WM_SETREDRAW with wParam 0 stops the control from repainting. It must be paired with
            // ResumeDrawing, or the control stays unpainted.
            Message msgSuspendUpdate = Message.Create(control.Handle, WM_SETREDRAW, IntPtr.Zero, IntPtr.Zero);

            // Reading Handle creates the window handle if it does not exist yet.
            NativeWindow window = NativeWindow.FromHandle(control.Handle);
            window.DefWndProc(ref msgSuspendUpdate);
        }

        // Resume drawing on a control

        
        public static void ResumeDrawing(Control control)
        {
            IntPtr wparam = new IntPtr(1);
            // wParam 1 turns redrawing back on.
            Message msgResumeUpdate = Message.Create(control.Handle, WM_SETREDRAW, wparam, IntPtr.Zero);

            NativeWindow window = NativeWindow.FromHandle(control.Handle);
            window.DefWndProc(ref msgResumeUpdate);

            // Changes made while drawing was suspended were never painted, so the control is
            // invalidated to force a full repaint.
            control.Invalidate();
        }

        // more drawing utilities

        public static void DoubleBuffered(Control control, bool enable)
        {

        }

        // one dimensional interpolation

        public static double Interpolate(double x, double x0, double x1, double y0, double y1)
        {
            // if they are the same then don't interpolate
            if ((x1 - x0) == 0)
            {
                // A zero-width interval has no slope, so the midpoint of y0 and y1 is returned
                // instead of dividing by zero.
                return ((y0 + y1) / 2);
            }
            // Straight-line interpolation. For example, x=5 between x0=0 and x1=10, with y0=100
            // and y1=200, gives 150.
            return y0 + (x - x0) * (y1 - y0) / (x1 - x0);
        }

        public static int Interpolate(int x, int x0, int x1, int y0, int y1)
        {
            // if they are the same then don't interpolate
            if ((x1 - x0) == 0)
            {
                return ((y0 + y1) / 2);
            }
            // Integer division truncates the result. For example, x=1, x0=0, x1=3, y0=0, y1=10
            // gives 10/3 = 3.
            return y0 + (x - x0) * (y1 - y0) / (x1 - x0);
        }

        public static ushort Interpolate(ushort x, ushort x0, ushort x1, ushort y0, ushort y1)
        {
            // if they are the same then don't interpolate
            if ((x1 - x0) == 0)
            {
                return (ushort)((y0 + y1) / 2);
            }
            // The ushort operands are promoted to int for the arithmetic, so intermediate negative
            // slopes work. The result is cast back to ushort.
            return (ushort)(y0 + (x - x0) * (y1 - y0) / (x1 - x0));
        }

        //Convert a string to a byte[]
        
        public static byte[] GetBytes(string str)
        {
            // Copies the raw UTF-16 code units at two bytes per char, so "AB" becomes 4 bytes. No
            // text encoding is applied.
            byte[] bytes = new byte[str.Length * sizeof(char)];
            System.Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
            return bytes;
        }

        // get a string from a byte array
        public static string GetString(byte[] bytes)
        {
            // Reverses GetBytes by reading pairs of bytes back as chars.
            char[] chars = new char[bytes.Length / sizeof(char)];
            System.Buffer.BlockCopy(bytes, 0, chars, 0, bytes.Length);
            return new string(chars);
        }

        //truncate a string

        public static string Truncate(string value, int maxLength)
        {
            // value must not be null. Strings already at or under maxLength are returned as-is.
            if (value.Length > maxLength)
            {
                return value.Substring(0, maxLength);
            }
            else
            {
                return value;
            }
        }

        // draw tree view

        public static void DrawTreeView(TreeView TV, string Label, List<string> items , object ItemData)
        {

            // Each call adds one top-level node whose children are the items in list order.
            TreeNode Eventnode = new TreeNode(Label);
            TreeNode subitemNode;

            foreach(string s in items)
            {
                subitemNode = new TreeNode(s);
                Eventnode.Nodes.Add(subitemNode);
            }

            // if user selects node, there is ItemData associated with the group
            Eventnode.Tag = ItemData;

            TV.Nodes.Add(Eventnode);
            // Expands the node only after it is attached to the tree.
            Eventnode.ExpandAll();
           

        }

        public static void SetProgressBarFromGUIThread(ProgressBar PB,  int Value)
        {
            // Values above 100 are capped at 100. A negative value hides the bar, while 0 shows an
            // empty bar.
            if (Value > 100) { Value = 100; }
            if (PB.InvokeRequired == true)
            {
                // Any exception from Invoke, including one thrown inside the delegate, is
                // discarded.
                try
                {
                    PB.Invoke(new ThreadStart(delegate()
                    {
                        if (Value < 0)
                        {
                            PB.Visible = false;
                        }
                        else
                        {
                            PB.Visible = true;
                            PB.Value = Value;
                        }
                    }));
                }
                catch (Exception) { };
            }
            else
            {
                if (Value < 0)
                {
                    PB.Visible = false;
                }
                else
                {
                    PB.Visible = true;
                    PB.Value = Value;
                }
            }
        }

        public static void SetToolStripProgressBarFromGUIThread(ToolStrip TS, ToolStripProgressBar PB, int Value)
        {
            if (PB == null) { return; }
            if (PB.ProgressBar == null) { return; }
            // Values above 100 are capped at 100. Unlike the ProgressBar version, 0 as well as
            // negative values hide the bar.
            if (Value > 100) { Value = 100; }
            // The owning ToolStrip is used for the thread check because a ToolStripItem is not a
            // Control.
            if (TS.InvokeRequired == true)
            {
                try
                {
                    TS.Invoke(new ThreadStart(delegate()
                    {
                        if (Value <= 0)
                        {
                            PB.Visible = false;
                        }
                        else
                        {
                            PB.Visible = true;
                            PB.Value = Value;
                        }
                    }));
                }
                catch (Exception) { };
            }
            else
            {
                if (Value <= 0)
                {
                    PB.Visible = false;
                }
                else
                {
                    PB.Visible = true;
                    PB.Value = Value;
                }
            }
        }
        public static void RunFunctionFromGUIThread(Control GUIControl, Action Function)
        {

            if (GUIControl.InvokeRequired == true)
            {
                try
                {
                    // Invoke blocks the calling thread until Function has finished on the UI
                    // thread.
                    GUIControl.Invoke(new ThreadStart(delegate()
                    {
                        Function.Invoke();
                    }));
                }
                catch (Exception) { };
            }
            else
            {
                Function.Invoke();
            }
        }

        public static void RunFunctionFromGUIThread(Control GUIControl, string buf, Action<string> Function)
        {

            if (GUIControl.InvokeRequired == true)
            {
                try
                {
                    // buf is captured by the delegate and passed to Function on the UI thread.
                    GUIControl.Invoke(new ThreadStart(delegate()
                    {
                        Function.Invoke(buf);
                    }));
                }
                catch (Exception) { };
            }
            else
            {
                Function.Invoke(buf);
            }
        }

        public static void AddComboBoxItemFromGUIThread(ComboBox CB, string text)
        {
            if (CB.InvokeRequired == true)
            {
                try
                {
                    CB.Invoke(new ThreadStart(delegate ()
                    {
                        CB.Items.Add(text);
                    }));
                }
                catch (Exception) { };
            }
            else
            {
                CB.Items.Add(text);
            }
        }


        public static void SetComboBoxIndexGUIThread(ComboBox CB, int index)
        {
            if (CB.InvokeRequired == true)
            {
                try
                {
                    CB.Invoke(new ThreadStart(delegate ()
                    {
                        CB.SelectedIndex = index;
                    }));
                }
                catch (Exception) { };
            }
            else
            {
                CB.SelectedIndex = index;
            }
        }

        public static void SetCursorFromGUIThread(Form ThisForm, Cursor NewCursor)
        {
        // Make sure this is the userinterface thread.
            if (ThisForm.InvokeRequired == true)
                {
                    try
                    {
                        ThisForm.Invoke(new ThreadStart(delegate()
                        {
                        ThisForm.Cursor = NewCursor;
                        }));
                    }
                    catch (Exception) { };
        }
            else
            {
                ThisForm.Cursor = NewCursor;
            }
        }
        
        
        public static void InsertTabFromGUIThread(TabControl tc, int position, TabPage Tab)
        {
            // Make sure this is the userinterface thread.
                    if (tc.InvokeRequired == true)
                {
                            try
                            {
                        tc.Invoke(new ThreadStart(delegate ()
                                {
                        tc.TabPages.Insert(position, Tab);
                                }));
                            }
                            catch (Exception) { };
            }
            else
                    {
                tc.TabPages.Insert(position, Tab);
                    }

        }

        public static void SetControlTextFromGUIThread(Control tb, string buf)
        {
            // Make sure this is the userinterface thread.
            if (tb.InvokeRequired == true)
            {
                try
                {
                    tb.Invoke(new ThreadStart(delegate ()
                    {
                        tb.Text = buf;
                    }));
                }
                catch (Exception) { };
            }
            else
            {
                tb.Text = buf;
            }
        }

        /// <summary>
        /// The label has no thread affinity of its own, so the check is made on its ToolStrip.
        /// </summary>
        public static void SetToolStripLabelFromGUIThread(ToolStrip TS, ToolStripLabel tsl, string buf)
        {
            // Make sure this is the userinterface thread.
            if (TS.InvokeRequired == true)
            {
                try
                {
                    TS.Invoke(new ThreadStart(delegate ()
                    {
                        tsl.Text = buf;
                    }));
                }
                catch (Exception) { };
            }
            else
            {
                tsl.Text = buf;
            }
        }
        /// <summary>
        /// A sub-item is not a Control, so the check is made on the ListView that owns it.
        /// </summary>
        public static void SetListViewSubItemTextFromGUIThread(Control ListViewControl, ListViewItem.ListViewSubItem SubItem,  string Text)
        {

            if (ListViewControl.InvokeRequired == true)
            {
                try
                {
                    ListViewControl.Invoke(new ThreadStart(delegate ()
                    {
                        SubItem.Text = Text;
                    }));
                }
                catch (Exception) { };
            }
            else
            {
                SubItem.Text = Text;
            }
        }
        public static void SetControlEnableFromGUIThread(Control ctl, Boolean Enable)
        {
            // Make sure this is the userinterface thread.
            if (ctl.InvokeRequired == true)
            {
                try
                {
                    ctl.Invoke(new ThreadStart(delegate ()
                    {
                        ctl.Enabled = Enable;
                    }));
                }
                catch (Exception) { };
            }
            else
            {
                ctl.Enabled = Enable;
            }
        }

        /// <summary>
        /// A TreeNode is not a Control, so the check is made on its TreeView.
        /// </summary>
        public static void SetTreeNodeTextFromGUIThread(TreeView TV, TreeNode TN, string text)
        {
            // Make sure this is the userinterface thread.
            if (TV.InvokeRequired == true)
            {
                try
                {
                    TV.Invoke(new ThreadStart(delegate ()
                    {
                        TN.Text = text;
                    }));
                }
                catch (Exception) { };
            }
            else
            {
                TN.Text = text;
            }
        }
        public static void SetControlVisibleFromGUIThread(Control ctl, Boolean Visible)
        {
            // Make sure this is the userinterface thread.
            if (ctl.InvokeRequired == true)
            {
                try
                {
                    ctl.Invoke(new ThreadStart(delegate ()
                    {
                        ctl.Visible = Visible;
                    }));
                }
                catch (Exception) { };
            }
            else
            {
                ctl.Visible = Visible;
            }
        }

        public static void DrawStringProgressBar(ProgressBar PB, string buf)
        {
            using (StringFormat drawformat = new StringFormat())
            using (Graphics PBGraphics = PB.CreateGraphics())
            using (Font PBFont = new Font("Arial", 8.25f, FontStyle.Regular))
            {
                drawformat.Alignment = StringAlignment.Center;
                drawformat.LineAlignment = StringAlignment.Center;
                // Drawn with CreateGraphics, so the text is erased on the control's next repaint. It
                // is centred and shifted 7 pixels up from the middle.
                PBGraphics.DrawString(buf, PBFont, Brushes.Black, new PointF(PB.Width / 2, (PB.Height / 2) - 7), drawformat);
            }
        }


        // clamp functions

        public static double Clamp(double val, double min, double max)
        {
            // If min is greater than max, max wins.
            return Math.Min(Math.Max(val, min), max);
        }

        public static int Clamp(int val, int min, int max)
        {
            return Math.Min(Math.Max(val, min), max);
        }

        public static double Clamp100(double val)
        {
            // Limits a percentage to the range 0 to 100.
            return Clamp(val, 0, 100);
        }

        //Show an Error Message
    
        public static void ShowError(string msg, DebugLog_Class DebugLog)
        {
            MessageBox.Show(msg,  Application.ProductName, MessageBoxButtons.OK);
            
            // The message box is shown in every case; it is logged only when a log object is
            // given.
            if (DebugLog != null)
            {
                DebugLog.WriteToDebugLog(msg);
             }
        }

        // Can Number be evenly divided by MultipleOf
        public static bool IsMultiple(double Number, double MultipleOf)
        {
            // Both numbers are scaled by 1000 so steps down to three decimals can be tested. For
            // example, 2.5 and 0.5 become 2500 % 500 = 0, which gives true.
            double val = Number * 1000;
            double val2 = MultipleOf * 1000;

            if (val % val2 == 0)
            { return true; } 
                else { return false; }
        }

        // is this number close to the target
        
        public static bool IsCloseTo(double number, double target)
        {          
            // Treats a difference under 1e-5 as equal.
            if (Math.Abs(number - target) < 0.00001)
            {
                return true;
            }

            return false;
        }

        // Is number an integer
        public static bool IsInteger(double number)
        {
            // True when the number has no fractional part.
            return number == Math.Truncate(number);
        }


        public static string ToReadableAgeString(TimeSpan span)
        {
            // Whole years, rounded. For example, 730 days / 365.25 = 1.998, which gives "2".
            return string.Format("{0:0}", span.Days / 365.25);
        }


        //Return the time span as a string

        public static string ToReadableString(TimeSpan span)
        {
            // Parts equal to zero are left out, so a zero span gives an empty string.
            string formatted = string.Format("{0}{1}{2}{3}",
                span.Days > 0 ? string.Format("{0:0} days, ", span.Days) : string.Empty,
                span.Hours > 0 ? string.Format("{0:0} hours, ", span.Hours) : string.Empty,
                span.Minutes > 0 ? string.Format("{0:0} minutes, ", span.Minutes) : string.Empty,
                span.Seconds > 0 ? string.Format("{0:0} seconds", span.Seconds) : string.Empty);

            // Drops the trailing separator. For example, "2 hours, 5 minutes, " becomes "2 hours,
            // 5 minutes".
            if (formatted.EndsWith(", ")) formatted = formatted.Substring(0, formatted.Length - 2);

            return formatted;
        }

        // This function converts a raw byte array to a structure
        // Not all structure types are supported only DataTypes

        public static T BytesToStruct<T>(ref byte[] rawData)
        where T : struct
        {
            T result = default(T);
            // The array is pinned so its address cannot move during the copy. rawData must hold at
            // least Marshal.SizeOf(T) bytes.
            GCHandle handle = GCHandle.Alloc(rawData, GCHandleType.Pinned);
            try
            {
                // Get the address of the data array
                IntPtr buffer = handle.AddrOfPinnedObject();

                // overlay the data type on top of the raw data buffer
                result = (T)Marshal.PtrToStructure(buffer, typeof(T));
            }
            finally
            {
                // Freed in finally so the pin is released even if marshalling throws.
                handle.Free();
            }

            return result;
        }

        //This function converts a data structure into a byte array
        //Not all structure types are supported only DataTypes

        public static byte[] StructToBytes<T>(T data)
        where T : struct
        {
            // The buffer size comes from the marshalled layout of T, which can differ from its
            // managed size.
            byte[] rawdatas = new byte[Marshal.SizeOf(data)];
            GCHandle handle = GCHandle.Alloc(rawdatas, GCHandleType.Pinned);


            try
            {
                IntPtr rawDatasPtr = handle.AddrOfPinnedObject();
                Marshal.StructureToPtr(data, rawDatasPtr, false);
            }
            finally
            {
                handle.Free();
            }

            return rawdatas;
        }

        //Arrays Equal do not use SequenceEqual
        public static bool ByteArraysEqual(byte[] b1, byte[] b2)
        {
            // The same reference, including both being null, counts as equal.
            if (b1 == b2) { return true; }

            if (b1 == null || b2 == null) { return false; }

            // Compare the length overlap
            for (int i = 0; i < Math.Min(b1.Length, b2.Length); i++)
            {
                if (b1[i] != b2[i]) { return false; }
            }
            return true;

        }



        //This functions adds a row to a listview

        public static void AddToListView(string string1, string string2, string string3, ListView listv)
        {
            ListViewItem.ListViewSubItem item2 = new ListViewItem.ListViewSubItem();
            ListViewItem.ListViewSubItem item3 = new ListViewItem.ListViewSubItem();
            ListViewItem item1 = new ListViewItem();

            if (string2 != null)
            { item2.Text = string2.ToString(); }
            if (string3 != null)
            { item3.Text = string3.ToString(); }

            item1.SubItems.Add(item2);
            item1.SubItems.Add(item3);

            if (string1 != null)
            { item1.Text = string1; }

            listv.Items.Add(item1);
        }

        public static void AddToListView(string string1, string string2, string string3, string string4, ListView listv)
        {
            ListViewItem.ListViewSubItem item2 = new ListViewItem.ListViewSubItem();
            ListViewItem.ListViewSubItem item3 = new ListViewItem.ListViewSubItem();
            ListViewItem.ListViewSubItem item4 = new ListViewItem.ListViewSubItem();
            ListViewItem item1 = new ListViewItem();

            item2.Text = string2.ToString();
            item3.Text = string3.ToString();
            item4.Text = string4.ToString();

            item1.SubItems.Add(item2);
            item1.SubItems.Add(item3);
            item1.SubItems.Add(item4);
            item1.Text = string1;

            listv.Items.Add(item1);
        }

        public static void AddToListView(string string1, string string2, string string3, string string4, string string5, ListView listv)
        {
            ListViewItem.ListViewSubItem item2 = new ListViewItem.ListViewSubItem();
            ListViewItem.ListViewSubItem item3 = new ListViewItem.ListViewSubItem();
            ListViewItem.ListViewSubItem item4 = new ListViewItem.ListViewSubItem();
            ListViewItem.ListViewSubItem item5 = new ListViewItem.ListViewSubItem();
            ListViewItem item1 = new ListViewItem();

            item2.Text = string2.ToString();
            item3.Text = string3.ToString();
            item4.Text = string4.ToString();
            item5.Text = string5.ToString();

            item1.SubItems.Add(item2);
            item1.SubItems.Add(item3);
            item1.SubItems.Add(item4);
            item1.SubItems.Add(item5);
            item1.Text = string1;

            listv.Items.Add(item1);
        }
        public static void AddToListView(string string1, string string2, string string3, string string4, string string5, string string6, ListView listv)
        {
            ListViewItem.ListViewSubItem item2 = new ListViewItem.ListViewSubItem();
            ListViewItem.ListViewSubItem item3 = new ListViewItem.ListViewSubItem();
            ListViewItem.ListViewSubItem item4 = new ListViewItem.ListViewSubItem();
            ListViewItem.ListViewSubItem item5 = new ListViewItem.ListViewSubItem();
            ListViewItem.ListViewSubItem item6 = new ListViewItem.ListViewSubItem();
            ListViewItem item1 = new ListViewItem();

            item2.Text = string2.ToString();
            item3.Text = string3.ToString();
            item4.Text = string4.ToString();
            item5.Text = string5.ToString();
            item6.Text = string6.ToString();

            item1.SubItems.Add(item2);
            item1.SubItems.Add(item3);
            item1.SubItems.Add(item4);
            item1.SubItems.Add(item5);
            item1.SubItems.Add(item6);
            item1.Text = string1;

            listv.Items.Add(item1);
        }


        //This function tests to see if a string is an integer

        public static bool IsInteger(string str)
        {
            try
            {
                int val;
                // Invariant culture with AllowThousands, so "1,000" is accepted. A sign,
                // whitespace and decimals are rejected.
                if (int.TryParse(str, NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out val))
                {
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }
        
        // this function tests to see if a string is an int32
        // does not allow  negitive numbers
        
        public static bool IsInt32(string str)
        {
            try
            {
                int val;
                if (int.TryParse(str, NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out val))
                {
                    if (val >= 0) { return true; }

                    return false;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }
        
        //This function tests to see if a string is a single

        public static bool IsSingle(string str)
        {
            try
            {
                // Parsing uses the current culture. A null string converts to 0 and so counts as
                // valid.
                Convert.ToSingle(str);
                return true;
            }
            catch
            {
                return false;
            }
        }
        
        //This function tests to see if a string is a double

        public static bool IsDouble(string str)
        {
            try
            {
                Convert.ToDouble(str);
                return true;
            }
            catch
            {
                return false;
            }
        }

        //This function tests to see if a string is a HEX value
        // will handle values like "0x300"

        public static bool IsHex(string str)
        {
            try
            {
                // Base 16 parsing accepts an optional "0x" prefix.
                Convert.ToInt32(str, 16);
                return true;
            }
            catch
            {
                return false;
            }
        }

        //This function gets an Int from text and puts it into val

        public static void SetIntFromText(ref int val, string str)
        {
            // val keeps its previous value when the text is not a whole number.
            if (IsInteger(str))
            {
                // Parsed as IsInteger reads it, so a thousands separator is accepted here too.
                val = int.Parse(str, NumberStyles.AllowThousands, CultureInfo.InvariantCulture);
            }

        }

        //This function gets a hex value from text and puts it into val

        public static void SetHexFromText(ref ushort val, string str)
        {
            // val keeps its previous value when the text is not hex or does not fit 16 bits.
            if ((IsHex(str)) && (Convert.ToUInt32(str, 16) <= ushort.MaxValue))
            {
                val = Convert.ToUInt16(str, 16);
            }
        }

        // This function gets an Unsigned Int32 value from text and puts it into val

        public static void SetUInt32FromText(ref UInt32 val, string str)
        {
            if (IsInteger(str))
            {
                val = UInt32.Parse(str, NumberStyles.AllowThousands, CultureInfo.InvariantCulture);
            }
        }

        // This function gets an Double value from text and puts it into val

        public static void SetDoubleFromText(ref Double val, string str)
        {
            // val keeps its previous value when the text is not a number.
            if (IsDouble(str))
            {
                val = Convert.ToDouble(str);
            }

        }

        // This function takes a UInt32 and returns a float
        // Eg floating point 1.0 in HEX is 0x3F800000 (or 1065353216 as a UInt32) this function converts it back to float
        public static float U32ToSingle(UInt32 Val)
        {
            return BitConverter.ToSingle(BitConverter.GetBytes(Val), 0);

        }

        // This function takes a Single (Float) and returns a UInt32
        // Eg floating point 1.0 in HEX is 0x3F800000 (or 1065353216 as a UInt32) this function converts it back to uint
        public static UInt32 SingleToUInt32(Single Val)
        {
            return BitConverter.ToUInt32(BitConverter.GetBytes(Val), 0);
        }

        //This function takes a UInt32 and returns an Int32
        public static Int32 U32ToInt(UInt32 Val)
        {
            // Reinterprets the bits without a range check. For example, 0xFFFFFFFF becomes -1.
            return BitConverter.ToInt32(BitConverter.GetBytes(Val), 0);
        }

        //This function takes an Int32 and returns a UInt32
        public static UInt32 IntToUInt32(Int32 Val)
        {
            // Reinterprets the bits without a range check. For example, -1 becomes 0xFFFFFFFF.
            return BitConverter.ToUInt32(BitConverter.GetBytes(Val), 0);
        }
        
        //This function takes a UInt32 and returns a boolean
        public static bool U32ToBool(UInt32 Val)
        {
            return Val != 0;
        }

        //This function takes a boolean and returns a UInt32
        public static UInt32 BoolToUInt32(bool Val)
        {

            if (Val == true) { return 1; }
            else { return 0; }
        }

        // Compare arrays of bytes to see if they are equal

        public static bool ArraysEqual(byte[] a1, byte[] a2)
        {
            if (a1 == a2) { return true; }

            if (a1 == null || a2 == null) { return false; }

            // Arrays of different length are never equal here, even when one is a prefix of the
            // other.
            if (a1.Length != a2.Length) { return false; }

            for (int i = 0; i < a1.Length; i++)
            {
                if (a1[i] != a2[i]) { return false; }
            }

            return true;
        }

        //   GetValue:
        //    Gets the specified registry value. If the key doesn't exist, it returns 
        //    a &quot;1&quot; as a default.
        public static bool ReadRegistryKeyBool(string StrKeyName)
        {
            try
            {

                // CreateSubKey opens the key, creating it if absent. A missing value reads as 1,
                // which gives true, while any failure gives false.
                int result = Convert.ToInt32(Registry.CurrentUser.CreateSubKey("Software\\Beldevio\\OCTHost\\").GetValue(StrKeyName, 1));
                if (result > 0) { return true; } else { return false; }
            }
            catch
            {
                return false;
            }
        }

        

        public static bool ReadRegistryKeyBoolDebug(string StrKeyName, bool Default)
        {
            int def;
            // The default is stored in DWORD form, 1 or 0, so it compares the same way as a
            // written value.
            if (Default == true) { def = 1; } else { def = 0; }
            try
            {

                int result = Convert.ToInt32(Registry.CurrentUser.CreateSubKey("Software\\Beldevio\\OCTHost\\Debug\\").GetValue(StrKeyName, def));
                if (result > 0) { return true; } else { return false; }
            }
            catch
            {
                return false;
            }
        }

       // Sets a boolean registry key at the OCTHost Path

        public static void WriteRegistryKeyBool(string StrKeyName, bool bValue)
        {
            int DWordVal;
            // Booleans are stored as a DWORD of 1 or 0.
            if(bValue == true) {DWordVal = 1;} else {DWordVal = 0;}

            try
            {

            // A failed write is silently ignored.
            Registry.CurrentUser.CreateSubKey("Software\\Beldevio\\OCTHost\\").SetValue(StrKeyName, DWordVal, RegistryValueKind.DWord);
            }
            catch
            {
            }
        }

       // this function deletes the sub key

        public static void DeleteRegistryKey(string StrKeyName)
        {
            try
            {
           
                // Failures, such as a missing subkey or one that still has children, are silently
                // ignored.
                Registry.CurrentUser.CreateSubKey("Software\\Beldevio\\OCTHost\\").DeleteSubKey(StrKeyName);
            }
            catch (Exception)
            {
            }
        }
       // gets an int registry key at the OCTHost Path


        //   GetValue:
        //    Gets the specified registry value. If the key doesn't exist, it returns 
        //    a &quot;1&quot; as a default.
        public static int ReadRegistryKeyInt(string StrKeyName)
        {
            try
            {

                // A missing value reads as 1, while any failure, including a value that cannot be
                // converted, reads as 0.
                return Convert.ToInt32(Registry.CurrentUser.CreateSubKey("Software\\Beldevio\\OCTHost\\").GetValue(StrKeyName, 1));
            }
            catch
            {
                return 0;
            }
        }
                
      // Sets an int registry key at the OCTHost Path

        public static void WriteRegistryKeyInt(string StrKeyName, int retValue)
        {
          
            try
            {

                Registry.CurrentUser.CreateSubKey("Software\\Beldevio\\OCTHost\\").SetValue(StrKeyName, retValue, RegistryValueKind.DWord);
            }
            catch
            {
            }
        }
        //   GetValue:
        //    Gets the specified registry value. If the key doesn't exist, it returns 
        //    an empty string as a default.
        public static string ReadRegistryKeyString(string StrKeyName)
        {
            try
            {
                // A missing value or any failure reads as an empty string.
                string result = Convert.ToString(Registry.CurrentUser.CreateSubKey("Software\\Beldevio\\OCTHost\\")
                                  .GetValue(StrKeyName, ""));
                return result;
            }
            catch
            {
                return "";
            }
        }
      
        // Sets a string registry key at the OCTHost Path

        public static void WriteRegistryKeyString(string StrKeyName, string StrValue)
        {
           
            try
            {
                Registry.CurrentUser.CreateSubKey("Software\\Beldevio\\OCTHost\\").SetValue(StrKeyName, StrValue, RegistryValueKind.String);

            }
            catch
            {
            }
        }
        // Sets a binary data registry key at the OCTHost Path
        public static void WriteRegistryBinaryData( string KeyName, byte[] data)
        {
            try
            {
                Registry.CurrentUser.CreateSubKey("Software\\Beldevio\\OCTHost\\").SetValue(KeyName, data, RegistryValueKind.Binary);

            }
            catch
            {
            }
        }
        // Sets a Binary data registry key at the OCTHost Path
       
        public static void WriteRegistryObject(string KeyName, object obj)
        {
            try
            {
                RegistryKey rk = Registry.CurrentUser;
                rk = rk.CreateSubKey("Software\\Beldevio\\OCTHost\\");
                using (MemoryStream ms = new MemoryStream())
                {
                    BinaryFormatter formatter = new BinaryFormatter();
                    // The object must be serializable by BinaryFormatter. The bytes are stored as
                    // REG_BINARY and read back by ReadRegistryObject.
                    formatter.Serialize(ms, obj);
                    byte[] ar = ms.ToArray();
                    rk.SetValue(KeyName, ar, RegistryValueKind.Binary);
                }
            }
            catch
            {
            }
        }
        // Gets a Binary data registry key at the OCTHost Path
        
        public static void ReadRegistryObject(string KeyName, ref object obj)
        {

            MemoryStream ms = new MemoryStream();
            try
            {

                RegistryKey rk = Registry.CurrentUser.CreateSubKey("Software\\Beldevio\\OCTHost\\");
                BinaryFormatter ds = new BinaryFormatter();
                // When the value is missing, GetValue gives null and the MemoryStream constructor
                // throws. That is caught, and obj keeps its previous value.
                ms = new MemoryStream(rk.GetValue(KeyName, null) as byte[]);
                obj = ds.Deserialize(ms);

            }
            catch
            {
            }

        }
        // Gets a Binary data registry key at the OCTHost Path
        
        public static byte[] ReadRegistryBinaryData(string KeyName)
        {
            try
            {

                // Returns null when the value is missing or the read fails.
                return Registry.CurrentUser.CreateSubKey("Software\\Beldevio\\OCTHost\\").GetValue(KeyName, null) as byte[]; ;
                
            }
            catch
            {
            }
            return null;
        }


        public static T ToEnum<T>(UInt32 num)
        {
            // Enum.ToObject does not check that num is a defined member of T.
            return (T)Enum.ToObject(typeof(T), num);
        }

        public static T ToEnum<T>(int num)
        {
            return (T)Enum.ToObject(typeof(T), num);
        }

        // Writes an object to a file, returns true for success

        public static bool WriteObjectToFile<T>(string filename, T TheObject, int Version)
        {
            // FileMode.Create truncates any existing file before anything is serialized.
            FileStream fs = new System.IO.FileStream(filename, FileMode.Create);

            MemoryStream mStream = new MemoryStream();
            string s = "\r\n";

            try
            {
                // File layout: an XML document holding the int version, then CRLF, then the XML
                // document for the object. ReadObjectFromFile depends on this order.
                XmlSerializer xsv = new XmlSerializer(typeof(int));

                xsv.Serialize(mStream, Version);
                mStream.Write(System.Text.Encoding.ASCII.GetBytes(s), 0, s.Length);
                XmlSerializer xs = new XmlSerializer(typeof(T));
                xs.Serialize(mStream, TheObject);

                // write the memory stream to the file
                mStream.WriteTo(fs);

            }
            catch (Exception)
            {
                fs.Close();
                return false;
            }

            try
            {
                fs.Close();
            }
            catch
            {
            }

            return true;

        }

        // this function reads an object from a file and populates it
        // returns true for success

        public static bool ReadObjectFromFile<T>(String filename, ref T TheObject, ref int Version)
        {
            if (File.Exists(filename) == false) { return false; } // doesn't exist

            // Both serializers are created before the file is opened; XmlSerializer construction
            // can throw for types it cannot handle.
            XmlSerializer xsv = new XmlSerializer(typeof(int));
            XmlSerializer xs = new XmlSerializer(typeof(T));
            MemoryStream mStream = new MemoryStream();
            string S;

            FileStream fs;

            try
            {
                fs = new FileStream(filename, FileMode.Open);
            }
            catch (Exception)
            {

                return false;
            }

            try
            {
                // strip off the version data
                StreamReader sr = new StreamReader(fs);
                // The version document takes two lines, the XML declaration and the int element,
                // so both are read and joined.
                S = sr.ReadLine();
                S = S + sr.ReadLine();

                // write the version data to the memory stream. The file is UTF-8, as
                // XmlSerializer writes it, so the text goes back to bytes the same way.
                UTF8Encoding encoding = new UTF8Encoding();
                mStream.Write(encoding.GetBytes(S), 0, encoding.GetByteCount(S));

                //seek back to the beginning of the memory stream
                mStream.Seek(0, SeekOrigin.Begin);
                // read the version
                Version = (int)xsv.Deserialize(mStream);

                // create a new memory stream
                mStream = new MemoryStream();
                // Everything after the version lines is the object's XML document.
                S = sr.ReadToEnd();
                mStream.Write(encoding.GetBytes(S), 0, encoding.GetByteCount(S));

                //seek back to the beginning of the memory stream
                mStream.Seek(0, SeekOrigin.Begin);
                // read the object
                TheObject = (T)xs.Deserialize(mStream);


            }
            catch (Exception)
            {
          
                return false;
            }
            finally
            {
                // Closes the file whether or not deserialization succeeded.
                fs.Close();
            }

            return true;
        }

        private static readonly Random _Random = new Random();


    }
}
