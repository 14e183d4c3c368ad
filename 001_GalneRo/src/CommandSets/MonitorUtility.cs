/*
 * Builds the firmware and status commands and parses the replies to them. ParseReply separates the
 * echoed command name from its parameters, and each parser checks that name against the
 * generation, using the "M_" prefix for new-generation monitors. A parameter starting with '#' is
 * an error reply mapped by GetError. Status replies are split into KEY:value pairs to fill a
 * MonitorInfo and compute clock drift. VerifyCRC and CalculateCRC check a "crc:" trailer with a
 * 16-bit CRC.
 */
using GalneRo.Protocol;
using System;
using System.Globalization;
using System.Text;

namespace GalneRo.CommandSets
{
    public static class MonitorUtility
    {
        public static string CreateFirmwareCommand(bool newGen)
        {
            // For a new-generation monitor this gives "#/00/M_VERS\r\n", and otherwise
            // "#/00/VERS\r\n"; CreateStatusCommand follows the same pattern with STS.
            return string.Format("#/00/{0}VERS\r\n", newGen? "M_" : string.Empty);
        }

        public static string CreateStatusCommand(bool newGen)
        {
            return string.Format("#/00/{0}STS\r\n", newGen ? "M_" : string.Empty);
        }
        public static string GetFirmwareVersion(string response, bool newGen, out MonitorError error)
        {
            // With 0 parameters, ParseReply returns everything after the command's ';'.
            var param = ParseReply(response, 0, out string command);
            error = MonitorError.None;
            // A reply echoing another command, or the other generation's name, ends with
            // WrongReply.
            if ((!newGen && command == "VERS") || (newGen && command == "M_VERS"))
            {
                // Error replies begin with '#'; otherwise the version text, such as "TITAN_1.06;",
                // is returned with spaces and ';' trimmed from both ends.
                if(param[0] == '#')
                {
                    // error
                    error = GetError(param);
                    return null;
                }
                else
                {
                    // DR3_2.2m
                    // TITAN_1.06
                    return param.Trim(new char[] { ' ', ';'});
                }
            }

            error = MonitorError.WrongReply;
            return null;
        }

        public static MonitorInfo GetMonitorInfo(IProtocolClient client,  string response, DateTime serverTime, bool newGen, bool ignoreclockDrifting, out MonitorError error)
        {
            // DATE:2019/08/21;TIME:18:28:51;MDL:REACT;SN:454-19;H2:2.6;VH2:2.6;CH4:ND;...;
            var param = ParseReply(response, 0, out string command);
            error = MonitorError.None;
            if ((!newGen && command == "STS") || (newGen && command == "M_STS"))
            {
                if (param[0] == '#')
                {
                    error = GetError(param);
                    return null;
                }
                MonitorInfo info = new MonitorInfo();
                // Stays "Base" when the reply has no MDL pair.
                info.Model = "Base";
                int start = 0;
                // Splits on ';'. Without a trailing ';' the last pair runs to the end of the reply.
                for (int i = 0; i < param.Length; i++)
                {
                    if(param[i] == ';' || i == param.Length - 1)
                    {
                        // For "MDL:REACT;SN:454-19", the ';' yields "MDL:REACT", and the last
                        // character, which is not a ';', yields "SN:454-19" by including index i.
                        var pair = param.Substring(start, (param[i] == ';' ? i : i + 1) - start);

                        // Comparing only the first 5 characters tests the key prefix; the value
                        // itself is read by ParseSTSPair.
                        if (string.Compare(pair, 0, "DATE:", 0, 5) == 0)
                        {
                            if (DateTime.TryParseExact(ParseSTSPair(pair), "yyyy/MM/dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date))
                            {
                                // DATE and TIME may come in either order: if TIME came first,
                                // InstrumentTime holds only a time of day past MinValue, and the
                                // date's day count is added onto it.
                                if(info.InstrumentTime == DateTime.MinValue)
                                {
                                    info.InstrumentTime = date;
                                }
                                else
                                {
                                    info.InstrumentTime = info.InstrumentTime.AddDays((date - DateTime.MinValue).TotalDays);
                                }
                            }
                        }else if (string.Compare(pair, 0, "TIME:", 0, 5) == 0)
                        {
                            // A time-only format makes the parsed value carry the current date.
                            if (DateTime.TryParseExact(ParseSTSPair(pair), "HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime time))
                            {
                                // Subtracting DateTime.Today leaves the time of day: 18:28:51 adds
                                // 66531 seconds, so 2019/08/21 becomes 2019/08/21 18:28:51.
                                info.InstrumentTime = info.InstrumentTime.AddSeconds((time - DateTime.Today).TotalSeconds);
                            }
                        }
                        else if (string.Compare(pair, 0, "MDL:", 0, 4) == 0)
                        {
                            info.Model = ParseSTSPair(pair);
                        }
                        else if (string.Compare(pair, 0, "SN:", 0, 3) == 0)
                        {
                            info.SerialNumber = ParseSTSPair(pair);
                        }

                        // The next pair starts after this ';'.
                        start = i + 1;
                    }
                }

                if(ignoreclockDrifting)
                {
                    info.TimeAdjustment = new TimeSpan(0, 0, 0);
                }
                else
                {
                    // Positive when the instrument lags; for example, a server time of 18:30:00
                    // against an instrument time of 18:28:51 on the same day gives 00:01:09.
                    info.TimeAdjustment = serverTime - info.InstrumentTime;
                }
                
                // The connection details come from the client, not from the reply.
                info.IP = client.IP;
                info.Port = client.Port;
                info.ConnectionType = client.ConnectionType;
                return info;
            }

            error = MonitorError.WrongReply;
            return null;
        }

        /// <summary>
        /// None, EndOfDatabank and EmptyDatabank have no message and give an empty string.
        /// </summary>
        public static string GetErrorMessage(MonitorError error)
        {
            switch(error)
            {
                case MonitorError.UnrecognizedCommand:
                    return "Command is not recognized or error in the transfer";
                case MonitorError.UnauthorizedAccess:
                    return "Unauthorized Access";
                case MonitorError.InvalidParameter:
                    return "Invalid parameter or command does not require parameters";
                case MonitorError.MissingParameter:
                    return "The command is missing some parameters";
                case MonitorError.WrongReply:
                    return "The command response is not matching the command sent to the monitor.";
                case MonitorError.InvalidDateTime:
                    return "Either the date or time part is invalid in the sample.";
                case MonitorError.DatabankInconsistency:
                    return "The total number of headers is inconsistent with the number of values.";
                case MonitorError.NaN:
                    return "A sample value is not a number.";
                case MonitorError.UnknownError:
                    return "Unknown error";
                default:
                    return string.Empty;
            }
            
        }

        /// <summary>
        /// Matches the whole reply exactly, including the ';', so both "#01;" and "#ERR01;" count;
        /// any other text, even with a trailing space, gives UnknownError.
        /// </summary>
        public static MonitorError GetError(string reply)
        {
            switch (reply)
            {
                case "#01;":
                case "#ERR01;":
                    return MonitorError.UnrecognizedCommand;
                case "#02;":
                case "#ERR02;":
                    return MonitorError.UnauthorizedAccess;
                case "#03;":
                case "#ERR03;":
                    return MonitorError.InvalidParameter;
                case "#04;":
                case "#ERR04;":
                    return MonitorError.MissingParameter;
                default:
                    return MonitorError.UnknownError;
            }
        }

        /// <summary>
        /// Finds the first ';' and the last '/' before it; the command is the text between them.
        /// For "#/00/M_VERS;TITAN_1.06;", the '/' is at 4 and the ';' at 11, giving "M_VERS" and
        /// the rest "TITAN_1.06;". A reply that is null, empty or has no ';' gives empty strings
        /// for both.
        /// </summary>
        public static string ParseReply(string response, int totalparams, out string command)
        {
            bool firstfound = false;
            int index = 0, start = 0, end = 0;
            if(!string.IsNullOrEmpty(response))
            {
                while(index < response.Length && !firstfound)
                {
                    if (response[index] == '/')
                    {
                        // Each '/' overwrites start, so the last one before the ';' wins; with no
                        // '/', start stays 0 and the command begins at index 1.
                        start = index;
                    }
                    else if (response[index] == ';')
                    {
                        end = index;
                        firstfound = true;
                    }
                    index++;
                }

                if(firstfound)
                {
                    start++;
                    command = response.Substring(start, end - start);

                    if(totalparams > 0)
                    {
                        // note: CGC reply is 'faulty'
                        // #/00/M_TOTAL;11
                        // #05;
                        // #;;MB_03;ST_01:OUTMAIN;MD_1;SE_3.050000e+000;PE_3.150000e+001;PR_1.250000e+002;EO_0.000000e+000;CA_0;OC_0;#;
                        var errorIndex = response.IndexOf('#', end + 1);
                        var endIndex = response.IndexOf(';', end + 1);
                        // Skips totalparams ';'-ended fields only when no '#' comes before the
                        // next ';'; otherwise everything after the command's ';' is returned.
                        if (errorIndex == -1 || endIndex < errorIndex)
                        {
                            end = endIndex;
                            // parameters
                            for (int i = 1; i < totalparams; i++)
                            {
                                end = response.IndexOf(';', end + 1);
                            }
                        }
                    }
                    // Moves past the ';' so the returned text starts after it.
                    end++;

                    // Only spaces are trimmed, so a trailing "\r\n" stays in the result.
                    return response.Substring(end, response.Length - end).Trim(' ');  
                }
            }
            command = string.Empty;
            return string.Empty;
        }

        /// <summary>
        /// Everything before "crc:" is the CRC input, and the text after it, minus the last two
        /// characters, is read as a decimal ushort. For "ABCcrc:12345\r\n", start is 3 and the
        /// value read is "12345". Convert.ToUInt16 throws on text that is not a number or does not
        /// fit in 16 bits.
        /// </summary>
        public static bool VerifyCRC(string response, out string crclessReply)
        {
            int start = response.IndexOf("crc:");
            if (start < 0)
            {
                crclessReply = null;
                return false;
            }
            crclessReply = response.Substring(0, start);

            ushort crc = Convert.ToUInt16(response.Substring(start + 4, response.Length - (start + 6)));

            return (CalculateCRC(crclessReply) == crc);
        }

        /// <summary>
        /// 16-bit CRC with polynomial 0x1021 and start value 0xFFFF, taking each ASCII byte most
        /// significant bit first: when the bit leaving position 15 differs from the input bit, the
        /// shifted register is XORed with the polynomial.
        /// </summary>
        public static uint CalculateCRC(string response)
        {
            uint crc = 0xFFFF;
            const uint polynomial = 0x1021;
            var bytes = Encoding.ASCII.GetBytes(response);
            for (int index = 0; index < bytes.Length; index++)
            {
                byte currentByte = bytes[index];
                for (int i = 0; i < 8; i++)
                {
                    bool bit = ((currentByte >> (7 - i) & 1) == 1);
                    bool c15 = ((crc >> 15 & 1) == 1);
                    crc <<= 1;
                    if (c15 ^ bit)
                        crc ^= polynomial;
                }
            }
            // The shifts push bits above 16 into the uint; they never feed back into bits 0 to 15,
            // so one mask at the end is enough.
            crc &= 0xffff;
            return crc;
        }

        private static string ParseSTSPair(string pair)
        {
            // Splits at the first ':' only, so "TIME:18:28:51" gives "18:28:51"; with no ':',
            // IndexOf returns -1 and the whole pair is returned.
            var index = pair.IndexOf(':') + 1;
            return pair.Substring(index, pair.Length - index);
        }
    }
}
