/*
 * Looks up a host's hardware address in two ways, each only after the host answers a ping within
 * PING_TIMEOUT. GetMacAddress runs nbtstat -a, finds the line holding "MAC Address" and parses its
 * six dash-separated hex parts into MacAddr. GetMACAddressFromARP resolves the name, asks the
 * Windows IP helper's SendARP for the first address it finds and formats the six bytes as
 * colon-separated lowercase hex.
 */
using System;
using System.Net.NetworkInformation;
using System.Text;
using System.Net;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace ValvoVan
{
    public class GetMacAddressFromIPAddress
    {
        private const int PING_TIMEOUT = 1000;  // Ping timeout in ms

        [DllImport("iphlpapi.dll", ExactSpelling = true)]
        private static extern int SendARP(int DestIP, int SrcIP, byte[] pMacAddr, ref uint PhyAddrLen);

        public GetMacAddressFromIPAddress()
        { }

        /// <summary>
        /// MacAddr needs at least six entries. An unreachable host, or an address containing
        /// spaces, tabs, line breaks or quotes, leaves it untouched; a part that is not hex becomes
        /// 0. Example: "MAC Address = 00-1A-2B-3C-4D-5E" gives 0, 26, 43, 60, 77, 94.
        /// </summary>
        public void GetMacAddress(string ipAddress, ref uint[] MacAddr)
        {

			string results = String.Empty;
			string[] MACaddr = new string[10];
			
			// Since answers can only come from accessable IP addresses.
			if (!IsHostAccessible(ipAddress))
			{
				return;
			}

			// The address is passed on as a command argument, so it must not carry extra arguments.
			if (ipAddress.IndexOfAny(new char[] { ' ', '\t', '\r', '\n', '"' }) >= 0)
			{
				return;
			}

			try
			{
				ProcessStartInfo Command = new ProcessStartInfo();
				Process process = new Process();
				Command.FileName = "nbtstat";
				Command.RedirectStandardInput = false;
				Command.RedirectStandardOutput = true;
				Command.Arguments = "-a " + ipAddress;
				Command.UseShellExecute = false;

				using (process = Process.Start(Command))
				{
					// Read the output until the "MAC Address" line appears.
					int index = -1;
					// Each pass tests the line read on the previous pass, so the first pass tests
					// the empty start value. If the output ends first, ReadLine yields null and
					// Trim throws, which the catch below logs.
					while (index <= -1)
					{
						index = results.Trim().ToLower().IndexOf("mac address", 0);
						if (index > -1)
						{
							break;
						}
						results = process.StandardOutput.ReadLine();
					}
					process.WaitForExit();
				}

				results = results.Trim();
				MACaddr = results.Split('=')[1].Split('-');
				for (int k = 0; k < 6; k++)
				{
					UInt32.TryParse( MACaddr[k], System.Globalization.NumberStyles.HexNumber, null, out MacAddr[k]);
				}
			}
			catch (Exception e) { Console.WriteLine("Failed because:" + e.ToString()); }
        }


        string GetMACAddressFromARP(string hostNameOrAddress)
        {
            if (!IsHostAccessible(hostNameOrAddress))
                return null;
            IPHostEntry hostEntry = Dns.GetHostEntry(hostNameOrAddress);
            if (hostEntry.AddressList.Length == 0)
                return null;
            byte[] macAddr = new byte[6];
            uint macAddrLen = (uint)macAddr.Length;
            // A nonzero return is a Win32 error code and yields null; macAddrLen is updated to the
            // number of bytes written.
            if (SendARP((int)hostEntry.AddressList[0].Address, 0, macAddr, ref macAddrLen) != 0)
                return null;

            StringBuilder macAddressString = new StringBuilder();

            for (int i = 0; i < macAddr.Length; i++)
            {
                if (macAddressString.Length > 0)
                    macAddressString.Append(":");
                macAddressString.AppendFormat("{0:x2}", macAddr[i]);
            }
            return macAddressString.ToString();
        }

        /// <summary>
        /// Any ping status other than Success counts as unreachable.
        /// </summary>
        private static bool IsHostAccessible(string hostNameOrAddress)
        {
            using (Ping ping = new Ping())
            {
                PingReply reply = ping.Send(hostNameOrAddress, PING_TIMEOUT);
                return reply.Status == IPStatus.Success;
            }
        }
    }
}
