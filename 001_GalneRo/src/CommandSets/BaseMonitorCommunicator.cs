/*
 * Builds the text commands for a monitor's data bank and parses the replies into column positions,
 * a next record position and MonitorSample objects. GetHeaders must run first: it fills
 * HeaderIndexes with each column name's position, and GetSample, GetValue and GetDateTime find
 * every cell through that map using the tag properties. The tags and command words are virtual, so
 * derived communicators can rename them, while NewGeneration, Major and Minor are left to them.
 * Each parser reports reply problems through a MonitorError out parameter and returns -1 or null
 * alongside it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
namespace GalneRo.CommandSets
{
    /// <summary>
    /// Holds the header map as its only state, so one instance belongs to one data bank layout;
    /// ValratoConnector loads the headers once and reuses them for every sample read.
    /// </summary>
    public abstract class BaseMonitorCommunicator : IMonitorCommunicator
    {
        /// <summary>
        /// Generation and version values each derived communicator must supply; the parsing in this
        /// class does not read them.
        /// </summary>
        public abstract bool NewGeneration { get; }

        public abstract int Major { get; }

        public abstract int Minor { get; }

        public BaseMonitorCommunicator()
        {
            // Starts empty; ValratoConnector takes a count of zero to mean the headers are not
            // loaded yet and calls GetHeaders before reading samples.
            this.HeaderIndexes = new System.Collections.Generic.Dictionary<string, int>();
        }

        /// <summary>
        /// Each tag is a column name that must appear in the header reply for GetValue to fill the
        /// matching sample field, and its "v" partner names the column holding that value's
        /// validation flag; a missing column leaves the field null.
        /// </summary>
        public virtual string H2Tag => "H2";

        public virtual string H2ValidationTag => "H2v";

        public virtual string CH4Tag => "CH4";

        public virtual string CH4ValidationTag => "CH4v";

        public virtual string C2H2Tag => "C2H2";

        public virtual string C2H2ValidationTag => "C2H2v";

        public virtual string C2H4Tag => "C2H4";

        public virtual string C2H4ValidationTag => "C2H4v";

        public virtual string C2H6Tag => "C2H6";

        public virtual string C2H6ValidationTag => "C2H6v";

        public virtual string O2Tag => "O2";

        public virtual string O2ValidationTag => "O2v";

        public virtual string N2Tag => "N2";

        public virtual string N2ValidationTag => "N2v";

        public virtual string CO2Tag => "CO2";

        public virtual string CO2ValidationTag => "CO2v";

        public virtual string COTag => "CO";

        public virtual string COValidationTag => "COv";

        public virtual string SF6Tag => "SF6";

        public virtual string SF6ValidationTag => "SF6v";

        public virtual string WaterTag => "WC";

        public virtual string WaterValidationTag => "WCv";

        public virtual string TDGTag => "TDG";

        public virtual string TDGValidationTag => "TDGv";

        public virtual string TDCGTag => "TDCG";

        public virtual string TDCGValidationTag => "TDCGv";

        public virtual string THCGTag => "THCG";

        public virtual string THCGValidationTag => "THCGv";

        public virtual string RSTag => "RS25";

        public virtual string RSValidationTag => "RS25v";

        /// <summary>
        /// Has no validation partner, so GetSample passes null for it and the value is taken
        /// without any flag check.
        /// </summary>
        public virtual string OilTempTag => "OILT";
        
        /// <summary>
        /// These are column names, not formats; GetDateTime parses the cells under them with the
        /// patterns yyyyMMdd and HHmmss.
        /// </summary>
        public virtual string DateTag => "YYYYMMDD";

        public virtual string TimeTag => "HHMMSS";

        /// <summary>
        /// A cell holding exactly this text is read as no value, so GetValue returns null for it.
        /// </summary>
        public virtual string InitValue => "INIT";

        /// <summary>
        /// Each Create method wraps its word as "#/00/&lt;word&gt;...\r\n", and each parser
        /// compares the reply type against the same word, so a reply to a different command gives
        /// WrongReply.
        /// </summary>
        public virtual string HeaderCommand => "DBHDR";

        public virtual string NextIndexCommand => "DBPOSDATE";

        public virtual string SampleCommand => "DBPRINTPOS";

        public System.Collections.Generic.Dictionary<string, int> HeaderIndexes { get; set; }

        public virtual string CreateHeadersCommand() => $"#/00/{HeaderCommand}\r\n";

        /// <summary>
        /// The time is written as eight date digits, a ';' and six time digits; for example
        /// 14:25:30 ends the argument with ";142530".
        /// </summary>
        public virtual string CreateNextSampleIndexCommand(System.DateTime dt)
            => $"#/00/{NextIndexCommand} {dt.ToString("yyyyMMdd;HHmmss")}\r\n";

        /// <summary>
        /// For example index 42 gives "#/00/DBPRINTPOS 42\r\n".
        /// </summary>
        public virtual string CreateSampleCommand(int index) => $"#/00/{SampleCommand} {index}\r\n";

        /// <summary>
        /// Splits the reply on ';' and maps each name to its column number, so
        /// "YYYYMMDD;HHMMSS;H2;H2v" gives positions 0 to 3, and a trailing ';' adds no extra
        /// column. Dictionary.Add throws ArgumentException on a name already present, so a repeated
        /// name, or a second call without clearing HeaderIndexes, throws.
        /// </summary>
        public virtual void GetHeaders(string response, out MonitorError error)
        {
            var reply = MonitorUtility.ParseReply(response, 0, out string reply_type);
            error = MonitorError.None;

            if (reply_type == HeaderCommand)
            {
                // A reply starting with '#' carries a device error; it is turned into a
                // MonitorError and HeaderIndexes is left as it was.
                if (reply[0] == '#')
                {
                    error = MonitorUtility.GetError(reply);
                    return;
                }

                var count = 0;
                var mark = 0;
                var column = 0;
                var charArray = reply.ToCharArray();

                // mark holds the start of the current name and column its position; each ';'
                // closes one name.
                while (count < charArray.Length)
                {
                    string header;
                    if (charArray[count] == ';')
                    {
                        header = reply.Substring(mark, count - mark);
                        mark = count + 1;
                        HeaderIndexes.Add(header, column);
                        column++;
                    }
                    count++;
                    // Checked after the increment, so the final name is added when the reply does
                    // not end in ';'; if it does, that name was already added at the ';'.
                    if (count == charArray.Length && charArray[count-1] != ';')//last character is not ; extract value
                    {
                        header = reply.Substring(mark, count - mark);
                        HeaderIndexes.Add(header, column);
                    }
                }
            }
            else
            {
                error = MonitorError.WrongReply;
            }
        }

        /// <summary>
        /// Returns -1 whenever error is set; for example " 42;" is trimmed to "42" and gives 42,
        /// while text that is not an integer gives NaN.
        /// </summary>
        public virtual int GetDatabankNextPosition(string response, out MonitorError error)
        {
            var reply = MonitorUtility.ParseReply(response, 0, out string reply_type);
            error = MonitorError.None;
            int index = -1;

            if (reply_type == NextIndexCommand)
            {
                if (reply[0] == '#')
                {
                    error = MonitorUtility.GetError(reply);
                    return index;
                }

                // Trim removes spaces and semicolons from both ends only, so a ';' inside the text
                // still makes the parse fail.
                reply = reply.Trim(' ', ';');
                if(!int.TryParse(reply, out index))
                {
                    error = MonitorError.NaN;
                    index = -1;
                    return index;
                }
            }
            else
            {
                error = MonitorError.WrongReply;
            }
            return index;
        }
        
        /// <summary>
        /// Returns a filled sample only when error stays None; every other outcome returns null,
        /// and ValratoConnector treats any error, including the end and empty markers, as a failed
        /// read.
        /// </summary>
        public virtual MonitorSample GetSample(string response, out MonitorError error)
        {
            var reply = MonitorUtility.ParseReply(response, 1, out string reply_type);
            error = MonitorError.None;
            MonitorSample sample = null;

            if (reply_type == SampleCommand)
            {
                if (reply[0] == '#')
                {
                    error = MonitorUtility.GetError(reply);
                    return sample;
                }

                // Splits the record on ';' the same way GetHeaders splits names, so value i lines
                // up with the header at position i.
                var newparsedReply = new List<string>();
                var charArray = reply.ToCharArray();
                var count = 0;
                var mark = 0;
                while (count < charArray.Length)
                {
                    string value;
                    if (charArray[count] == ';')
                    {
                        value = reply.Substring(mark, count - mark);
                        
                        newparsedReply.Add(value.Trim(' '));
                        mark = count + 1;
                    }
                    count++;

                    if (count == charArray.Length && charArray[count - 1] != ';')//read last value
                    {
                        value = reply.Substring(mark, count - mark);
                        newparsedReply.Add(value);
                    }
                }

                // The single-field markers are checked before the column count, since such a reply
                // would otherwise be reported as DatabankInconsistency.
                if (newparsedReply.Count == 1)
                {
                    if (newparsedReply[0] == "BOF") //end of databank, but is not an error!
                    {
                        error = MonitorError.EndOfDatabank;
                        return null;
                    }
                    else if (newparsedReply[0] == "NOF")
                    {
                        error = MonitorError.EmptyDatabank;
                        return null;
                    }
                }

                // Equal counts let every header position index a cell; for example 20 headers with
                // 19 values gives DatabankInconsistency instead of an out-of-range lookup in
                // GetValue.
                if (HeaderIndexes.Count == newparsedReply.Count)
                {
                    sample = new MonitorSample();

                    //Mandatory Information
                    sample.SampledDate = GetDateTime(newparsedReply, this.DateTag, this.TimeTag);

                    // MinValue is GetDateTime's failure result, so a record without a readable
                    // date and time is rejected before any value is read.
                    if (sample.SampledDate > System.DateTime.MinValue)
                    {
                        // Reset so GetValue appends its flag notes to an empty text.
                        sample.Comments = null;

                        sample.H2 = GetValue(newparsedReply, this.H2Tag, this.H2ValidationTag, sample);
                        sample.CH4 = GetValue(newparsedReply, this.CH4Tag, this.CH4ValidationTag, sample);
                        sample.C2H2 = GetValue(newparsedReply, this.C2H2Tag, this.C2H2ValidationTag, sample);
                        sample.C2H4 = GetValue(newparsedReply, this.C2H4Tag, this.C2H4ValidationTag, sample);
                        sample.C2H6 = GetValue(newparsedReply, this.C2H6Tag, this.C2H6ValidationTag, sample);
                        sample.O2 = GetValue(newparsedReply, this.O2Tag, this.O2ValidationTag, sample);
                        sample.N2 = GetValue(newparsedReply, this.N2Tag, this.N2ValidationTag, sample);
                        sample.CO = GetValue(newparsedReply, this.COTag, this.COValidationTag, sample);
                        sample.CO2 = GetValue(newparsedReply, this.CO2Tag, this.CO2ValidationTag, sample);
                        sample.SF6 = GetValue(newparsedReply, this.SF6Tag, this.SF6ValidationTag, sample);
                        sample.Water = GetValue(newparsedReply, this.WaterTag, this.WaterValidationTag, sample);
                        // The three totals are multiplied by 10000 after parsing, so a cell of
                        // "0.25" becomes 2500; the LDL zero is not scaled.
                        sample.TDG = GetValue(newparsedReply, this.TDGTag, this.TDGValidationTag, sample, gvalue => gvalue * 10000);
                        sample.TDCG = GetValue(newparsedReply, this.TDCGTag, this.TDCGValidationTag, sample, gvalue => gvalue * 10000);
                        sample.THCG = GetValue(newparsedReply, this.THCGTag, this.THCGValidationTag, sample, gvalue => gvalue * 10000);
                        sample.RelativeSaturation = GetValue(newparsedReply, this.RSTag, this.RSValidationTag, sample);
                        sample.TopOilTemperature = GetValue(newparsedReply, this.OilTempTag, null, sample);
                    } else
                    {
                        error = MonitorError.InvalidDateTime;
                        return null;
                    }                    
                }
                else
                {
                    error = MonitorError.DatabankInconsistency;
                    return null;
                }
            }
            else
            {
                error = MonitorError.WrongReply;
            }

            return sample;
        }

        /// <summary>
        /// Returns null when the value column is missing, its cell is INIT, the validation column
        /// is missing or its flag is "0", or the cell does not parse. Flag "2" gives 0 with an LDL
        /// note and flag "3" gives the parsed value with a TOR note. Any other non-zero flag gives
        /// the parsed value without a note.
        /// </summary>
        protected double? GetValue(List<string> values, string valueTag, string validationTag, MonitorSample sample, Func<double, double> additionalTreatment = null)
        {
            double? value = null;

            int value_idx;
            // Starts at 1 so the flag checks below have an index even before a lookup; they run
            // only when validationTag is set, and then the lookup has already assigned it.
            int validator_idx = 1;

            //must have value
            if (HeaderIndexes.TryGetValue(valueTag, out value_idx) && values[value_idx] != InitValue)
            { 
                //no validation tag, or validation tag exists and its value is not 0
                if (validationTag == null || (HeaderIndexes.TryGetValue(validationTag, out validator_idx) && values[validator_idx] != "0"))
                {
                    //sample under calibration start - LDL
                    if(validationTag != null && values[validator_idx] == "2")
                    {
                        // The cell is not parsed in this case, so even an unreadable cell yields
                        // 0.
                        value = 0;
                        // Comments collects one line per flagged value, such as "H2 (LDL)"
                        // followed by "CH4 (TOR)".
                        sample.Comments += valueTag + " (LDL)" + Environment.NewLine;
                    }
                    else
                    {
                        //sample over calibration end - TOR - Compute anyway but report the value as abnormal
                        if (validationTag != null && values[validator_idx] == "3")
                        {
                            // The note is added before parsing, so it stays even when the cell
                            // then fails to parse and the value is null.
                            sample.Comments += valueTag + " (TOR)" + Environment.NewLine;
                        }

                        // Invariant culture with NumberStyles.Number takes '.' as decimal point
                        // and allows ',' group separators and a leading sign, so "1,234.5" gives
                        // 1234.5.
                        if (Double.TryParse(values[value_idx], NumberStyles.Number, CultureInfo.InvariantCulture, out double gvalue))
                        {
                            if (additionalTreatment != null)
                            {
                                value = additionalTreatment(gvalue);
                            }
                            else
                            {
                                value = gvalue;
                            }

                        }
                    }                   

                }
            }

            return value;
        }

        /// <summary>
        /// Returns MinValue when either column is missing, a cell is blank, the lengths are not 8
        /// and 6, or either exact parse fails; a valid pair gives that day plus the time, marked
        /// UTC without any conversion.
        /// </summary>
        protected virtual System.DateTime GetDateTime(List<string> values, string dateValue, string timeValue)
        {
            System.DateTime date = System.DateTime.MinValue;
            int date_idx;
            int time_idx;

            if (HeaderIndexes.TryGetValue(dateValue, out date_idx) && HeaderIndexes.TryGetValue(timeValue, out time_idx))
            {
                var fulldate = values[date_idx];
                var fulltime = values[time_idx];

                if (!string.IsNullOrWhiteSpace(fulldate) && !string.IsNullOrWhiteSpace(fulltime)
                    && fulldate.Length == 8 && fulltime.Length == 6)
                {
                    if (System.DateTime.TryParseExact(fulldate, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                    {
                        if (System.DateTime.TryParseExact(fulltime, "HHmmss", CultureInfo.InvariantCulture, DateTimeStyles.None, out System.DateTime time))
                        {
                            // The time cell is parsed as a full DateTime on the current day, and
                            // only its hour, minute and second are used; for example "142530" adds
                            // 14 h, 25 min and 30 s to the parsed day.
                            var complDate = date.AddHours(time.Hour);
                            complDate = complDate.AddMinutes(time.Minute);
                            // SpecifyKind only labels the value as UTC; ValratoConnector later
                            // shifts it by the monitor's TimeAdjustment.
                            date = System.DateTime.SpecifyKind(complDate.AddSeconds(time.Second), DateTimeKind.Utc);
                        }
                        else
                        {
                            date = System.DateTime.MinValue;
                        }
                    }
                    else
                    {
                        date = System.DateTime.MinValue;
                    }
                }
            }

            return date;
        }
    }
}
