/*
 * Turns NMEA GPS sentences into GpsPoint values and checks their XOR checksums. A sentence is
 * split on commas into positional fields, which ParseGPRMC and ParseGPGGA read by index. Each
 * parser converts ddmm.mmmm coordinates to signed decimal degrees, builds a local-time timestamp
 * from the hhmmss field, and returns null instead of throwing when a field is missing or
 * malformed. IsValid and GetChecksum run independently of the parsers, so a caller that wants only
 * intact data checks a sentence with IsValid before parsing it. Numbers are parsed with a '.'
 * decimal separator, so results do not depend on the machine culture.
 */
using System;
using System.Globalization;

namespace Jasta
{
    /// <summary>
    /// Parser für NMEA Messages
    /// </summary>
    public class NmeaInterpreter
    {
        /// <summary>
        /// Shared culture for parsing; MPHPerKnot is parsed through it, so the '.' in its literal
        /// is read as a decimal point on any machine.
        /// </summary>
        public static CultureInfo NmeaCultureInfo = new CultureInfo("en-US");
        public static double MPHPerKnot = double.Parse("1.150779", NmeaCultureInfo);

        /// <summary>
        /// Message in Worte auftrennen
        /// </summary>
        /// <param name="sentence">NMEA message</param>
        /// <returns>Worte der Message</returns>
        public string[] GetWords(string sentence)
        {
            // Split keeps empty fields, so a blank field still holds its slot and field indexes
            // stay fixed. Field 0 is the '$GPxxx' tag, and the '*hh' checksum stays attached to
            // the last field.
            return sentence.Split(',');
        }
        /// <summary>
        /// Parse the recommended minimum specific GPS data message
        /// </summary>
        /// <returns>null on Error</returns>
        public GpsPoint ParseGPRMC(string sentence)
        {
            // Any exception in the body ends in the catch below and yields null. This covers an
            // index beyond the fields present, a malformed number and a null sentence.
            try
            {
                // Globales Format
                System.Globalization.NumberFormatInfo nf = new System.Globalization.NumberFormatInfo();
                // A fresh NumberFormatInfo with '.' as decimal separator and no group separator,
                // so "4807.038" parses the same under every current culture.
                nf.NumberDecimalSeparator = ".";
                nf.CurrencyDecimalSeparator = ".";
                nf.NumberGroupSeparator = "";
                nf.CurrencyGroupSeparator = "";

                // return
                double gpsLatitude = 0;
                double gpsLongitude = 0;
                DateTime gpsTimestamp = DateTime.MinValue;
                // Altitude stays 0 here because RMC carries no altitude field.
                double gpsAltitude = 0;

                // RMC fields used: 1 time, 3/4 latitude and N/S, 5/6 longitude and E/W, 9 date.
                // The check below uses non-short-circuit &, so all four fields are read, and a
                // sentence with fewer than seven fields throws and returns null.
                string[] words = this.GetWords(sentence);

                //Latitude
                if (words[3] != "" & words[4] != "" & words[5] != "" & words[6] != "")
                {
                    // Coordinates are ddmm.mmmm / dddmm.mmmm, so the two digits before the dot
                    // start the minutes. For "4807.038", latDegrees = 48 and latMinutes = 7.038,
                    // giving 48 + 7.038 / 60 = 48.1173. A value with no dot or fewer than two digits
                    // before it makes Substring throw, which returns null.
                    int index1 = words[3].IndexOf('.');
                    int index2 = words[5].IndexOf('.');
                    double latDegrees = double.Parse(words[3].Substring(0, index1 - 2), NumberStyles.Number, nf);
                    double latMinutes = double.Parse(words[3].Substring(index1 - 2), NumberStyles.Number, nf);
                    double lonDegrees = double.Parse(words[5].Substring(0, index2 - 2), NumberStyles.Number, nf);
                    double lonMinutes = double.Parse(words[5].Substring(index2 - 2), NumberStyles.Number, nf);
                    // 100 * x / 60 / 100 equals x / 60, which turns minutes into a fraction of a
                    // degree.
                    gpsLatitude = latDegrees + 100 * latMinutes / 60 / 100;
                    gpsLongitude = lonDegrees + 100 * lonMinutes / 60 / 100;
                    // Any value other than exactly "N" (or "E" below) makes the coordinate
                    // negative; e.g. 4807.038,S gives -48.1173.
                    if (words[4] != "N")
                    {
                        gpsLatitude = -gpsLatitude;
                    }
                    if (words[6] != "E")
                    {
                        gpsLongitude = -gpsLongitude;
                    }
                }
                else
                {
                    return null;
                }

                //Timestamp 
                if (words[1].Length >= 6)
                {
                    // The time field is hhmmss with an optional fraction after the point at index
                    // 6; e.g. "123519" gives 12:35:19.000.
                    int hour = System.Convert.ToInt32(words[1].Substring(0, 2));
                    int min = System.Convert.ToInt32(words[1].Substring(2, 2));
                    int sec = System.Convert.ToInt32(words[1].Substring(4, 2));
                    int ms = 0;
                    // The fraction after the point is read as thousandths: ".5" and ".50" give 500 ms.
                    if (words[1].Length > 7) { ms = System.Convert.ToInt32(words[1].Substring(7).PadRight(3, '0').Substring(0, 3)); }
                    DateTime now = System.DateTime.Now.ToUniversalTime();
                    // Fallback date of 1 January 1980, used when the date field is shorter than
                    // six characters.
                    int day = 1;
                    int month = 1;
                    int year = 1980;
                    // The date field is ddmmyy. If the sentence has fewer than ten fields, this
                    // access throws and the method returns null.
                    if (words[9].Length >= 6)
                    {
                        day = System.Convert.ToInt32(words[9].Substring(0, 2));
                        month = System.Convert.ToInt32(words[9].Substring(2, 2));
                        if (words[9].Length >= 8)
                        {
                            // An eight-character field is read as ddmmyyyy.
                            year = System.Convert.ToInt32(words[9].Substring(4, 4));
                        }
                        else
                        {
                            year = 2000 + System.Convert.ToInt32(words[9].Substring(4, 2));
                            // Two-digit years map to 1981..2080. "94" gives 2094, which is above
                            // 2080, so it becomes 1994; "23" gives 2023.
                            if (year > 2080) { year -= 100; }
                        }
                    }
                    // An impossible date such as month 13 throws, and the catch turns that into
                    // null. The value has Kind Unspecified, which ToLocalTime treats as UTC, so
                    // the fix time is shifted into the machine's time zone.
                    DateTime currentTime = new DateTime(year, month, day, hour, min, sec, ms);
                    gpsTimestamp = currentTime.ToLocalTime();
                }
                else
                {
                    return null;
                }

                // now return it
                return new GpsPoint(gpsLatitude, gpsLongitude, gpsAltitude, gpsTimestamp);
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Parse the time, position and fix data message
        /// </summary>
        /// <returns>null on Error</returns>
        public GpsPoint ParseGPGGA(string sentence)
        {
            try
            {
                // Globales Format
                System.Globalization.NumberFormatInfo nf = new System.Globalization.NumberFormatInfo();
                nf.NumberDecimalSeparator = ".";
                nf.CurrencyDecimalSeparator = ".";
                nf.NumberGroupSeparator = "";
                nf.CurrencyGroupSeparator = "";

                // return
                double gpsLatitude = 0;
                double gpsLongitude = 0;
                DateTime gpsTimestamp = DateTime.MinValue;
                double gpsAltitude = 0;

                // GGA fields used: 1 time, 2/3 latitude and N/S, 4/5 longitude and E/W, 9
                // altitude.
                string[] words = this.GetWords(sentence);

                // Nine fields reach index 8, which is enough for time and position. Altitude is
                // read only if a tenth field exists.
                if (words.Length < 9)
                {
                    return null;
                }

                // Latitude
                if (words[2] != "" & words[3] != "" & words[4] != "" & words[5] != "")
                {
                    // Same ddmm.mmmm to decimal-degree conversion as in ParseGPRMC.
                    int index1 = words[2].IndexOf('.');
                    int index2 = words[4].IndexOf('.');
                    double latDegrees = double.Parse(words[2].Substring(0, index1 - 2), NumberStyles.Number, nf);
                    double latMinutes = double.Parse(words[2].Substring(index1 - 2), NumberStyles.Number, nf);
                    double lonDegrees = double.Parse(words[4].Substring(0, index2 - 2), NumberStyles.Number, nf);
                    double lonMinutes = double.Parse(words[4].Substring(index2 - 2), NumberStyles.Number, nf);
                    gpsLatitude = latDegrees + 100 * latMinutes / 60 / 100;
                    gpsLongitude = lonDegrees + 100 * lonMinutes / 60 / 100;
                    if (words[3] != "N")
                    {
                        gpsLatitude = -gpsLatitude;
                    }
                    if (words[5] != "E")
                    {
                        gpsLongitude = -gpsLongitude;
                    }
                }
                else
                {
                    return null;
                }

                // Timestamp
                if (words[1] != "")
                {
                    // Only emptiness is checked here; a field shorter than six characters makes
                    // Substring throw, which returns null.
                    int hour = System.Convert.ToInt32(words[1].Substring(0, 2));
                    int min = System.Convert.ToInt32(words[1].Substring(2, 2));
                    int sec = System.Convert.ToInt32(words[1].Substring(4, 2));
                    int ms = 0;
                    // The fraction after the point is read as thousandths: ".5" and ".50" give 500 ms.
                    if (words[1].Length > 7) { ms = System.Convert.ToInt32(words[1].Substring(7).PadRight(3, '0').Substring(0, 3)); }
                    DateTime now = System.DateTime.Now.ToUniversalTime();
                    // GGA carries no date, so the fix time is combined with today's UTC date and
                    // then treated as UTC by ToLocalTime.
                    DateTime currentTime = new DateTime(now.Year, now.Month, now.Day, hour, min, sec, ms);
                    gpsTimestamp = currentTime.ToLocalTime();
                }
                else
                {
                    return null;
                }

                // Altitude
                if ((words.Length > 9) && (words[9] != ""))
                {
                    // Altitude is taken as given, with no unit conversion. A non-numeric value
                    // throws, and the whole point is discarded.
                    gpsAltitude = double.Parse(words[9], NumberStyles.Number, nf);
                }

                // now return it
                return new GpsPoint(gpsLatitude, gpsLongitude, gpsAltitude, gpsTimestamp);
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Message validation 
        /// </summary>
        /// <param name="sentence">Message</param>
        /// <returns>True - Message is valid</returns>
        public bool IsValid(string sentence)
        {
            // Takes everything after the first '*'. With no '*', IndexOf gives -1 and the whole
            // sentence is compared. Trailing characters such as a line break stay in this string.
            string actualChecksum = sentence.Substring(sentence.IndexOf("*") + 1);
            string sentenceChecksum = this.GetChecksum(sentence);
            // This is an exact, case-sensitive comparison with the uppercase two-digit hex from
            // GetChecksum, so "*4a" does not match a computed "4A".
            return actualChecksum == sentenceChecksum;
        }

        /// <summary>
        /// Calculates the checksum for a sentence
        /// </summary>
        /// <param name="sentence">NMEA Message</param>
        /// <returns>Checksum as HEX</returns>
        public string GetChecksum(string sentence)
        {
            // XOR of every character up to the first '*', skipping '$'. E.g. "$AB*" gives 0x41 ^
            // 0x42 = 0x03, returned as "03".
            int checksum = 0;
            foreach (char Character in sentence)
            {
                switch (Character)
                {
                    case '$':
                        // Ignore the dollar sign
                        break;
                    case '*':
                        // Stop processing before the asterisk
                        return checksum.ToString("X2");
                    // Assigning when the checksum is 0 gives the same result as XOR with 0, so
                    // both branches compute a plain running XOR. Convert.ToByte throws
                    // OverflowException for a character above 255.
                    default:
                        // Is this the first value for the checksum?
                        if (checksum == 0)
                        {
                            // Yes. Set the checksum to the value
                            checksum = System.Convert.ToByte(Character);
                        }
                        else
                        {
                            // No. XOR the checksum with this character's value
                            checksum = checksum ^ System.Convert.ToByte(Character);
                        }
                        break;
                }
            }
            // Return the checksum formatted as a two-character hexadecimal
            return checksum.ToString("X2");
        }
    }
}
