/*
 * Converts raw GNSS receiver logs into RINEX 3.02 observation files by running converter programs
 * from the system temp folder, then rewriting or merging what they produce. buildPpkFile is the
 * main path. It converts every split file with the converter chosen by the holder's dataType ("17"
 * or "117"), reads the first and last epoch times from the converted files, and names one output
 * file from the source path and first epoch. It then writes a full header, site-change or
 * kinematic event records and each converted body, deleting intermediate and raw files as it goes.
 * The static path instead converts a single file and patches fixed header lines in place.
 * Comma-separated "key:value" text is decoded into info objects, and pos2ecef turns geodetic
 * station coordinates into the Earth-centred XYZ written as APPROX POSITION XYZ.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BetterProcess;
using System.Linq;

namespace VelriNo
{
    class GnssUtils
    {
        /// <summary>
        /// Used with RE_WGS84 in pos2ecef, where the squared eccentricity is derived as e2 = f(2 -
        /// f), about 0.00669438.
        /// </summary>
        public const double FE_WGS84 = 1.0 / 298.257223563; /* Flattening of the WGS-84 model*/
        public const double RE_WGS84 = 6378137.0; /* Equatorial radius of the WGS-84 model*/

        /// <summary>
        /// Multiplies by pi/180, so 90 gives about 1.5708 and 180 gives pi; used by pos2ecef
        /// because Math.Sin and Math.Cos take radians.
        /// </summary>
        public static double ConvertDegreesToRadians(double degrees)
        {
            double radians = (Math.PI / 180) * degrees;
            return radians;
        }

        /// <summary>
        /// Converts latitude and longitude in decimal degrees and height in metres above the
        /// ellipsoid into WGS-84 Earth-centred X, Y, Z in metres. v is the ellipsoid's radius of
        /// curvature along the prime vertical at that latitude. Example: lat 0, lon 0, alt 0 gives
        /// sinp 0 and v = 6378137, so x = 6378137, y = 0, z = 0. At lat 90, cosp is about 0 and z =
        /// RE * sqrt(1 - e2), the polar radius of about 6356752 m.
        /// </summary>
        public static XYZPOS pos2ecef(double lat, double lon, double alt)
        {
            double sinp = Math.Sin(ConvertDegreesToRadians(lat));
            double cosp = Math.Cos(ConvertDegreesToRadians(lat));
            double sinl = Math.Sin(ConvertDegreesToRadians(lon));
            double cosl = Math.Cos(ConvertDegreesToRadians(lon));
            double e2 = FE_WGS84 * (2.0 - FE_WGS84), v = RE_WGS84 / Math.Sqrt(1.0 - e2 * sinp * sinp);

            XYZPOS res = new XYZPOS();

            res.x = (v + alt) * cosp * cosl;
            res.y = (v + alt) * cosp * sinl;
            // Z uses v(1 - e2) instead of v because the ellipsoid is flattened toward the poles; X
            // and Y share the (v + alt) * cosp distance from the axis.
            res.z = (v * (1.0 - e2) + alt) * sinp;

            return res;
        }

        /// <summary>
        /// Forces a string to exactly `length` characters, giving the 60-column content field that
        /// every generated RINEX header line has before its label. Shorter text is padded on the
        /// right with spaces. Longer text keeps its first `length` characters. Equal length returns
        /// the input unchanged.
        /// </summary>
        public static string ToFixedString(string value, int length, char appendChar = ' ')
        {
            int currentLength = value.Length;

            if (length == currentLength)
                return value;

            // The equal case has already returned, so this is always length - currentLength:
            // positive means pad, negative means cut.
            int appendCount = length == currentLength
                ? 0
                : length - currentLength;
            string append = "";
            if (appendCount > 0)
            {
                append = new string(' ', appendCount);
                return value + append;
            }
            if (appendCount <= 0)
            {
                // Cuts from the right by reversing, skipping the first -appendCount characters and
                // reversing back. Example: "ABCDEF" to length 4 gives appendCount -2. Reversed it
                // is "FEDCBA", Substring(2, 4) is "DCBA", and reversing again gives "ABCD".
                return new string(new string(value
                    .ToCharArray()
                    .Reverse()
                    .ToArray())
                    .Substring(appendCount * -1, value.Length - (appendCount * -1))
                    .ToCharArray().Reverse()
                    .ToArray());
            }
            return value;
        }

        /// <summary>
        /// Splits the text on commas and fills index, name and antH from any piece containing that
        /// key. The value kept is arr[1], the text between the first and second colon. Example:
        /// "index:3,name:P1,antH:1.5" yields index "3", name "P1", antH "1.5". A key that appears
        /// twice keeps its last value, and a missing key leaves that field unset.
        /// </summary>
        public static RayStrInfo decodeRayStr(string raystr, int startPos, int lineEndPos)
        {
            RayStrInfo rayStrInfo = new RayStrInfo();

            string[] words = raystr.Split(',');
            foreach (string word in words)
            {
                if (word.Contains("index:"))
                {
                    string[] arr = word.Split(':');
                    rayStrInfo.index = arr[1];
                }
                if (word.Contains("name:"))
                {
                    string[] arr = word.Split(':');
                    rayStrInfo.name = arr[1];
                }
                if (word.Contains("antH:"))
                {
                    string[] arr = word.Split(':');
                    rayStrInfo.antH = arr[1];
                }
            }

            return rayStrInfo;
        }

        public static RayStpInfo decodeRayStp(string raystp, int startPos, int lineEndPos)
        {
            RayStpInfo rayStpInfo = new RayStpInfo();
            string[] words = raystp.Split(',');
            foreach (string word in words)
            {
                if (word.Contains("lat:"))
                {
                    string[] arr = word.Split(':');
                    rayStpInfo.lat = arr[1];
                }
                if (word.Contains("lon:"))
                {
                    string[] arr = word.Split(':');
                    rayStpInfo.lon = arr[1];
                }
                if (word.Contains("height:"))
                {
                    string[] arr = word.Split(':');
                    rayStpInfo.height = arr[1];
                }
            }
            return rayStpInfo;
        }

        /// <summary>
        /// Line numbers are 1-based: it reads and discards line - 1 lines, then returns the next.
        /// StreamReader.ReadLine returns null past the end of the file.
        /// </summary>
        static string GetLine(string fileName, int line)
        {
            using (var sr = new StreamReader(fileName))
            {
                for (int i = 1; i < line; i++)
                    sr.ReadLine();
                return sr.ReadLine();
            }
        }
        /// <summary>
        /// Reads only the raw file's first line and decodes its comma-separated "Key:value" pieces
        /// into RawDataInfo, using the same rule as decodeRayStr: text after the first colon, last
        /// duplicate wins. dataType comes from "Type:" and selects the converter in buildPpkFile
        /// and convertStaticFile. BasLat, BasLon, BasH and AntH feed the header patching in
        /// lineChanger_hemi and lineChanger_bynav.
        /// </summary>
        public static RawDataInfo decodeFirstLine(string fileName)
        {
            RawDataInfo rawDataInfo = new RawDataInfo();
            string firstLine = GnssUtils.GetLine(fileName, 1);

            string[] words = firstLine.Split(',');

            foreach (string word in words)
            {
                if (word.Contains("Firmware:"))
                {
                    string[] arr = word.Split(':');
                    rawDataInfo.firmware = arr[1];
                }
                if (word.Contains("Hardware:"))
                {
                    string[] arr = word.Split(':');
                    rawDataInfo.Hardware = arr[1];
                }
                if (word.Contains("Core:"))
                {
                    string[] arr = word.Split(':');
                    rawDataInfo.Core = arr[1];
                }
                if (word.Contains("AntS:"))
                {
                    string[] arr = word.Split(':');
                    rawDataInfo.AntS = arr[1];
                }
                if (word.Contains("AntT:"))
                {
                    string[] arr = word.Split(':');
                    rawDataInfo.AntT = arr[1];
                }
                if (word.Contains("AntH:"))
                {
                    string[] arr = word.Split(':');
                    rawDataInfo.AntH = arr[1];
                }
                if (word.Contains("AntE:"))
                {
                    string[] arr = word.Split(':');
                    rawDataInfo.AntE = arr[1];
                }
                if (word.Contains("AntN:"))
                {
                    string[] arr = word.Split(':');
                    rawDataInfo.AntN = arr[1];
                }
                if (word.Contains("Type:"))
                {
                    string[] arr = word.Split(':');
                    rawDataInfo.dataType = arr[1];
                }
                if (word.Contains("Serial:"))
                {
                    string[] arr = word.Split(':');
                    rawDataInfo.Serial = arr[1];
                }
                if (word.Contains("Base:"))
                {
                    string[] arr = word.Split(':');
                    rawDataInfo.Base = arr[1];
                }
                if (word.Contains("BasLat:"))
                {
                    string[] arr = word.Split(':');
                    rawDataInfo.BasLat = arr[1];
                }
                if (word.Contains("BasLon:"))
                {
                    string[] arr = word.Split(':');
                    rawDataInfo.BasLon = arr[1];
                }
                if (word.Contains("BasH:"))
                {
                    string[] arr = word.Split(':');
                    rawDataInfo.BasH = arr[1];
                }
            }
            return rawDataInfo;
        }
        /// <summary>
        /// Writes the complete header for dataType "17" output, taking station name, number,
        /// antenna height and coordinates from the first split file. It must run after buildPpkFile
        /// has set firstObsTime and lastObsTime. Enumerable.First throws if splited_raw_files is
        /// empty.
        /// </summary>
        public static void writeHemiRinexHeader(StreamWriter tw, SplittedRawFileInfoHolder splittedRawFileInfoHolder)
        {

            
            RayStpInfo station_raystpinfo = splittedRawFileInfoHolder.splited_raw_files.First().rayStpInfo;
            RayStrInfo station_raystrinfo = splittedRawFileInfoHolder.splited_raw_files.First().rayStrInfo;
            XYZPOS xyz = pos2ecef(Convert.ToDouble(station_raystpinfo.lat), Convert.ToDouble(station_raystpinfo.lon), Convert.ToDouble(station_raystpinfo.height));

            // "0.####" keeps up to four decimals and drops trailing zeros, so 6378137.0 prints as
            // "6378137" and 1.23450 as "1.2345".
            string x = string.Format("{0:0.####}", xyz.x);
            string y = string.Format("{0:0.####}", xyz.y);
            string z = string.Format("{0:0.####}", xyz.z);
            string approx_position_xyz_str = "  " + x + "  " + y + "  " + z;
            // antH is a string, and a numeric format specifier does nothing to a string argument,
            // so the decoded text appears exactly as received.
            string antenna_delta_str = "        " + string.Format("{0:0.####}", station_raystrinfo.antH) + "        0.0000        0.0000";

            // The header is written in this order and must close with the END OF HEADER line. Only
            // the marker name, marker number, position, antenna delta and first/last observation
            // lines are generated. Each is passed through ToFixedString so its label starts at
            // column 61.
            string[] rinex_headers =
            {
                        "     3.02           OBSERVATION DATA    M                   RINEX VERSION / TYPE",
                        "G = GPS R = GLONASS C = BDS E = GALILEO S = SBAS J = QZSS   COMMENT",
                        "Quadatix_Rinex_converter                    20210228 155141 UTC PGM / RUN BY / DATE",
                        GnssUtils.ToFixedString( splittedRawFileInfoHolder.splited_raw_files.First().rayStrInfo.name, 60, ' ')  +  "MARKER NAME",
                        GnssUtils.ToFixedString( splittedRawFileInfoHolder.splited_raw_files.First().rayStrInfo.index, 60, ' ')  +  "MARKER NUMBER",
                        "                                                            MARKER TYPE",
                        "Quadatix Observer        QUADATIX                                   OBSERVER / AGENCY",
                        " 5310199001         Xima-S10            1.6.0               REC # / TYPE / VERS",
                        "ximapro20200511     HXCCG7602A      NONE                    ANT # / TYPE",
                        GnssUtils.ToFixedString(approx_position_xyz_str, 60, ' ')  +  "APPROX POSITION XYZ",
                        GnssUtils.ToFixedString(antenna_delta_str, 60, ' ')  +  "ANTENNA: DELTA H/E/N",
                        "G   16 C1C L1C D1C S1C C2Y L2Y D2Y S2Y C2X L2X D2X S2X C5Q  SYS / # / OBS TYPES",
                        "       L5Q D5Q S5Q                                          SYS / # / OBS TYPES",
                        "C   12 C1I L1I D1I S1I C6I L6I D6I S6I C7I L7I D7I S7I      SYS / # / OBS TYPES",
                        "E   20 C1C L1C D1C S1C C5Q L5Q D5Q S5Q C7Q L7Q D7Q S7Q C6C  SYS / # / OBS TYPES ",
                        "       L6C D6C S6C C8Q L8Q D8Q S8Q                          SYS / # / OBS TYPES",
                        "S    8 C1C L1C D1C S1C C5Q L5Q D5Q S5Q                      SYS / # / OBS TYPES",
                        "J   12 C2X L2X D2X S2X C5Q L5Q D5Q S5Q C1C L1C D1C S1C      SYS / # / OBS TYPES",
                       GnssUtils.ToFixedString("  " +  splittedRawFileInfoHolder.firstObsTime +  "GPS", 60, ' ') + "TIME OF FIRST OBS",
                       GnssUtils.ToFixedString("  " + splittedRawFileInfoHolder.lastObsTime + "GPS", 60, ' ') + "TIME OF LAST OBS",
                       "G L1C  0.00000                                              SYS / PHASE SHIFT",
                       "G L2Y  0.00000                                              SYS / PHASE SHIFT",
                       "G L2X -0.25000                                              SYS / PHASE SHIFT",
                       "G L5Q -0.25000                                              SYS / PHASE SHIFT",
                       "C L1I  0.00000                                              SYS / PHASE SHIFT",
                       "C L6I  0.00000                                              SYS / PHASE SHIFT",
                       "C L7I  0.00000                                              SYS / PHASE SHIFT",
                       "E L1C  0.50000                                              SYS / PHASE SHIFT",
                       "E L5Q -0.25000                                              SYS / PHASE SHIFT",
                       "E L7Q -0.25000                                              SYS / PHASE SHIFT",
                       "E L6C -0.50000                                              SYS / PHASE SHIFT",
                       "E L8Q -0.25000                                              SYS / PHASE SHIFT",
                       "S L1C  0.00000                                              SYS / PHASE SHIFT",
                       "S L5Q  0.00000                                              SYS / PHASE SHIFT",
                       "J L2X  0.00000                                              SYS / PHASE SHIFT",
                       "J L5Q -0.25000                                              SYS / PHASE SHIFT",
                       "J L1C  0.00000                                              SYS / PHASE SHIFT",
                       " C1C    0.000 C1P    0.000 C2C    0.000 C2P    0.000        GLONASS COD/PHS/BIS",
                       "                                                            END OF HEADER ",

        };

            // The stream is owned by the caller; nothing is flushed or closed here, so the epoch
            // data appended afterwards follows directly.
            foreach (string rinex_header in rinex_headers)
            {

                tw.WriteLine(rinex_header);


            }
           

        }

        /// <summary>
        /// Same construction as writeHemiRinexHeader, but writes the header used for dataType
        /// "117", with its own observation-type, phase-shift and GLONASS lines. It has the same
        /// preconditions: a non-empty file list and first/last observation times already set.
        /// </summary>
        public static void writeBynavRinexHeader(StreamWriter tw, SplittedRawFileInfoHolder splittedRawFileInfoHolder)
        {
            RayStpInfo station_raystpinfo = splittedRawFileInfoHolder.splited_raw_files.First().rayStpInfo;
            RayStrInfo station_raystrinfo = splittedRawFileInfoHolder.splited_raw_files.First().rayStrInfo;
            XYZPOS xyz = pos2ecef(Convert.ToDouble(station_raystpinfo.lat), Convert.ToDouble(station_raystpinfo.lon), Convert.ToDouble(station_raystpinfo.height));

            string x = string.Format("{0:0.####}", xyz.x);
            string y = string.Format("{0:0.####}", xyz.y);
            string z = string.Format("{0:0.####}", xyz.z);
            string approx_position_xyz_str = "  " + x + "  " + y + "  " + z;
            string antenna_delta_str = "        " + string.Format("{0:0.####}", station_raystrinfo.antH) + "        0.0000        0.0000";


            string[] rinex_headers =
            {
                        "     3.02           OBSERVATION DATA    M: Mixed            RINEX VERSION / TYPE",
                        "Quadatix_Rinex_converter                    20210228 155141 UTC PGM / RUN BY / DATE",
                        "log: C:\\Users\\fieldops\\AppData\\Local\\Temp\\1.tmp             COMMENT",
                        "format: NovAtel OEM6                                        COMMENT",
                        GnssUtils.ToFixedString( splittedRawFileInfoHolder.splited_raw_files.First().rayStrInfo.name, 60, ' ')  +  "MARKER NAME",
                        GnssUtils.ToFixedString( splittedRawFileInfoHolder.splited_raw_files.First().rayStrInfo.index, 60, ' ')  +  "MARKER NUMBER",
                        "                                                            MARKER TYPE",
                        "Quadatix Observer        QUADATIX                                   OBSERVER / AGENCY",
                        " 5310199001         Xima-S10L           1.6.0               REC # / TYPE / VERS",
                        "ximapro20200511     HXCCG7602A      NONE                    ANT # / TYPE",
                        GnssUtils.ToFixedString(approx_position_xyz_str, 60, ' ')  +  "APPROX POSITION XYZ",
                        GnssUtils.ToFixedString(antenna_delta_str, 60, ' ')  +  "ANTENNA: DELTA H/E/N",
                        "G   12 C1C L1C D1C S1C C2W L2W D2W S2W C2X L2X D2X S2X      SYS / # / OBS TYPES",
                        "R    8 C1C L1C D1C S1C C2C L2C D2C S2C                      SYS / # / OBS TYPES",
                        "E    8 C1B L1B D1B S1B C7Q L7Q D7Q S7Q                      SYS / # / OBS TYPES",
                        "C    8 C1I L1I D1I S1I C7I L7I D7I S7I                      SYS / # / OBS TYPES",
                       GnssUtils.ToFixedString("  " +  splittedRawFileInfoHolder.firstObsTime +  "GPS", 60, ' ') + "TIME OF FIRST OBS",
                       GnssUtils.ToFixedString("  " + splittedRawFileInfoHolder.lastObsTime + "GPS", 60, ' ') + "TIME OF LAST OBS",
                       "G                                                           SYS / PHASE SHIFT",
                       "R                                                           SYS / PHASE SHIFT",
                       "E                                                           SYS / PHASE SHIFT",
                       "C                                                           SYS / PHASE SHIFT",
                       "  0                                                         GLONASS SLOT / FRQ #",
                       " C1C    0.000 C1P    0.000 C2C    0.000 C2P    0.000        GLONASS COD/PHS/BIS",
                       "                                                            END OF HEADER ",
            };

            foreach (string rinex_header in rinex_headers)
            {
                tw.WriteLine(rinex_header);
            }
        }

        /// <summary>
        /// Patches a converted RINEX file in place for the static "17" path. It reads the whole
        /// file, replaces header lines at fixed zero-based indices 2 to 9, and writes every line
        /// back. The position comes from the base coordinates in the raw file's first line rather
        /// than from a split file. The file must have at least ten lines or the index assignments
        /// throw.
        /// </summary>
        public static void lineChanger_hemi(string fileName, RawDataInfo rawDataInfo)
        {
            XYZPOS xyzPOS = pos2ecef(Convert.ToDouble(rawDataInfo.BasLat), Convert.ToDouble(rawDataInfo.BasLon), Convert.ToDouble(rawDataInfo.BasH));
            string[] lines = File.ReadAllLines(fileName);
            lines[2] = lines[2].Replace("hemi2rnx_0.1.4    ", "TalbeRo_0.1");
            lines[3] = "static_point                                                MARKER NAME";
            lines[4] = "0                                                           MARKER NUMBER";
            lines[5] = "QUADATIX Observer       HIROMAP                                 OBSERVER / AGENCY";
            lines[6] = "XIMAPro201903223    XiMA-S10            4.0.3-T             REC # / TYPE / VERS";
            lines[7] = "XIMAPro201903223    HXCCG7602A      NONE                    ANT # / TYPE";

            string antenna_delta_str = "        " + string.Format("{0:0.####}", rawDataInfo.AntH) + "        0.0000        0.0000";
            // This path formats coordinates with up to three decimals and four-space separators,
            // unlike the four-decimal format in the merged header writers.
            string x = string.Format("{0:0.###}", xyzPOS.x);
            string y = string.Format("{0:0.###}", xyzPOS.y);
            string z = string.Format("{0:0.###}", xyzPOS.z);
            string approx_position_xyz_str = x + "    " + y + "    " + z;

            lines[8] = GnssUtils.ToFixedString(approx_position_xyz_str, 60, ' ') + "APPROX POSITION XYZ";
            lines[9] = GnssUtils.ToFixedString(antenna_delta_str, 60, ' ') + "ANTENNA: DELTA H/E/N";

            File.WriteAllLines(fileName, lines);
        }
        public static void lineChanger_bynav(string fileName, RawDataInfo rawDataInfo)
        {
            XYZPOS xyzPOS = pos2ecef(Convert.ToDouble(rawDataInfo.BasLat), Convert.ToDouble(rawDataInfo.BasLon), Convert.ToDouble(rawDataInfo.BasH));
            string[] lines = File.ReadAllLines(fileName);
            lines[2] = lines[2].Replace("hemi2rnx_0.1.4    ", "TalbeRo_0.1");
            lines[4] = "static_point                                                MARKER NAME";
            lines[5] = "0                                                           MARKER NUMBER";
            lines[7] = "QUADATIX Observer       HIROMAP                                 OBSERVER / AGENCY";
            lines[8] = "XIMAPro201903223    XiMA-S10L          1.6.0                REC # / TYPE / VERS";
            lines[9] = "XIMAPro201903223    HXCCG7602A      NONE                    ANT # / TYPE";

            string x = string.Format("{0:0.###}", xyzPOS.x);
            string y = string.Format("{0:0.###}", xyzPOS.y);
            string z = string.Format("{0:0.###}", xyzPOS.z);
            string approx_position_xyz_str = x + "    " + y + "    " + z;

            lines[10] = GnssUtils.ToFixedString(approx_position_xyz_str, 60, ' ') + "APPROX POSITION XYZ";
            File.WriteAllLines(fileName, lines);
        }
        /// <summary>
        /// Returns the file's lines starting at the first line that begins with "&gt;", which opens
        /// a RINEX 3 epoch record. Everything before it is treated as header and dropped. If the
        /// first line already starts with "&gt;", nothing is removed. If no line does, counter
        /// equals the line count and the result is empty.
        /// </summary>
        public static string[] removeRinexFileHeader(string fileName)
        {
            string[] lines = File.ReadAllLines(fileName);


            int counter = 0;
            foreach (string line in lines)
            {
                if (line.StartsWith(">"))
                {
                    break;
                }
                counter = counter + 1;
            }
            return GnssUtils.RemoveAt(lines, 0, counter);

        }
        public static void writeLinesToStream(StreamWriter tw, string[] arr)
        {
            foreach (string line in arr)
            {
                tw.WriteLine(line);
            }
        }
        /// <summary>
        /// Writes an in-data event record marking a new site occupation, used between merged static
        /// segments. It returns without writing for a null entry, a recordType other than 1, or
        /// missing ray info. The coordinates are converted with pos2ecef exactly as in the full
        /// header.
        /// </summary>
        public static void writeMarkerHeaderToStream(StreamWriter tw, SplittedRawFileInfo splittedRawFileInfo)
        {

            if (splittedRawFileInfo == null) return;
            if (splittedRawFileInfo.recordType != 1) return;

            if (splittedRawFileInfo.rayStrInfo == null) return;
            if (splittedRawFileInfo.rayStpInfo == null) return;

            XYZPOS xyz = pos2ecef(Convert.ToDouble(splittedRawFileInfo.rayStpInfo.lat), Convert.ToDouble(splittedRawFileInfo.rayStpInfo.lon), Convert.ToDouble(splittedRawFileInfo.rayStpInfo.height));
            string x = string.Format("{0:0.####}", xyz.x);
            string y = string.Format("{0:0.####}", xyz.y);
            string z = string.Format("{0:0.####}", xyz.z);
            string approx_position_xyz_str = " " + x + "    " + y + "    " + z;


            // Under RINEX 3, ">" with epoch flag 3 announces a new site occupation, and the
            // trailing 5 says how many header-type lines follow. The array holds exactly five
            // lines after the ">" line, so the count and the array must change together.
            string[] marker_headers =
            {
                        ">                              3  5",
                       GnssUtils.ToFixedString( splittedRawFileInfo.rayStrInfo.name, 60, ' ')  +  "MARKER NAME",
                       GnssUtils.ToFixedString( splittedRawFileInfo.rayStrInfo.index, 60, ' ')  +  "MARKER NUMBER",
                       GnssUtils.ToFixedString(approx_position_xyz_str, 60, ' ')  +  "APPROX POSITION XYZ",
                       GnssUtils.ToFixedString("        " + string.Format("{0:0.####}", splittedRawFileInfo.rayStrInfo.antH) + "        0.0000        0.0000", 60, ' ')  +  "ANTENNA: DELTA H/E/N",
                        "          --> THIS IS THE START OF A NEW SITE <--           COMMENT",
        };

            writeLinesToStream(tw, marker_headers);
        }
        /// <summary>
        /// Writes an event record with flag 2, which starts moving-antenna data. The trailing 1
        /// counts the single COMMENT line that follows, so adding lines here means updating that
        /// count.
        /// </summary>
        public static void writeKinematicHeaderToStream(StreamWriter tw)
        {

            string[] arr =
            {
                        ">                              2  1",
                        "            *** FROM NOW ON KINEMATIC DATA! ***             COMMENT",
            };
            writeLinesToStream(tw, arr);
        }
        /// <summary>
        /// Runs the whole merge. First it converts every split file, storing each result path in
        /// convertedFileName. Next it reads the first and last epoch times, which must happen
        /// before the output name is built because the extension comes from firstObsTime. Then it
        /// writes one RINEX file: a full header for the entry with id 1, site or kinematic event
        /// records for the others, and each converted body. Exceptions from conversion or file I/O
        /// propagate; otherwise it returns true.
        /// </summary>
        public static bool buildPpkFile(SplittedRawFileInfoHolder splittedRawFileInfoHolder)
        {

            if (splittedRawFileInfoHolder.rawDataInfo.dataType.Equals("17"))
            {
                foreach (SplittedRawFileInfo splittedRawFileInfo in splittedRawFileInfoHolder.splited_raw_files)
                {

                    // The "17" converter is given this output name, the raw file name with "r"
                    // appended.
                    string convertedFileName = splittedRawFileInfo.rawFileName + "r";
                    GnssUtils.convertHemiStaticFile2tmp(splittedRawFileInfo.rawFileName, convertedFileName);
                    splittedRawFileInfo.convertedFileName = convertedFileName;
                }
            }
            if (splittedRawFileInfoHolder.rawDataInfo.dataType.Equals("117"))
            {
                foreach (SplittedRawFileInfo splittedRawFileInfo in splittedRawFileInfoHolder.splited_raw_files)
                {

                    // The "117" converter receives only the input path, so the .obs path recorded
                    // here is built from the input's directory and name.
                    string outFileNameWithoudExtension = Path.GetFileNameWithoutExtension(splittedRawFileInfo.rawFileName);
                    string outPutFilePath = Path.GetDirectoryName(splittedRawFileInfo.rawFileName);
                    string outputFileFullPath = outPutFilePath + "\\" + outFileNameWithoudExtension + ".obs";
                    GnssUtils.convertNovatelStaticFile2tmp(splittedRawFileInfo.rawFileName, outputFileFullPath);
                    splittedRawFileInfo.convertedFileName = outputFileFullPath;

                }
            }



            splittedRawFileInfoHolder.firstObsTime = GnssUtils.getFirstObsTime(splittedRawFileInfoHolder.splited_raw_files);
            splittedRawFileInfoHolder.lastObsTime = GnssUtils.getLastObsTime(splittedRawFileInfoHolder.splited_raw_files);
            // append is false, so an existing output file of the same name is overwritten. The
            // path is computed again on the next line and is identical, since it depends only on
            // firstObsTime and sourceFileFullPath.
            using (StreamWriter tw = new StreamWriter(GnssUtils.getOutPutFileNameFullPath(splittedRawFileInfoHolder), false))
            {

                splittedRawFileInfoHolder.convertedFileFullPath = GnssUtils.getOutPutFileNameFullPath(splittedRawFileInfoHolder);

                foreach (SplittedRawFileInfo splittedRawFileInfo in splittedRawFileInfoHolder.splited_raw_files)
                {

                    // Within recordType 1, id 1 gets the full file header and any other id gets a
                    // new-site event record; recordType 2 gets the kinematic event record. Both
                    // tests run independently, so an entry of another type gets only its body.
                    if (splittedRawFileInfo.recordType == 1)
                    {
                        if (splittedRawFileInfo.id == 1)
                        {
                            if (splittedRawFileInfoHolder.rawDataInfo.dataType == "17")
                            {
                                GnssUtils.writeHemiRinexHeader(tw, splittedRawFileInfoHolder);
                            }
                            if (splittedRawFileInfoHolder.rawDataInfo.dataType == "117")
                            {
                                GnssUtils.writeBynavRinexHeader(tw, splittedRawFileInfoHolder);
                            }

                        }
                        else
                        {
                            GnssUtils.writeMarkerHeaderToStream(tw, splittedRawFileInfo);
                        }
                    }
                    if (splittedRawFileInfo.recordType == 2)
                    {
                        writeKinematicHeaderToStream(tw);
                    }
                    // Only the epoch records are appended, since each converted file's own header
                    // is stripped. Both the converted and raw files are deleted right after their
                    // data is written, so a failure partway leaves the later files in place.
                    string[] convertedFormatedFile = removeRinexFileHeader(splittedRawFileInfo.convertedFileName);
                    GnssUtils.writeLinesToStream(tw, convertedFormatedFile);
                    File.Delete(splittedRawFileInfo.convertedFileName);
                    File.Delete(splittedRawFileInfo.rawFileName);
                }
            }
            return true;
        }
        /// <summary>
        /// Returns a new array without the `length` elements starting at startIndex; the input
        /// array is not modified. A negative length counts backwards and includes startIndex:
        /// startIndex 5 with length -2 becomes startIndex 4, length 2, removing indices 4 and 5.
        /// Example: removing (0, 3) from ten elements returns seven, starting with the old element
        /// 3.
        /// </summary>
        public static T[] RemoveAt<T>(T[] array, int startIndex, int length)
        {
            if (array == null)
                throw new ArgumentNullException("array");

            if (length < 0)
            {
                startIndex = startIndex + 1 + length;
                length = -length;
            }

            if (startIndex < 0)
                throw new ArgumentOutOfRangeException("startIndex");
            // Rejects ranges running past the end, so both Array.Copy calls stay in bounds. The
            // second copy moves the tail that follows the removed block down to startIndex.
            if (startIndex + length > array.Length)
                throw new ArgumentOutOfRangeException("length");

            var targetArray = new T[array.Length - length];
            Array.Copy(array, 0, targetArray, 0, startIndex);
            Array.Copy(array, startIndex + length, targetArray, startIndex, array.Length - startIndex - length);
            return targetArray;
        }

        /// <summary>
        /// Creates or overwrites fileName and writes len bytes of byteArray starting at offset. Any
        /// exception is printed to the console and reported as false instead of being thrown.
        /// </summary>
        public static bool ByteArrayToFile(string fileName, byte[] byteArray, int offset, int len)
        {
            try
            {
                using (var fs = new FileStream(fileName, FileMode.Create, FileAccess.Write))
                {
                    fs.Write(byteArray, offset, len);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception caught in process: {0}", ex);
                return false;
            }
        }

        /// <summary>
        /// Runs hemi2rnx.exe from the temp folder with "-V302", the quoted input and the quoted
        /// output path, with a timeout value of 300000 passed to Command. When a status message
        /// contains "Total Engine Run Time", the output's header is patched through
        /// lineChanger_hemi, so the patch depends on the tool reporting that text.
        /// </summary>
        public static void convertHemiStaticFile(RawDataInfo rawDataInfo, string inputFileFullPath, string outputFileFullPath)
        {

            string tempPath = System.IO.Path.GetTempPath();
            string args = "-V302 \"" + inputFileFullPath + "\" \"" + outputFileFullPath + "\"";
            Command myCommand = new Command(tempPath + @"hemi2rnx.exe", args, 300000);
            myCommand.StatusReport += (s, a) =>
            {
            };
            myCommand.StatusReport += (s, a) =>
            {
                if (a.Message.Contains("Total Engine Run Time"))
                {
                    lineChanger_hemi(outputFileFullPath, rawDataInfo);


                }
            };

            myCommand.Run();
        }
        /// <summary>
        /// Runs convbin.exe with only the input path. After Run returns, it patches the .obs file
        /// next to the input with lineChanger_bynav, then renames that file to the same name with a
        /// fixed .21O extension. The result path is always built from the input's directory and
        /// name.
        /// </summary>
        public static void convertBynavStaticFile(RawDataInfo rawDataInfo, string inputFileFullPath, string outputFileFullPath)
        {
            string tempPath = System.IO.Path.GetTempPath();
            string args = " -v 3.02 -os -od -r nov \"" + inputFileFullPath + "\"";
            Command myCommand = new Command(tempPath + @"convbin.exe", args, 300000);
            myCommand.StatusReport += (s, a) =>
            {

            };
            myCommand.StatusReport += (s, a) =>
            {
            };
            myCommand.Run();

            string outFileNameWithoudExtension = Path.GetFileNameWithoutExtension(inputFileFullPath);
            string outPutFilePath = Path.GetDirectoryName(inputFileFullPath);
            outputFileFullPath = outPutFilePath + "\\" + outFileNameWithoudExtension + ".obs";
            string outputFileFullPath2 = outPutFilePath + "\\" + outFileNameWithoudExtension + ".21O";
            lineChanger_bynav(outputFileFullPath, rawDataInfo);
            try
            {
                // File.Delete does nothing when the file is absent, and other errors are swallowed
                // so the Move can still be tried. File.Move throws if the target already exists,
                // which is why the delete comes first.
                System.IO.File.Delete(outputFileFullPath2);
            }
            catch (System.Exception)
            {
            }
            System.IO.File.Move(outputFileFullPath, outputFileFullPath2);



        }
        /// <summary>
        /// Dispatches on dataType: "17" and "117" pick their converter, and any other value does
        /// nothing.
        /// </summary>
        public static void convertStaticFile(RawDataInfo rawDataInfo, string inputFileFullPath, string outputFileFullPath)
        {

            if (rawDataInfo.dataType.Equals("17"))
            {
                convertHemiStaticFile(rawDataInfo, inputFileFullPath, outputFileFullPath);
            }
            if (rawDataInfo.dataType.Equals("117"))
            {
                convertBynavStaticFile(rawDataInfo, inputFileFullPath, outputFileFullPath);
            }
        }

        /// <summary>
        /// Same hemi2rnx.exe call as convertHemiStaticFile, but without the header patch;
        /// buildPpkFile removes this header and writes its own.
        /// </summary>
        public static void convertHemiStaticFile2tmp(string inputFileFullPath, string outputFileFullPath)
        {

            string tempPath = System.IO.Path.GetTempPath();
            string args = "-V302 \"" + inputFileFullPath + "\" \"" + outputFileFullPath + "\"";
            Command myCommand = new Command(tempPath + @"hemi2rnx.exe", args, 300000);
            myCommand.StatusReport += (s, a) =>
            {
            };
            myCommand.StatusReport += (s, a) =>
            {
            };

            myCommand.Run();
        }
        /// <summary>
        /// Same convbin.exe call as convertBynavStaticFile with no patching or renaming.
        /// outputFileFullPath is not passed to the tool, so the caller must compute where the .obs
        /// file is written.
        /// </summary>
        public static void convertNovatelStaticFile2tmp(string inputFileFullPath, string outputFileFullPath)
        {

            string tempPath = System.IO.Path.GetTempPath();
            string args = " -v 3.02 -os -od -r nov \"" + inputFileFullPath + "\"";
            Command myCommand = new Command(tempPath + @"convbin.exe", args, 300000);
            myCommand.StatusReport += (s, a) =>
            {

            };
            myCommand.StatusReport += (s, a) =>
            {
            };
            myCommand.Run();
        }

        /// <summary>
        /// Turns a RINEX 3 epoch line into the text used in TIME OF FIRST/LAST OBS. A char array
        /// with no separators splits on whitespace, and empty entries are dropped, so token 0 is
        /// "&gt;". Token 1 (year) is copied as is, and tokens 2 to 4 (month, day, hour) are
        /// reformatted to two digits, so "3" becomes "03". Token 5 (minute) is copied and token 6
        /// (seconds) is padded to 15 characters. A token that fails to parse becomes "00". Fewer
        /// than seven tokens throws IndexOutOfRangeException.
        /// </summary>
        public static String epochTimeToObsTime(string line)
        {

            string[] arr = line.Split(new char[0], StringSplitOptions.RemoveEmptyEntries);
            decimal arr2DecimalValue;
            decimal arr3DecimalValue;
            decimal arr4DecimalValue;
            decimal.TryParse(arr[2], out arr2DecimalValue);
            decimal.TryParse(arr[3], out arr3DecimalValue);
            decimal.TryParse(arr[4], out arr4DecimalValue);
            string obsDataTime = arr[1] + "    " + arr2DecimalValue.ToString("00") + "    " + arr3DecimalValue.ToString("00") + "    " + arr4DecimalValue.ToString("00") + "    " + arr[5] + "   " + GnssUtils.ToFixedString(arr[6], 15, ' ');
            return obsDataTime;
        }
        /// <summary>
        /// Scans the first split file's converted output from the top and formats the first epoch
        /// line; returns "" if none exists. Must run after conversion, since it reads
        /// convertedFileName.
        /// </summary>
        public static String getFirstObsTime(List<SplittedRawFileInfo> splittedRawFileInfos)
        {
            string[] lines = System.IO.File.ReadAllLines(splittedRawFileInfos.First().convertedFileName);

            foreach (string line in lines)
            {
                if (line.StartsWith(">"))
                {
                    return epochTimeToObsTime(line);
                }
            }
            return "";
        }
        /// <summary>
        /// Same as getFirstObsTime, but reads the last split file and scans from the bottom, so it
        /// finds that file's final epoch.
        /// </summary>
        public static String getLastObsTime(List<SplittedRawFileInfo> splittedRawFileInfos)
        {
            string[] lines = System.IO.File.ReadAllLines(splittedRawFileInfos.Last().convertedFileName);
            List<string> reversedList = lines.AsEnumerable().Reverse().ToList();


            foreach (string line in reversedList)
            {
                if (line.StartsWith(">"))
                {
                    return epochTimeToObsTime(line);
                }
            }
            return "";
        }
        /// <summary>
        /// Builds the merged output path: the source file's directory, its name without extension,
        /// and an extension formed from the first token of firstObsTime (the year) minus its first
        /// two characters, plus "O". A four-digit year therefore gives its last two digits followed
        /// by "O". If firstObsTime is empty, Substring(2) throws ArgumentOutOfRangeException.
        /// </summary>
        public static String getOutPutFileNameFullPath(SplittedRawFileInfoHolder splittedRawFileInfoHolder)
        {
            string outFileExtension = splittedRawFileInfoHolder.firstObsTime.Split(' ')[0].Substring(2) + "O";
            string inputFileFullPath = splittedRawFileInfoHolder.sourceFileFullPath;

            string outFileNameWithoudExtension = Path.GetFileNameWithoutExtension(inputFileFullPath);
            string outPutFilePath = Path.GetDirectoryName(inputFileFullPath);
            string outputFileName = outFileNameWithoudExtension + "." + outFileExtension;
            return outPutFilePath + "\\" + outputFileName;
        }
        /// <summary>
        /// Same extension rule as getOutPutFileNameFullPath, taking the observation time text
        /// directly.
        /// </summary>
        public static String getOutFileExtension(string firstObsTime)
        {
            return firstObsTime.Split(' ')[0].Substring(2) + "O";
        }
    }
}
