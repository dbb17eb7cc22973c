/*
 * Holds one laser's configuration and converts it between four forms: a fixed-layout byte packet,
 * XML written to an XmlTextWriter, an INI-style file read and written through the Windows profile
 * functions, and in-memory values compared by Equals and GetHashCode. The byte constructor and
 * ToBytes must walk the fields in exactly the same order and widths, and FromFile and ToFile must
 * agree on section and key names. The settings, the correction table and the init and deinit
 * string lists all come from the inherited base class. A fixed en-US culture formats and parses
 * every float that becomes text, so files and XML read back the same on any machine. FromFile
 * returns the [LEC] id that ToFile(string, string) appends to the laser name, and the static
 * helpers find an existing file by laser name or propose the next free laserNN.cfg name.
 */
using System;
using System.Xml;
using System.IO;
using System.Text;
using System.Collections.Specialized;
using System.Globalization;
using CalriNo.CommonInteropLib.PInvoke;
using CalriNo.CommonLib.Extension;

namespace CalriNo.CommonLib.Protocol
{
    /// <summary>
    /// LaserConfigData class that contain a loaded 
    /// laserXX.cfg file.  This class is also responsible
    /// for reading and writing the laser configuration files.
    /// </summary>
    public class LaserConfigData : LaserConfigReader, IBaseXmlWriter, IByteData
    {
        // create a format provider that will control how the numbers
        // from Tickle and Frequency values read as a string (electronic stream) are interpreted
        private CultureInfo usCulture = new CultureInfo("en-US", false);

        /// <summary>
        /// Every value stays at what the parameterless base constructor sets; FromFile or the
        /// property setters can fill the object afterwards.
        /// </summary>
        public LaserConfigData()
            : base()
        { }

        /// <summary>
        /// Rebuilds an object from the packet ToBytes produces, reading the same fields at the same
        /// offsets in the same order, so a change to either side must be mirrored in the other.
        /// There is no explicit base() here, but C# still runs the parameterless base constructor
        /// first, and the loops below assign CorrTable, InitStrings and DeinitStrings by index, so
        /// those must already hold 256, 20 and 10 slots. A full packet is 9859 bytes; a shorter
        /// array makes BitConverter or Array.Copy throw partway through.
        /// </summary>
        public LaserConfigData(byte[] pbPacketStream)
        {
            // i is the running byte offset; each read advances it by the width just read, 1 for a
            // bool and 4 for an int, uint or float.
            int i = 0;

            // Ten single-byte flags fill offsets 0 to 9; BitConverter.ToBoolean treats any nonzero
            // byte as true.
            FixedFreq = BitConverter.ToBoolean(pbPacketStream, i); i += 1;
            FixedPW = BitConverter.ToBoolean(pbPacketStream, i); i += 1;
            FixedWatts = BitConverter.ToBoolean(pbPacketStream, i); i += 1;
            WattsFlag = BitConverter.ToBoolean(pbPacketStream, i); i += 1;
            ExtPwrCtrl = BitConverter.ToBoolean(pbPacketStream, i); i += 1;
            UseExtPwrCtrl = BitConverter.ToBoolean(pbPacketStream, i); i += 1;
            VisiblePointer = BitConverter.ToBoolean(pbPacketStream, i); i += 1;
            LaserEnableHigh = BitConverter.ToBoolean(pbPacketStream, i); i += 1;
            LaserOnHigh = BitConverter.ToBoolean(pbPacketStream, i); i += 1;
            LaserOn2High = BitConverter.ToBoolean(pbPacketStream, i); i += 1;
            // LaserOn2Cfg is a 4-byte int between the two flag groups, at offsets 10 to 13, so the
            // next five flags sit at 14 to 18.
            LaserOn2Cfg = BitConverter.ToInt32(pbPacketStream, i); i += 4;
            LaserPowerMode = BitConverter.ToBoolean(pbPacketStream, i); i += 1;
            LaserMOD1High = BitConverter.ToBoolean(pbPacketStream, i); i += 1;
            LaserMOD2High = BitConverter.ToBoolean(pbPacketStream, i); i += 1;
            LaserFPKHigh = BitConverter.ToBoolean(pbPacketStream, i); i += 1;
            InitLaser = BitConverter.ToBoolean(pbPacketStream, i); i += 1;

            // Nine ints start at offset 19: MinPulseWidth at 19, MaxPulseWidth at 23, and so on up
            // to TickleWidth at 51, ending at 55.
            MinPulseWidth = BitConverter.ToInt32(pbPacketStream, i); i += 4;
            MaxPulseWidth = BitConverter.ToInt32(pbPacketStream, i); i += 4;
            MinBits = BitConverter.ToInt32(pbPacketStream, i); i += 4;
            MaxBits = BitConverter.ToInt32(pbPacketStream, i); i += 4;
            InitBits = BitConverter.ToInt32(pbPacketStream, i); i += 4;
            FpsPosition = BitConverter.ToInt32(pbPacketStream, i); i += 4;
            FpsWidth = BitConverter.ToInt32(pbPacketStream, i); i += 4;
            LaserPowerDelay = BitConverter.ToInt32(pbPacketStream, i); i += 4;
            TickleWidth = BitConverter.ToInt32(pbPacketStream, i); i += 4;

            // TickleFrequency is a float, not an int, at 55 to 58; it travels in its binary
            // single-precision form, so no culture is involved here.
            TickleFrequency = BitConverter.ToSingle(pbPacketStream, i); i += 4;

            // Offsets 59 to 82 hold TickleWidth2, TickleFrequency2, the two duty cycle limits,
            // LaserType and LaserPowerMap.
            TickleWidth2 = BitConverter.ToInt32(pbPacketStream, i); i += 4;
            TickleFrequency2 = BitConverter.ToSingle(pbPacketStream, i); i += 4;
            MinDutyCycle = BitConverter.ToInt32(pbPacketStream, i); i += 4;
            MaxDutyCycle = BitConverter.ToInt32(pbPacketStream, i); i += 4;
            LaserType = BitConverter.ToInt32(pbPacketStream, i); i += 4;
            LaserPowerMap = BitConverter.ToInt32(pbPacketStream, i); i += 4;


            // The correction table takes 256 ints, 1024 bytes from offset 83 to 1106, stored into
            // the existing slots by index.
            for (int j = 0; j < 256; ++j) { CorrTable[j] = BitConverter.ToInt32(pbPacketStream, i); i += 4; }

            // InitType sits at 1107 and BaudRate, read as unsigned, at 1111.
            InitType = BitConverter.ToInt32(pbPacketStream, i); i += 4;
            BaudRate = BitConverter.ToUInt32(pbPacketStream, i); i += 4;

            // Six floats for the frequency, watts and volts limits fill 1115 to 1138.
            MinFrequency = BitConverter.ToSingle(pbPacketStream, i); i += 4;
            MaxFrequency = BitConverter.ToSingle(pbPacketStream, i); i += 4;
            MinWatts = BitConverter.ToSingle(pbPacketStream, i); i += 4;
            MaxWatts = BitConverter.ToSingle(pbPacketStream, i); i += 4;
            MinVolts = BitConverter.ToSingle(pbPacketStream, i); i += 4;
            MaxVolts = BitConverter.ToSingle(pbPacketStream, i); i += 4;

            // Four unsigned delay and timing values fill 1139 to 1154, where the fixed 256-byte
            // text slots begin.
            EnableDelay = BitConverter.ToUInt32(pbPacketStream, i); i += 4;
            EnableTimeout = BitConverter.ToUInt32(pbPacketStream, i); i += 4;
            LaserTiming = BitConverter.ToUInt32(pbPacketStream, i); i += 4;
            LaserModDelay = BitConverter.ToUInt32(pbPacketStream, i); i += 4;

            // Text fields occupy fixed 256-byte slots: only the length ValueLength reports for the
            // slot is copied into a new array, but i always advances by the full 256, so each slot
            // starts at the same offset whatever its text length. LaserName's slot starts at 1155.
            int iValueLen = pbPacketStream.ValueLength(i, 256);
            m_byteLaserName = new byte[iValueLen];
            Array.Copy(pbPacketStream, i, m_byteLaserName, 0, iValueLen); i += 256;

            // The LineEnd slot starts at 1411.
            iValueLen = pbPacketStream.ValueLength(i, 256);
            m_byteLineEnd = new byte[iValueLen];
            Array.Copy(pbPacketStream, i, m_byteLineEnd, 0, iValueLen); i += 256;

            // The Delimiter slot starts at 1667.
            iValueLen = pbPacketStream.ValueLength(i, 256);
            m_byteDelimiter = new byte[iValueLen];
            Array.Copy(pbPacketStream, i, m_byteDelimiter, 0, iValueLen); i += 256;

            // The InterlockTxtFile slot starts at 1923.
            iValueLen = pbPacketStream.ValueLength(i, 256);
            m_byteInterlockTxtFile = new byte[iValueLen];
            Array.Copy(pbPacketStream, i, m_byteInterlockTxtFile, 0, iValueLen); i += 256;

            // Twenty init string slots run from 2179 to 7298; unlike the four slots above, this
            // call passes Encoding.ASCII to ValueLength. Each slot gets its own new array, so no
            // two entries share storage.
            for (int j = 0; j < 20; ++j)
            {
                iValueLen = pbPacketStream.ValueLength(i, 256, Encoding.ASCII);
                byte[] byteInit = new byte[iValueLen];
                Array.Copy(pbPacketStream, i, byteInit, 0, iValueLen);
                InitStrings[j] = byteInit; i += 256;
            }

            // Ten deinit string slots run from 7299 to 9858, the last byte of a full 9859-byte
            // packet.
            for (int j = 0; j < 10; ++j)
            {
                iValueLen = pbPacketStream.ValueLength(i, 256, Encoding.ASCII);
                byte[] byteDeinit = new byte[iValueLen];
                Array.Copy(pbPacketStream, i, byteDeinit, 0, iValueLen);
                DeinitStrings[j] = byteDeinit; i += 256;
            }

        }
        //-------------
        // Constructor
        //-------------
        public LaserConfigData(string pstrPathFile)
            : base()
        {
            // A null path throws on Length; an empty path or a missing file leaves the base
            // defaults in place without error. The unique id that FromFile returns is dropped
            // here, so a caller that needs it must call FromFile itself.
            if (pstrPathFile.Length > 0 && File.Exists(pstrPathFile))
            {
                FromFile(pstrPathFile);
            }
        }

        //-----------------------
        // Equal and Hash Methods
        //-----------------------
        public override bool Equals(Object obj)
        {
            // The runtime types must match exactly, so an instance of a derived class never equals
            // a LaserConfigData even when every value is the same.
            if (obj == null || GetType() != obj.GetType())
                return false;

            LaserConfigData p = (LaserConfigData)obj;

            // Scalar fields are checked one by one and the first difference returns false. Strings
            // use CompareTo, which compares under the current culture and counts 0 as a match;
            // floats use exact equality, so values that differ only in their last bit, for example
            // after a text round trip, count as different.
            if (BaudRate != p.BaudRate) { return false; }
            if (0 != Delimiter.CompareTo(p.Delimiter)) { return false; }
            if (LaserFPKHigh != p.LaserFPKHigh) { return false; }
            if (FpsPosition != p.FpsPosition) { return false; }
            if (FpsWidth != p.FpsWidth) { return false; }
            if (InitBits != p.InitBits) { return false; }
            if (InitLaser != p.InitLaser) { return false; }
            if (InitType != p.InitType) { return false; }
            if (0 != InterlockTxtFile.CompareTo(p.InterlockTxtFile)) { return false; }
            if (LaserEnableHigh != p.LaserEnableHigh) { return false; }
            if (LaserOnHigh != p.LaserOnHigh) { return false; }
            if (LaserOn2High != p.LaserOn2High) { return false; }
            if (LaserOn2Cfg != p.LaserOn2Cfg) { return false; }
            if (LaserPowerMode != p.LaserPowerMode) { return false; }
            if (LaserMOD1High != p.LaserMOD1High) { return false; }
            if (LaserMOD2High != p.LaserMOD2High) { return false; }
            if (0 != LaserName.CompareTo(p.LaserName)) { return false; }
            if (LaserPowerDelay != p.LaserPowerDelay) { return false; }
            if (LaserType != p.LaserType) { return false; }
            if (LaserPowerMap != p.LaserPowerMap) { return false; }
            if (0 != LineEnd.CompareTo(p.LineEnd)) { return false; }
            if (MaxBits != p.MaxBits) { return false; }
            if (MaxDutyCycle != p.MaxDutyCycle) { return false; }
            if (MaxFrequency != p.MaxFrequency) { return false; }
            if (MaxPulseWidth != p.MaxPulseWidth) { return false; }
            if (MaxVolts != p.MaxVolts) { return false; }
            if (MaxWatts != p.MaxWatts) { return false; }
            if (MinBits != p.MinBits) { return false; }
            if (MinDutyCycle != p.MinDutyCycle) { return false; }
            if (MinFrequency != p.MinFrequency) { return false; }
            if (MinPulseWidth != p.MinPulseWidth) { return false; }
            if (MinVolts != p.MinVolts) { return false; }
            if (MinWatts != p.MinWatts) { return false; }
            if (0 != ServerName.CompareTo(p.ServerName)) { return false; }
            if (ExtPwrCtrl != p.ExtPwrCtrl) { return false; }
            if (UseExtPwrCtrl != p.UseExtPwrCtrl) { return false; }
            if (FixedFreq != p.FixedFreq) { return false; }
            if (FixedPW != p.FixedPW) { return false; }
            if (FixedWatts != p.FixedWatts) { return false; }
            if (TickleWidth != p.TickleWidth) { return false; }
            if (TickleFrequency != p.TickleFrequency) { return false; }
            if (TickleWidth2 != p.TickleWidth2) { return false; }
            if (TickleFrequency2 != p.TickleFrequency2) { return false; }
            if (VisiblePointer != p.VisiblePointer) { return false; }
            if (WattsFlag != p.WattsFlag) { return false; }
            if (LaserTiming != p.LaserTiming) { return false; }
            if (LaserModDelay != p.LaserModDelay) { return false; }

            // The lists are walked by this object's Count and indexed into p at the same
            // positions, so both objects are expected to hold the same number of entries; byte
            // arrays are compared by content through ArrayEx.CompareTo, whose true result counts
            // as a match.
            for (int i = 0; i < InitStrings.Count; i++)
            {
                byte[] b1 = (byte[])(InitStrings[i]);
                byte[] b2 = (byte[])(p.InitStrings[i]);
                if (!Extension.ArrayEx.CompareTo(b1, b2))
                {
                    return false;
                }
            }

            for (int i = 0; i < DeinitStrings.Count; i++)
            {
                byte[] b1 = (byte[])(DeinitStrings[i]);
                byte[] b2 = (byte[])(p.DeinitStrings[i]);
                if (!Extension.ArrayEx.CompareTo(b1, b2))
                {
                    return false;
                }
            }

            // The correction table is compared entry by entry after casting each entry to int.
            for (int i = 0; i < CorrTable.Count; i++)
            {
                int iLocal1 = (int)CorrTable[i];
                int iLocal2 = (int)(p.CorrTable[i]);
                if (iLocal1 != iLocal2)
                {
                    return false;
                }
            }

            // Reached only when every compared field and list entry matched.
            return true;
        }

        /// <summary>
        /// Combines the same scalar fields that Equals checks, in the same order, followed by the
        /// same three lists. Each step is hash = 37 * hash + field hash, starting from 17; with
        /// BaudRate 9600 the first step gives 37 * 17 + 9600 = 10229, because a uint hashes to its
        /// own value when it fits in an int. The products soon exceed the int range and wrap, which
        /// C# permits in its default unchecked context.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 17;

            hash = 37 * hash + BaudRate.GetHashCode();
            hash = 37 * hash + Delimiter.GetHashCode();
            hash = 37 * hash + LaserFPKHigh.GetHashCode();
            hash = 37 * hash + FpsPosition.GetHashCode();
            hash = 37 * hash + FpsWidth.GetHashCode();
            hash = 37 * hash + InitBits.GetHashCode();
            hash = 37 * hash + InitLaser.GetHashCode();
            hash = 37 * hash + InitType.GetHashCode();
            hash = 37 * hash + InterlockTxtFile.GetHashCode();
            hash = 37 * hash + LaserEnableHigh.GetHashCode();
            hash = 37 * hash + LaserOnHigh.GetHashCode();
            hash = 37 * hash + LaserOn2High.GetHashCode();
            hash = 37 * hash + LaserOn2Cfg.GetHashCode();
            hash = 37 * hash + LaserPowerMode.GetHashCode();
            hash = 37 * hash + LaserMOD1High.GetHashCode();
            hash = 37 * hash + LaserMOD2High.GetHashCode();
            hash = 37 * hash + LaserName.GetHashCode();
            hash = 37 * hash + LaserPowerDelay.GetHashCode();
            hash = 37 * hash + LaserType.GetHashCode();
            hash = 37 * hash + LaserPowerMap.GetHashCode();
            hash = 37 * hash + LineEnd.GetHashCode();
            hash = 37 * hash + MaxBits.GetHashCode();
            hash = 37 * hash + MaxDutyCycle.GetHashCode();
            hash = 37 * hash + MaxFrequency.GetHashCode();
            hash = 37 * hash + MaxPulseWidth.GetHashCode();
            hash = 37 * hash + MaxVolts.GetHashCode();
            hash = 37 * hash + MaxWatts.GetHashCode();
            hash = 37 * hash + MinBits.GetHashCode();
            hash = 37 * hash + MinDutyCycle.GetHashCode();
            hash = 37 * hash + MinFrequency.GetHashCode();
            hash = 37 * hash + MinPulseWidth.GetHashCode();
            hash = 37 * hash + MinVolts.GetHashCode();
            hash = 37 * hash + MinWatts.GetHashCode();
            hash = 37 * hash + ServerName.GetHashCode();
            hash = 37 * hash + ExtPwrCtrl.GetHashCode();
            hash = 37 * hash + UseExtPwrCtrl.GetHashCode();
            hash = 37 * hash + FixedFreq.GetHashCode();
            hash = 37 * hash + FixedPW.GetHashCode();
            hash = 37 * hash + FixedWatts.GetHashCode();
            hash = 37 * hash + TickleWidth.GetHashCode();
            hash = 37 * hash + TickleFrequency.GetHashCode();
            hash = 37 * hash + TickleWidth2.GetHashCode();
            hash = 37 * hash + TickleFrequency2.GetHashCode();
            hash = 37 * hash + VisiblePointer.GetHashCode();
            hash = 37 * hash + WattsFlag.GetHashCode();
            hash = 37 * hash + LaserTiming.GetHashCode();
            hash = 37 * hash + LaserModDelay.GetHashCode();

            // Each byte array is hashed through its hex text from BitConverter.ToString, so the
            // bytes 0x41 and 0x0D hash as the string 41-0D; the result therefore follows the
            // array's contents, not the array reference.
            for (int i = 0; i < InitStrings.Count; i++)
            {
                byte[] b = (byte[])(InitStrings[i]);
                hash = 37 * hash + BitConverter.ToString(b).GetHashCode();
            }

            for (int i = 0; i < DeinitStrings.Count; i++)
            {
                byte[] b = (byte[])(DeinitStrings[i]);
                hash = 37 * hash + BitConverter.ToString(b).GetHashCode();
            }

            // The correction table adds one more round per entry, in index order.
            for (int i = 0; i < CorrTable.Count; i++)
            {
                int iLocal = (int)CorrTable[i];
                hash = 37 * hash + iLocal.GetHashCode();
            }

            return hash;
        }

        /// <summary>
        /// Builds the fixed-layout packet that the byte constructor reads back: the same fields in
        /// the same order, with text and string lists in zero-filled 256-byte slots. Every value is
        /// converted first so that the buffer length can be summed from the pieces. BitConverter
        /// uses the machine's native byte order, so the producer and the reader of a packet must
        /// share it.
        /// </summary>
        public byte[] ToBytes()
        {
            // GetBytes on a bool yields a single byte, 1 for true and 0 for false.
            byte[] bytFixedFreq = BitConverter.GetBytes(FixedFreq);
            byte[] bytFixedPW = BitConverter.GetBytes(FixedPW);
            byte[] bytFixedWatts = BitConverter.GetBytes(FixedWatts);                
            byte[] bytWattsFlag = BitConverter.GetBytes(WattsFlag);
            byte[] bytExtPwrCtrl = BitConverter.GetBytes(ExtPwrCtrl);
            byte[] bytUseExtPwrCtrl = BitConverter.GetBytes(UseExtPwrCtrl);
            byte[] bytVisiblePointer = BitConverter.GetBytes(VisiblePointer);   
            byte[] bytLaserEnableHigh = BitConverter.GetBytes(LaserEnableHigh);      
            byte[] bytLaserOnHigh = BitConverter.GetBytes(LaserOnHigh);     
            byte[] bytLaserOn2High = BitConverter.GetBytes(LaserOn2High);
            // LaserOn2Cfg is an int, so it adds four bytes between the two flag groups, matching
            // offsets 10 to 13 in the reader.
            byte[] bytLaserOn2Cfg = BitConverter.GetBytes(LaserOn2Cfg);
            byte[] bytLaserPowerMode = BitConverter.GetBytes(LaserPowerMode);     
            byte[] bytLaserMOD1High = BitConverter.GetBytes(LaserMOD1High);      
            byte[] bytLaserMOD2High = BitConverter.GetBytes(LaserMOD2High);
            byte[] bytLaserFPKHigh = BitConverter.GetBytes(LaserFPKHigh);       
            byte[] bytInitLaser = BitConverter.GetBytes(InitLaser);    

            byte[] bytMinPulseWidth = BitConverter.GetBytes(MinPulseWidth);
            byte[] bytMaxPulseWidth = BitConverter.GetBytes(MaxPulseWidth);
            byte[] bytMinBits = BitConverter.GetBytes(MinBits);
            byte[] bytMaxBits = BitConverter.GetBytes(MaxBits);
            byte[] bytInitBits = BitConverter.GetBytes(InitBits);
            byte[] bytFpsPosition = BitConverter.GetBytes(FpsPosition);
            byte[] bytFpsWidth = BitConverter.GetBytes(FpsWidth);
            byte[] bytLaserPowerDelay = BitConverter.GetBytes(LaserPowerDelay);
            byte[] bytTickleWidth = BitConverter.GetBytes(TickleWidth);
            
            // A float keeps TickleFrequency's fractional part and still takes four bytes, like the
            // ints around it.
            byte[] bytTickleFrequency = BitConverter.GetBytes(TickleFrequency);
            
            byte[] bytTickleWidth2 = BitConverter.GetBytes(TickleWidth2);
            byte[] bytTickleFrequency2 = BitConverter.GetBytes(TickleFrequency2);
            byte[] bytMinDutyCycle = BitConverter.GetBytes(MinDutyCycle);
            byte[] bytMaxDutyCycle = BitConverter.GetBytes(MaxDutyCycle);
            byte[] bytLaserType = BitConverter.GetBytes(LaserType);
            byte[] bytLaserPowerMap = BitConverter.GetBytes(LaserPowerMap);

            byte[] bytInitType = BitConverter.GetBytes(InitType);
            byte[] bytBaudRate = BitConverter.GetBytes(BaudRate);

            byte[] bytMinFrequency = BitConverter.GetBytes(MinFrequency);
            byte[] bytMaxFrequency = BitConverter.GetBytes(MaxFrequency);
            byte[] bytMinWatts = BitConverter.GetBytes(MinWatts);
            byte[] bytMaxWatts = BitConverter.GetBytes(MaxWatts);
            byte[] bytMinVolts = BitConverter.GetBytes(this.MinVolts);
            byte[] bytMaxVolts = BitConverter.GetBytes(MaxVolts);

            byte[] bytEnableDelay = BitConverter.GetBytes(EnableDelay);
            byte[] bytEnableTimeout = BitConverter.GetBytes(EnableTimeout);
            byte[] bytLaserTiming = BitConverter.GetBytes(LaserTiming);
            byte[] bytLaserModDelay = BitConverter.GetBytes(LaserModDelay);

            // The total is 15 flag bytes, 4 for LaserOn2Cfg, 36 for the nine ints, 4 for
            // TickleFrequency, 24 for the next six values, 1024 for the table, 8 for InitType and
            // BaudRate, 24 for six floats, 16 for four delays, 1024 for four text slots, and 5120
            // plus 2560 for the string lists: 9859 bytes.
            byte[] bytBuffer = new byte[
                bytFixedFreq.Length +
                bytFixedPW.Length +
                bytFixedWatts.Length +
                bytWattsFlag.Length +
                bytExtPwrCtrl.Length +
                bytUseExtPwrCtrl.Length +
                bytVisiblePointer.Length +
                bytLaserEnableHigh.Length +
                bytLaserOnHigh.Length +
                bytLaserOn2High.Length +
                bytLaserOn2Cfg.Length +
                bytLaserPowerMode.Length +
                bytLaserMOD1High.Length +
                bytLaserMOD2High.Length +
                bytLaserFPKHigh.Length +
                bytInitLaser.Length +
                bytMinPulseWidth.Length +
                bytMaxPulseWidth.Length +
                bytMinBits.Length +
                bytMaxBits.Length +
                bytInitBits.Length +
                bytFpsPosition.Length +
                bytFpsWidth.Length +
                bytLaserPowerDelay.Length +
                bytTickleWidth.Length +
                bytTickleFrequency.Length +
                bytTickleWidth2.Length +
                bytTickleFrequency2.Length +
                bytMinDutyCycle.Length +
                bytMaxDutyCycle.Length +
                bytLaserType.Length +
                bytLaserPowerMap.Length +
                1024 + // correction table of 256 int values each 4 bytes = 1024
                bytInitType.Length +
                bytBaudRate.Length +
                bytMinFrequency.Length +
                bytMaxFrequency.Length +
                bytMinWatts.Length +
                bytMaxWatts.Length +
                bytMinVolts.Length +
                bytMaxVolts.Length +
                bytEnableDelay.Length +
                bytEnableTimeout.Length +
                bytLaserTiming.Length +
                bytLaserModDelay.Length +
                256 + // m_byteLaserName
                256 + // m_byteLineEnd
                256 + // m_byteDelimiter
                256 + // m_byteInterlockTxtFile
                (20 * 256) + // 20 Init Strings
                (10 * 256)   // 10 Deinit Strings
            ];

            // i is the write offset and must step exactly as the reader's offset does.
            int i = 0;

            // Each copy advances i by the piece's own length, so the offsets come out as in the
            // reader: flags at 0 to 9, LaserOn2Cfg at 10, more flags at 14 to 18, then ints from
            // 19.
            Array.Copy(bytFixedFreq, 0, bytBuffer, i, bytFixedFreq.Length); i += bytFixedFreq.Length;
            Array.Copy(bytFixedPW, 0, bytBuffer, i, bytFixedPW.Length); i += bytFixedPW.Length;
            Array.Copy(bytFixedWatts, 0, bytBuffer, i, bytFixedWatts.Length); i += bytFixedWatts.Length;
            Array.Copy(bytWattsFlag, 0, bytBuffer, i, bytWattsFlag.Length); i += bytWattsFlag.Length;
            Array.Copy(bytExtPwrCtrl, 0, bytBuffer, i, bytExtPwrCtrl.Length); i += bytExtPwrCtrl.Length;
            Array.Copy(bytUseExtPwrCtrl, 0, bytBuffer, i, bytUseExtPwrCtrl.Length); i += bytUseExtPwrCtrl.Length;
            Array.Copy(bytVisiblePointer, 0, bytBuffer, i, bytVisiblePointer.Length); i += bytVisiblePointer.Length;
            Array.Copy(bytLaserEnableHigh, 0, bytBuffer, i, bytLaserEnableHigh.Length); i += bytLaserEnableHigh.Length;
            Array.Copy(bytLaserOnHigh, 0, bytBuffer, i, bytLaserOnHigh.Length); i += bytLaserOnHigh.Length;
            Array.Copy(bytLaserOn2High, 0, bytBuffer, i, bytLaserOn2High.Length); i += bytLaserOn2High.Length;
            Array.Copy(bytLaserOn2Cfg, 0, bytBuffer, i, bytLaserOn2Cfg.Length); i += bytLaserOn2Cfg.Length;
            Array.Copy(bytLaserPowerMode, 0, bytBuffer, i, bytLaserPowerMode.Length); i += bytLaserPowerMode.Length;
            Array.Copy(bytLaserMOD1High, 0, bytBuffer, i, bytLaserMOD1High.Length); i += bytLaserMOD1High.Length;
            Array.Copy(bytLaserMOD2High, 0, bytBuffer, i, bytLaserMOD2High.Length); i += bytLaserMOD2High.Length;
            Array.Copy(bytLaserFPKHigh, 0, bytBuffer, i, bytLaserFPKHigh.Length); i += bytLaserFPKHigh.Length;
            Array.Copy(bytInitLaser, 0, bytBuffer, i, bytInitLaser.Length); i += bytInitLaser.Length;
            Array.Copy(bytMinPulseWidth, 0, bytBuffer, i, bytMinPulseWidth.Length); i += bytMinPulseWidth.Length;
            Array.Copy(bytMaxPulseWidth, 0, bytBuffer, i, bytMaxPulseWidth.Length); i += bytMaxPulseWidth.Length;
            Array.Copy(bytMinBits, 0, bytBuffer, i, bytMinBits.Length); i += bytMinBits.Length;
            Array.Copy(bytMaxBits, 0, bytBuffer, i, bytMaxBits.Length); i += bytMaxBits.Length;
            Array.Copy(bytInitBits, 0, bytBuffer, i, bytInitBits.Length); i += bytInitBits.Length;
            Array.Copy(bytFpsPosition, 0, bytBuffer, i, bytFpsPosition.Length); i += bytFpsPosition.Length;
            Array.Copy(bytFpsWidth, 0, bytBuffer, i, bytFpsWidth.Length); i += bytFpsWidth.Length;
            Array.Copy(bytLaserPowerDelay, 0, bytBuffer, i, bytLaserPowerDelay.Length); i += bytLaserPowerDelay.Length;
            Array.Copy(bytTickleWidth, 0, bytBuffer, i, bytTickleWidth.Length); i += bytTickleWidth.Length;
            Array.Copy(bytTickleFrequency, 0, bytBuffer, i, bytTickleFrequency.Length); i += bytTickleFrequency.Length;
            Array.Copy(bytTickleWidth2, 0, bytBuffer, i, bytTickleWidth2.Length); i += bytTickleWidth2.Length;
            Array.Copy(bytTickleFrequency2, 0, bytBuffer, i, bytTickleFrequency2.Length); i += bytTickleFrequency2.Length;
            Array.Copy(bytMinDutyCycle, 0, bytBuffer, i, bytMinDutyCycle.Length); i += bytMinDutyCycle.Length;
            Array.Copy(bytMaxDutyCycle, 0, bytBuffer, i, bytMaxDutyCycle.Length); i += bytMaxDutyCycle.Length;
            Array.Copy(bytLaserType, 0, bytBuffer, i, bytLaserType.Length); i += bytLaserType.Length;
            Array.Copy(bytLaserPowerMap, 0, bytBuffer, i, bytLaserPowerMap.Length); i += bytLaserPowerMap.Length;

            // The loop is fixed at 256 entries starting at offset 83, so the table must hold at
            // least that many; each entry is cast to int and takes four bytes.
            for (int j = 0; j < 256; ++j)
            {
                byte[] bytTemp = BitConverter.GetBytes((int)CorrTable[j]);
                Array.Copy(bytTemp, 0, bytBuffer, i, bytTemp.Length); i += bytTemp.Length;
            }

            // Writing resumes at offset 1107 with InitType and BaudRate, then the six float limits
            // and the four unsigned delays, reaching 1155.
            Array.Copy(bytInitType, 0, bytBuffer, i, bytInitType.Length); i += bytInitType.Length;
            Array.Copy(bytBaudRate, 0, bytBuffer, i, bytBaudRate.Length); i += bytBaudRate.Length;
            Array.Copy(bytMinFrequency, 0, bytBuffer, i, bytMinFrequency.Length); i += bytMinFrequency.Length;
            Array.Copy(bytMaxFrequency, 0, bytBuffer, i, bytMaxFrequency.Length); i += bytMaxFrequency.Length;
            Array.Copy(bytMinWatts, 0, bytBuffer, i, bytMinWatts.Length); i += bytMinWatts.Length;
            Array.Copy(bytMaxWatts, 0, bytBuffer, i, bytMaxWatts.Length); i += bytMaxWatts.Length;
            Array.Copy(bytMinVolts, 0, bytBuffer, i, bytMinVolts.Length); i += bytMinVolts.Length;
            Array.Copy(bytMaxVolts, 0, bytBuffer, i, bytMaxVolts.Length); i += bytMaxVolts.Length;
            Array.Copy(bytEnableDelay, 0, bytBuffer, i, bytEnableDelay.Length); i += bytEnableDelay.Length;
            Array.Copy(bytEnableTimeout, 0, bytBuffer, i, bytEnableTimeout.Length); i += bytEnableTimeout.Length;
            Array.Copy(bytLaserTiming, 0, bytBuffer, i, bytLaserTiming.Length); i += bytLaserTiming.Length;
            Array.Copy(bytLaserModDelay, 0, bytBuffer, i, bytLaserModDelay.Length); i += bytLaserModDelay.Length;
            
            // Each text array is copied to the start of its slot, and i then jumps the full 256
            // bytes; the bytes after the text keep the zeros the new buffer was created with, so a
            // 7-byte name leaves 249 zero bytes behind it.
            Array.Copy(m_byteLaserName, 0, bytBuffer, i, m_byteLaserName.Length); i += 256;
            Array.Copy(m_byteLineEnd, 0, bytBuffer, i, m_byteLineEnd.Length); i += 256;
            Array.Copy(m_byteDelimiter, 0, bytBuffer, i, m_byteDelimiter.Length); i += 256;
            Array.Copy(m_byteInterlockTxtFile, 0, bytBuffer, i, m_byteInterlockTxtFile.Length); i += 256;

            // The twenty init string arrays fill slots from offset 2179, each followed by zero
            // padding up to 256 bytes.
            for (int j = 0; j < 20; ++j)
            {
                byte[] bytInitByte = (byte[])(InitStrings[j]);
                Array.Copy(bytInitByte, 0, bytBuffer, i, bytInitByte.Length); i += 256;
            }

            // The ten deinit string arrays fill the last 2560 bytes, from 7299 to 9858.
            for (int j = 0; j < 10; ++j)
            {
                byte[] bytDeinitByte = (byte[])(DeinitStrings[j]);
                Array.Copy(bytDeinitByte, 0, bytBuffer, i, bytDeinitByte.Length); i += 256;
            }
            
            // Each call returns a newly allocated buffer.
            return bytBuffer;
        }

        /// <summary>
        /// XmlHelper builds the whole string with no extra indent; both string forms pass false as
        /// its third argument.
        /// </summary>
        public string ToXML()
        {
            return XmlHelper.ToXML(this, 0, false);
        }

        /// <summary>
        /// Same as ToXML() but with puiTabIndent handed to XmlHelper as the starting indent.
        /// </summary>
        public string ToXML(uint puiTabIndent)
        {
            return XmlHelper.ToXML(this, puiTabIndent, false);
        }

        /// <summary>
        /// The opening and closing parts come from XmlHelper so that callers can wrap several
        /// objects in one string.
        /// </summary>
        public string ToXMLHeader()
        {
            return XmlHelper.ToXMLHeader(this);
        }

        public string ToXMLFooter()
        {
            return XmlHelper.ToXMLFooter(this);
        }

        /// <summary>
        /// Writes one child element per setting inside an element that ToXMLHeader opens and
        /// ToXMLFooter closes. The element names are short tags that differ from the property
        /// names, so WattsFlag becomes WattsUnits and VisiblePointer becomes VisPtr, and booleans
        /// appear as True or False from bool.ToString.
        /// </summary>
        public void ToXML(XmlTextWriter poWrite, uint puiTabIndent)
        {
            // Each element is preceded by CR LF, the caller's indent and one tab, so the children
            // sit one level deeper than the enclosing element.
            String strHdrIndent = XmlHelper.Indent(puiTabIndent);
            poWrite.WriteWhitespace("\r\n" + strHdrIndent + "\t");
            poWrite.WriteElementString("FixedFreq", FixedFreq.ToString());
            poWrite.WriteWhitespace("\r\n" + strHdrIndent + "\t");
            poWrite.WriteElementString("FixedPW", FixedPW.ToString());
            poWrite.WriteWhitespace("\r\n" + strHdrIndent + "\t");
            poWrite.WriteElementString("FixedWatts", FixedWatts.ToString());
            poWrite.WriteWhitespace("\r\n" + strHdrIndent + "\t");
            poWrite.WriteElementString("WattsUnits", WattsFlag.ToString());
            poWrite.WriteWhitespace("\r\n" + strHdrIndent + "\t");
            poWrite.WriteElementString("ExtPwrCtrl", ExtPwrCtrl.ToString());
            poWrite.WriteWhitespace("\r\n" + strHdrIndent + "\t");
            poWrite.WriteElementString("UseExtPwrCtrl", UseExtPwrCtrl.ToString());
            poWrite.WriteWhitespace("\r\n" + strHdrIndent + "\t");
            poWrite.WriteElementString("VisPtr", VisiblePointer.ToString());
            poWrite.WriteWhitespace("\r\n" + strHdrIndent + "\t");
            poWrite.WriteElementString("LENAHigh", LaserEnableHigh.ToString());
            poWrite.WriteWhitespace("\r\n" + strHdrIndent + "\t");
            poWrite.WriteElementString("LONHigh", LaserOnHigh.ToString());
            poWrite.WriteWhitespace("\r\n" + strHdrIndent + "\t");
            poWrite.WriteElementString("LON2High", LaserOn2High.ToString());
            poWrite.WriteWhitespace("\r\n" + strHdrIndent + "\t");
            poWrite.WriteElementString("LON2Cfg", LaserOn2Cfg.ToString());
            poWrite.WriteWhitespace("\r\n" + strHdrIndent + "\t");

            // LaserPowerMode is written as text, 7bit for true and 8bit for false, the same sense
            // as the laserpower7bits key in the INI file.
            if (LaserPowerMode)
            {
                poWrite.WriteElementString("LsrPwrMode", "7bit");
            }
            else
            {
                poWrite.WriteElementString("LsrPwrMode", "8bit");
            }

            poWrite.WriteWhitespace("\r\n" + strHdrIndent + "\t");
            poWrite.WriteElementString("LMOD1High", LaserMOD1High.ToString());
            poWrite.WriteWhitespace("\r\n" + strHdrIndent + "\t");
            poWrite.WriteElementString("LMOD2High", LaserMOD2High.ToString());
            poWrite.WriteWhitespace("\r\n" + strHdrIndent + "\t");
            poWrite.WriteElementString("LFPKHigh", LaserFPKHigh.ToString());
            poWrite.WriteWhitespace("\r\n" + strHdrIndent + "\t");
            poWrite.WriteElementString("InitLaser", InitLaser.ToString());
            poWrite.WriteWhitespace("\r\n" + strHdrIndent + "\t");
            // Each pair of limits goes out as one element with min and max attributes instead of
            // two separate elements; Duty, Freq, Watts and Volts below follow the same pattern.
            poWrite.WriteStartElement("Pulse");
            poWrite.WriteAttributeString("min", MinPulseWidth.ToString());
            poWrite.WriteAttributeString("max", MaxPulseWidth.ToString());
            poWrite.WriteEndElement();
            poWrite.WriteWhitespace("\r\n" + strHdrIndent + "\t");
            poWrite.WriteStartElement("Bits");
            poWrite.WriteAttributeString("min", MinBits.ToString());
            poWrite.WriteAttributeString("max", MaxBits.ToString());
            poWrite.WriteEndElement();
            poWrite.WriteWhitespace("\r\n" + strHdrIndent + "\t");
            poWrite.WriteElementString("InitBits", InitBits.ToString());
            poWrite.WriteWhitespace("\r\n" + strHdrIndent + "\t");
            poWrite.WriteElementString("FpsPos", FpsPosition.ToString());
            poWrite.WriteWhitespace("\r\n" + strHdrIndent + "\t");
            poWrite.WriteElementString("FpsWidth", FpsWidth.ToString());
            poWrite.WriteWhitespace("\r\n" + strHdrIndent + "\t");
            poWrite.WriteElementString("LsrPwrDly", LaserPowerDelay.ToString());
            poWrite.WriteWhitespace("\r\n" + strHdrIndent + "\t");
            poWrite.WriteElementString("TickleWidth1", TickleWidth.ToString());
            poWrite.WriteWhitespace("\r\n" + strHdrIndent + "\t");
            // Floats are formatted with the fixed en-US culture, so the decimal mark is always a
            // dot; 2.5 stays 2.5 even where the current culture would print 2,5. Ints use plain
            // ToString.
            poWrite.WriteElementString("TickleFreq1", TickleFrequency.ToString(usCulture));
            poWrite.WriteWhitespace("\r\n" + strHdrIndent + "\t");
            poWrite.WriteElementString("TickleWidth2", TickleWidth2.ToString());
            poWrite.WriteWhitespace("\r\n" + strHdrIndent + "\t");
            poWrite.WriteElementString("TickleFreq2", TickleFrequency2.ToString(usCulture));
            poWrite.WriteWhitespace("\r\n" + strHdrIndent + "\t");
            poWrite.WriteStartElement("Duty");
            poWrite.WriteAttributeString("min", MinDutyCycle.ToString());
            poWrite.WriteAttributeString("max", MaxDutyCycle.ToString());
            poWrite.WriteEndElement();
            poWrite.WriteWhitespace("\r\n" + strHdrIndent + "\t");
            poWrite.WriteElementString("LsrType", LaserType.ToString());
            poWrite.WriteWhitespace("\r\n" + strHdrIndent + "\t");
            poWrite.WriteElementString("LsrPowerMap", LaserPowerMap.ToString());
            poWrite.WriteWhitespace("\r\n" + strHdrIndent + "\t");
            poWrite.WriteElementString("InitType", InitType.ToString());
            poWrite.WriteWhitespace("\r\n" + strHdrIndent + "\t");
            poWrite.WriteElementString("BaudRate", BaudRate.ToString());
            poWrite.WriteWhitespace("\r\n" + strHdrIndent + "\t");
            poWrite.WriteStartElement("Freq");
            poWrite.WriteAttributeString("min", MinFrequency.ToString(usCulture));
            poWrite.WriteAttributeString("max", MaxFrequency.ToString(usCulture));
            poWrite.WriteEndElement();
            poWrite.WriteWhitespace("\r\n" + strHdrIndent + "\t");
            poWrite.WriteStartElement("Watts");
            poWrite.WriteAttributeString("min", MinWatts.ToString(usCulture));
            poWrite.WriteAttributeString("max", MaxWatts.ToString(usCulture));
            poWrite.WriteEndElement();
            poWrite.WriteWhitespace("\r\n" + strHdrIndent + "\t");
            poWrite.WriteStartElement("Volts");
            poWrite.WriteAttributeString("min", MinVolts.ToString(usCulture));
            poWrite.WriteAttributeString("max", MaxVolts.ToString(usCulture));
            poWrite.WriteEndElement();
            poWrite.WriteWhitespace("\r\n" + strHdrIndent + "\t");
            poWrite.WriteElementString("LsrEnaDly", EnableDelay.ToString());
            poWrite.WriteWhitespace("\r\n" + strHdrIndent + "\t");
            poWrite.WriteElementString("LsrEnaTmo", EnableTimeout.ToString());
            poWrite.WriteWhitespace("\r\n" + strHdrIndent + "\t");
            poWrite.WriteElementString("LsrTiming", LaserTiming.ToString());
            poWrite.WriteWhitespace("\r\n" + strHdrIndent + "\t");
            poWrite.WriteElementString("LsrModDly", LaserModDelay.ToString());
            poWrite.WriteWhitespace("\r\n" + strHdrIndent + "\t");
            // The four text settings are written as plain element content; the writer escapes
            // markup characters such as < and &.
            poWrite.WriteElementString("LsrName", LaserName);
            poWrite.WriteWhitespace("\r\n" + strHdrIndent + "\t");
            poWrite.WriteElementString("InitStrEOL", LineEnd);
            poWrite.WriteWhitespace("\r\n" + strHdrIndent + "\t");
            poWrite.WriteElementString("InitStrDelim", Delimiter);
            poWrite.WriteWhitespace("\r\n" + strHdrIndent + "\t");
            poWrite.WriteElementString("Interlock", InterlockTxtFile);
            poWrite.WriteWhitespace("\r\n" + strHdrIndent + "\t");

            // A wrapper element for a list is written only when the list has entries. Each item is
            // decoded as ASCII up to the length ValueLength reports, and only those bytes become
            // the element's text.
            if (0 < InitStrings.Count)
            {
                poWrite.WriteStartElement(null, "InitStrings", null);
                poWrite.WriteWhitespace("\r\n" + strHdrIndent + "\t");
                foreach (byte[] bytName in InitStrings)  // Loop through List with foreach
                {
                    poWrite.WriteWhitespace("\t");
                    poWrite.WriteElementString("InitString", System.Text.Encoding.ASCII.GetString(bytName, 0, bytName.ValueLength(0, bytName.Length, Encoding.ASCII)));
                    poWrite.WriteWhitespace("\r\n" + strHdrIndent + "\t");
                }
                poWrite.WriteEndElement();
                poWrite.WriteWhitespace("\r\n" + strHdrIndent + "\t");
            }

            if (0 < DeinitStrings.Count)
            {
                poWrite.WriteStartElement(null, "DeinitStrings", null);
                poWrite.WriteWhitespace("\r\n" + strHdrIndent + "\t");
                foreach (byte[] bytName in DeinitStrings)  // Loop through List with foreach
                {
                    poWrite.WriteWhitespace("\t");
                    poWrite.WriteElementString("DeinitString", System.Text.Encoding.ASCII.GetString(bytName, 0, bytName.ValueLength(0, bytName.Length, Encoding.ASCII)));
                    poWrite.WriteWhitespace("\r\n" + strHdrIndent + "\t");
                }
                poWrite.WriteEndElement();
                poWrite.WriteWhitespace("\r\n" + strHdrIndent + "\t");
            }
             
            // Each correction value becomes its own Entry element, in index order.
            if (0 < CorrTable.Count)
            {
                poWrite.WriteStartElement(null, "CorrTable", null);
                poWrite.WriteWhitespace("\r\n" + strHdrIndent + "\t");
                foreach (int iEntry in CorrTable)  // Loop through List with foreach
                {
                    poWrite.WriteWhitespace("\t");
                    poWrite.WriteElementString("Entry", iEntry.ToString());
                    poWrite.WriteWhitespace("\r\n" + strHdrIndent + "\t");
                }
                poWrite.WriteEndElement();
                // The last whitespace has no extra tab, so the closing tag that follows lines up
                // with the opening one.
                poWrite.WriteWhitespace("\r\n" + strHdrIndent);
            }
        }

        /// <summary>
        /// The enclosing element is opened with the Type and Version values that the base class
        /// provides.
        /// </summary>
        public void ToXMLHeader(XmlTextWriter poWrite)
        {
            XmlHelper.ToXMLHeader(poWrite, Type, Version);
        }

        /// <summary>
        /// Closes the element that ToXMLHeader opened.
        /// </summary>
        public void ToXMLFooter(XmlTextWriter poWrite)
        {
            XmlHelper.ToXMLFooter(poWrite);
        }

        // Given a value within the min to max range, determine the
        // mapping for this type of laser
        public float CalcLogicalPower(float pfDevicePower)
        {
            // if Watts value is a fixed value or used to tag the
            // powers valures.
            float fRetVal;
            // Maps a power setting to a bit level between MinBits and MaxBits. With WattsFlag set,
            // the input is taken as watts and scaled by MaxWatts; otherwise it is a percent and is
            // scaled by 0.01. For example, MaxWatts 50, MinBits 0, MaxBits 255 and an input of 25
            // watts give 0.5 * 255 + 0 = 127.5.
            if (WattsFlag)
            {
                float fTemp = pfDevicePower / MaxWatts;

                // When MaxBits is below MinBits the scale runs downward: MinBits 255, MaxBits 0
                // and the same 25 watts give 255 - 0.5 * 255 = 127.5. When MinBits equals MaxBits
                // this branch returns MinBits for any input.
                if (MaxBits > MinBits)
                {
                    fRetVal = fTemp * (MaxBits - MinBits) + MinBits;
                }
                else
                {
                    fRetVal = MinBits - (fTemp * (MinBits - MaxBits));
                }
            }
            else
            {
                if (MaxBits > MinBits)
                {
                    // Percent example: MinBits 10, MaxBits 210 and 40 percent give 0.4 * 200 + 10
                    // = 90.
                    fRetVal = (float)((pfDevicePower * 0.01) * (MaxBits - MinBits) + MinBits);
                }
                else
                {
                    fRetVal = (float)(MinBits - (pfDevicePower * 0.01) * (MinBits - MaxBits));
                }
            }

            // The result is clamped to 0 through 255, the range of one byte, so 120 percent on a 0
            // to 255 scale yields 255 instead of 306.
            fRetVal = Math.Min(fRetVal, 255);
            return Math.Max(fRetVal, 0.0f);
        }

        /// <summary>
        /// Inverse of CalcLogicalPower: turns a bit level, passed in pfDevicePower, back into watts
        /// or percent. A level outside the span between MinBits and MaxBits is replaced by MinBits,
        /// so it maps to 0 rather than extrapolating. With WattsFlag set, bits 0 to 255 and
        /// MaxWatts 50, a level of 127.5 gives 0.5 * 50 = 25, while 300 is out of range and gives
        /// 0.
        /// </summary>
        public float CalcDevicePower(float pfDevicePower)
        {
            float fRetVal;
            if (WattsFlag)
            {
                if (MaxBits > MinBits)
                {
                    if (pfDevicePower > MaxBits || pfDevicePower < MinBits)
                        pfDevicePower = MinBits;
                    float fTemp = (pfDevicePower - MinBits) / (MaxBits - MinBits);
                    fRetVal = fTemp * this.MaxWatts;
                }
                else
                {
                    // On a downward scale the valid span runs from MaxBits up to MinBits: with
                    // MinBits 255 and MaxBits 0, a level of 63.75 gives (255 - 63.75) / 255 = 0.75
                    // of MaxWatts.
                    if (pfDevicePower < MaxBits || pfDevicePower > MinBits)
                        pfDevicePower = MinBits;
                    float fTemp = (MinBits - pfDevicePower) / (MinBits - MaxBits);
                    fRetVal = fTemp * this.MaxWatts;
                }
            }
            else
            {
                if (MaxBits > MinBits)
                {
                    if (pfDevicePower > MaxBits || pfDevicePower < MinBits)
                        pfDevicePower = MinBits;
                    // Percent example: bits 10 to 210 and a level of 90 give (80 * 100) / 200 =
                    // 40.
                    fRetVal = ((pfDevicePower - MinBits) * 100.0f) / (MaxBits - MinBits);
                }
                else
                {
                    if (pfDevicePower < MaxBits || pfDevicePower > MinBits)
                        pfDevicePower = MinBits;
                    fRetVal = ((MinBits - pfDevicePower) * 100.0f) / (MinBits - MaxBits);
                }
            }

            // Only percent results are capped at 100, while watts results are not capped from
            // above; both are floored at 0.
            if (!WattsFlag)
                fRetVal = Math.Min(fRetVal, 100);

            return Math.Max(fRetVal, 0.0f);
        }

        // Find a laser configuration file to use within the directories.
        // We do this by checking our suggested name first, then if not found
        // we search the directory for a match to the lasername.
        public static string FindLaserFile(String pstrDisplayName, String pstrPath, String pstrSuggestedFile)
        {
            // Returns the bare file name of a file in pstrPath whose [LASER] name entry matches
            // pstrDisplayName. It returns an empty string when nothing matches or when either the
            // display name or the path is empty; a null argument throws on Length. The suggested
            // file is tried first, so a correct suggestion avoids scanning the directory.
            if (pstrDisplayName.Length == 0 || pstrPath.Length == 0)
                return "";

            // Check whether the suggested file name actually matches the laser name
            if (pstrSuggestedFile.Length > 0)
            {
                // The directory is joined to the suggested name only for the lookup; on a match
                // the name is returned as given, not the joined path.
                string strTemp = Path.Combine(pstrPath, pstrSuggestedFile);
                if (File.Exists(strTemp))
                {
                    IniFile iniLaserCfg = new IniFile(strTemp);
                    string strLocalName = iniLaserCfg.ReadString("LASER", "name", "");
                    // CompareTo is culture-sensitive and returns 0 for a match; a file without the
                    // key reads as an empty name.
                    if (0 == strLocalName.CompareTo(pstrDisplayName))
                    {
                        return pstrSuggestedFile;
                    }
                }
            }

            // The scan covers every file in the directory, not only .cfg files, in the order
            // Directory.GetFiles returns them, which the framework does not guarantee. The first
            // match wins, so when two files carry the same name, either one may be returned.
            string[] strLaserFiles = Directory.GetFiles(pstrPath);
            if (0 >= strLaserFiles.Length)
                return "";

            // Locate the first file with the desired lasername in the laser cfg file 
            foreach (String strFileName in strLaserFiles)  // Loop through List with foreach
            {
                // The suggested file, if it exists but did not match, is read again during this
                // scan.
                IniFile iniLaserCfg = new IniFile(strFileName);
                string strLocalName = iniLaserCfg.ReadString("LASER", "name", "");

                if (0 == strLocalName.CompareTo(pstrDisplayName))
                {
                    return Path.GetFileName(strFileName);
                }
            }

            return "";
        }

        // Find the next avaliable laser configuration file
        public static string NextLaserFile(String pstrPath)
        {
            // Proposes laserNN.cfg with a number one above the highest already used in pstrPath;
            // with no laser*.cfg file there, numbering starts at laser00.cfg.
            String[] strLaserFiles = Directory.GetFiles(pstrPath, "laser*.cfg");
            if (0 >= strLaserFiles.Length)
            {
                return "laser00.cfg";
            }

            int iLargest = 0;

            String strFile;
            foreach (String strFileName in strLaserFiles)  // Loop through List with foreach
            {
                try
                {
                    strFile = Path.GetFileNameWithoutExtension(strFileName);

                    // The text after the laser prefix must parse as an int. A name such as
                    // laserA.cfg makes Convert throw, and the empty catch skips it; a negative
                    // number never pulls iLargest below 0.
                    int iNumber = Convert.ToInt32(strFile.Substring("laser".Length));
                    iLargest = Math.Max(iNumber, iLargest);
                }
                catch (Exception)
                {
                }
            }

            // Example: laser00.cfg and laser07.cfg give 8 and laser08.cfg, and laser09.cfg gives
            // laser10.cfg. If matching files exist but none of them parses, the result is
            // laser01.cfg, not laser00.cfg.
            ++iLargest;
            // Only numbers below 10 get a leading zero, so 100 and above are written in full, as
            // in laser100.cfg.
            String strNum = (iLargest < 10 ? "laser0{0}.cfg" : "laser{0}.cfg");
            return String.Format(strNum, iLargest);
        }

        // Read the laserconfigdata from the file
        public String FromFile(string pstrFileName)
        {
            
            // Reads the settings from the INI file through the Windows profile calls in IniFile
            // and returns the [LEC] id, or an empty string. Each call passes the field's current
            // value as the default, so a missing key leaves that field as it was, and the file
            // need not contain every key. The shared buffer holds MAX_PATH, 260 characters, so a
            // longer value comes back cut short.
            const int MAX_PATH = 260;
            StringBuilder strTemp = new StringBuilder(MAX_PATH);

            String strUniqueId = "";
            // GetPrivateProfileString returns the number of characters copied, so 0 means the
            // value is empty or missing with an empty default; those cases keep the previous
            // value.
            int iRetVal = IniFile.GetPrivateProfileString("LEC", "id", "", strTemp, MAX_PATH, pstrFileName);
            if (0 != iRetVal)
            {
                strUniqueId = strTemp.ToString();
            }


            // The default is the current LaserName, so a missing key copies that same text back
            // and the name is unchanged.
            iRetVal = IniFile.GetPrivateProfileString("LASER", "name", LaserName, strTemp, MAX_PATH, pstrFileName);
            if (0 != iRetVal)
            {
                LaserName = strTemp.ToString();
            }

            // ToFile with an id stores the name as name (id), and this step strips that suffix.
            // With id X7 and a stored name of Laser A (X7), IndexOf gives 9, Substring(0, 8) keeps
            // Laser A followed by a space, and Trim leaves Laser A. The -1 also drops the opening
            // parenthesis before the id.
            if (strUniqueId.Length > 0)
            {
                int iIdx = LaserName.IndexOf(strUniqueId);
                if (-1 != iIdx)
                {
                    LaserName = LaserName.Substring(0, iIdx-1).Trim();
                }
            }


            // GetPrivateProfileInt returns the default when the key is missing, and it reads a
            // value that does not start with digits as 0.
            LaserType = IniFile.GetPrivateProfileInt("LASER", "type", LaserType, pstrFileName);
            LaserPowerMap = IniFile.GetPrivateProfileInt("CONFIG", "laserpowermap", LaserPowerMap, pstrFileName);

            // Floats come back as text and are parsed with en-US, as ToFile writes them. Text that
            // is not a number makes Convert.ToSingle throw FormatException, which ends the load
            // with the earlier fields already changed.
            iRetVal = IniFile.GetPrivateProfileString("CONFIG", "minfrequency", MinFrequency.ToString(usCulture), strTemp, MAX_PATH, pstrFileName);
            if (0 != iRetVal)
            {
                MinFrequency = Convert.ToSingle(strTemp.ToString(), usCulture);
            }

            iRetVal = IniFile.GetPrivateProfileString("CONFIG", "maxfrequency", MaxFrequency.ToString(usCulture), strTemp, MAX_PATH, pstrFileName);
            if (0 != iRetVal)
            {
                MaxFrequency = Convert.ToSingle(strTemp.ToString(), usCulture);
            }

            iRetVal = IniFile.GetPrivateProfileString("CONFIG", "minwatts", MinWatts.ToString(usCulture), strTemp, MAX_PATH, pstrFileName);
            if (0 != iRetVal)
            {
                MinWatts = Convert.ToSingle(strTemp.ToString(), usCulture);
            }

            iRetVal = IniFile.GetPrivateProfileString("CONFIG", "maxwatts", MaxWatts.ToString(usCulture), strTemp, MAX_PATH, pstrFileName);
            if (0 != iRetVal)
            {
                MaxWatts = Convert.ToSingle(strTemp.ToString(), usCulture);
            }

            // Pulse width and bit limits are plain integer keys; CalcLogicalPower and
            // CalcDevicePower depend on MinBits, MaxBits and MaxWatts as loaded here.
            MinPulseWidth = IniFile.GetPrivateProfileInt("CONFIG", "minpulsewidth", MinPulseWidth, pstrFileName);
            MaxPulseWidth = IniFile.GetPrivateProfileInt("CONFIG", "maxpulsewidth", MaxPulseWidth, pstrFileName);

            MinBits = IniFile.GetPrivateProfileInt("CONFIG", "minbits", MinBits, pstrFileName);
            MaxBits = IniFile.GetPrivateProfileInt("CONFIG", "maxbits", MaxBits, pstrFileName);
            this.InitBits = IniFile.GetPrivateProfileInt("CONFIG", "initbits", InitBits, pstrFileName);

            iRetVal = IniFile.GetPrivateProfileString("CONFIG", "minvolts", MinVolts.ToString(usCulture), strTemp, MAX_PATH, pstrFileName);
            if (0 != iRetVal)
            {
                MinVolts = Convert.ToSingle(strTemp.ToString(), usCulture);
            }

            iRetVal = IniFile.GetPrivateProfileString("CONFIG", "maxvolts", MaxVolts.ToString(usCulture), strTemp, MAX_PATH, pstrFileName);
            if (0 != iRetVal)
            {
                MaxVolts = Convert.ToSingle(strTemp.ToString(), usCulture);
            }

            // The unsigned fields go through the int-typed profile call, with their current value
            // cast to int as the default, and the result is cast back to uint.
            EnableDelay = (uint)IniFile.GetPrivateProfileInt("CONFIG", "enabledelay", (int)EnableDelay, pstrFileName);
            EnableTimeout = (uint)IniFile.GetPrivateProfileInt("CONFIG", "enabletimeout", (int)EnableTimeout, pstrFileName);
            LaserTiming = (uint)(IniFile.GetPrivateProfileInt("CONFIG", "timing", (int)LaserTiming, pstrFileName));
            LaserModDelay = (uint)(IniFile.GetPrivateProfileInt("CONFIG", "lasermoddelay", (int)LaserModDelay, pstrFileName));

            // Flags are stored as integers: the default is 1 or 0 from the current flag, and any
            // nonzero result turns the flag on. The key names differ from the property names, so
            // knobpower feeds ExtPwrCtrl and extpwrctrl feeds UseExtPwrCtrl.
            ExtPwrCtrl = 0 != IniFile.GetPrivateProfileInt("CONFIG", "knobpower", ExtPwrCtrl ? 1 : 0, pstrFileName);
            UseExtPwrCtrl = 0 != IniFile.GetPrivateProfileInt("CONFIG", "extpwrctrl", UseExtPwrCtrl ? 1 : 0, pstrFileName);
            VisiblePointer = 0 != IniFile.GetPrivateProfileInt("CONFIG", "visiblepointer", VisiblePointer ? 1 : 0, pstrFileName);

            FpsPosition = IniFile.GetPrivateProfileInt("CONFIG", "fpspos", FpsPosition, pstrFileName);
            FpsWidth = IniFile.GetPrivateProfileInt("CONFIG", "fps", FpsWidth, pstrFileName);
            TickleWidth = IniFile.GetPrivateProfileInt("CONFIG", "ticklewidth", this.TickleWidth, pstrFileName);

            iRetVal = IniFile.GetPrivateProfileString("CONFIG", "ticklefrequency", TickleFrequency.ToString(usCulture), strTemp, MAX_PATH, pstrFileName);
            if (0 != iRetVal)
            {
                TickleFrequency = Convert.ToSingle(strTemp.ToString(), usCulture);
            }

            TickleWidth2 = IniFile.GetPrivateProfileInt("CONFIG", "ticklewidth2", TickleWidth2, pstrFileName);
            iRetVal = IniFile.GetPrivateProfileString("CONFIG", "ticklefrequency2", TickleFrequency2.ToString(usCulture), strTemp, MAX_PATH, pstrFileName);
            if (0 != iRetVal)
            {
                TickleFrequency2 = Convert.ToSingle(strTemp.ToString(), usCulture);
            }

            
            MinDutyCycle = IniFile.GetPrivateProfileInt("CONFIG", "mindutycycle", MinDutyCycle, pstrFileName);
            MaxDutyCycle = IniFile.GetPrivateProfileInt("CONFIG", "maxdutycycle", MaxDutyCycle, pstrFileName);
            LaserPowerDelay = IniFile.GetPrivateProfileInt("CONFIG", "laserdelay", LaserPowerDelay, pstrFileName);

            // Under DISPLAY, showfrequency and showpulsewidth feed FixedFreq and FixedPW.
            FixedFreq = 0 != IniFile.GetPrivateProfileInt("DISPLAY", "showfrequency", FixedFreq ? 1 : 0, pstrFileName);
            FixedPW = 0 != IniFile.GetPrivateProfileInt("DISPLAY", "showpulsewidth", FixedPW ? 1 : 0, pstrFileName);

            // A value of % selects percent mode; any other text, including an empty value, sets
            // WattsFlag. The return count is not checked here, because the buffer holds either the
            // file's value or the default, and the default is built from WattsFlag so that a
            // missing key keeps the current mode.
            iRetVal = IniFile.GetPrivateProfileString("DISPLAY", "laserpowerunits", WattsFlag ? "" : "%", strTemp, MAX_PATH, pstrFileName);
            WattsFlag = !(0 == strTemp.ToString().CompareTo("%"));

            LaserEnableHigh = 0 != IniFile.GetPrivateProfileInt("CONFIG", "laserenableactivehigh", LaserEnableHigh ? 1 : 0, pstrFileName);
            LaserOnHigh = 0 != IniFile.GetPrivateProfileInt("CONFIG", "lasergateactivehigh", LaserOnHigh ? 1 : 0, pstrFileName);
            LaserOn2High = 0 != IniFile.GetPrivateProfileInt("CONFIG", "lasergate2activehigh", LaserOn2High ? 1 : 0, pstrFileName);
            LaserOn2Cfg = IniFile.GetPrivateProfileInt("CONFIG", "lasergate2config", this.LaserOn2Cfg, pstrFileName);
            LaserPowerMode = 0 != IniFile.GetPrivateProfileInt("CONFIG", "laserpower7bits", LaserPowerMode ? 1 : 0, pstrFileName);
            LaserFPKHigh = 0 != IniFile.GetPrivateProfileInt("CONFIG", "laserfpkactivehigh", LaserFPKHigh ? 1 : 0, pstrFileName);
            LaserMOD1High = 0 != IniFile.GetPrivateProfileInt("CONFIG", "lasermodactivehigh", LaserMOD1High ? 1 : 0, pstrFileName);
            InitLaser = 0 != IniFile.GetPrivateProfileInt("CONFIG", "initlaser", InitLaser ? 1 : 0, pstrFileName);
            InitType = IniFile.GetPrivateProfileInt("CONFIG", "inittype", InitType, pstrFileName);

            // LineEnd and Delimiter are read as text and keep their previous value when the entry
            // is empty or missing.
            iRetVal = IniFile.GetPrivateProfileString("INTERLOCKS", "endofline", LineEnd, strTemp, MAX_PATH, pstrFileName);
            if (0 != iRetVal)
            {
                LineEnd = strTemp.ToString();
            }

            iRetVal = IniFile.GetPrivateProfileString("INTERLOCKS", "delimiter", Delimiter, strTemp, MAX_PATH, pstrFileName);
            if (0 != iRetVal)
            {
                Delimiter = strTemp.ToString();
            }


            // BaudRate uses the same int round trip as the other unsigned fields.
            BaudRate = (uint)IniFile.GetPrivateProfileInt("INTERLOCKS", "baudrate", (int)BaudRate, pstrFileName);

            // Only the first init string and the first deinit string live in the file, one key
            // each; the other list entries are not read here. The current first entry, decoded as
            // ASCII, serves as the default.
            String strInitString = Encoding.ASCII.GetString((byte[])InitStrings[0]);
            iRetVal = IniFile.GetPrivateProfileString("INTERLOCKS", "initstring", ((strInitString == null) ? "" : strInitString), strTemp, MAX_PATH, pstrFileName);
            if (0 != iRetVal)
            {
                // The new value is stored as ASCII bytes, so any character outside ASCII becomes a
                // question mark.
                InitStrings[0] = Encoding.ASCII.GetBytes(strTemp.ToString());
            }

            strInitString = Encoding.ASCII.GetString((byte[])DeinitStrings[0]);
            iRetVal = IniFile.GetPrivateProfileString("INTERLOCKS", "deinitstring", ((strInitString == null) ? "" : strInitString), strTemp, MAX_PATH, pstrFileName);
            if (0 != iRetVal)
            {
                DeinitStrings[0] = Encoding.ASCII.GetBytes(strTemp.ToString());
            }

            iRetVal = IniFile.GetPrivateProfileString("INTERLOCKS", "file", InterlockTxtFile, strTemp, MAX_PATH, pstrFileName);
            if (0 != iRetVal)
            {
                InterlockTxtFile = strTemp.ToString();
            }


            // IniFile.ReadSection returns the CORRECTION section's strings, and they fill the
            // table from index 0 in the order returned. A shorter section leaves the later entries
            // as they were, and a non-numeric entry makes Convert.ToInt32 throw.
            IniFile init = new IniFile(pstrFileName);
            StringCollection keyValues = init.ReadSection("CORRECTION");

            int i = 0;
            foreach (String strValue in keyValues)
            {
                CorrTable[i] = Convert.ToInt32(strValue);
                ++i;
            }

            // The id is handed back so that the caller can pass it to ToFile(string, string) when
            // saving, which puts back the name suffix stripped above.
            return strUniqueId;
        }
    
        /// <summary>
        /// Saves with an id: the id goes to [LEC] first, then ToFile(string) writes every setting
        /// including the bare LaserName, and only after that is the name rewritten as name (id).
        /// That last write must follow the plain save, or the plain save would overwrite it. An
        /// empty id skips both id steps and leaves any id already in the file untouched.
        /// </summary>
        public void ToFile(string pstrFileName, String pstrUniqueId)
        {
            if (0 < pstrUniqueId.Length)
            {
                IniFile.WritePrivateProfileString("LEC", "id", pstrUniqueId, pstrFileName);
            }

            this.ToFile(pstrFileName);

            // A name that already contains the id is not decorated again, so Laser A (X7) saved
            // with id X7 stays as it is, while Laser A with id X7 becomes Laser A (X7).
            if (0 < pstrUniqueId.Length && -1 == LaserName.IndexOf(pstrUniqueId))
            {
                IniFile.WritePrivateProfileString("LASER", "name", LaserName + " (" + pstrUniqueId + ")", pstrFileName);
            }
        }

        public void ToFile(string pstrFileName)
        {
            IniFile.WritePrivateProfileString("HEADER", "Company", "Copyright © 2008 CalriNo Inc.", pstrFileName);
            IniFile.WritePrivateProfileString("HEADER", "Title", "Laser Configuration File", pstrFileName);
            IniFile.WritePrivateProfileString("HEADER", "Modified", DateTime.Now.ToShortDateString(), pstrFileName);
            IniFile.WritePrivateProfileString("LASER", "name", LaserName, pstrFileName);
            IniFile.WritePrivateProfileString("LASER", "type", LaserType.ToString(), pstrFileName);
            IniFile.WritePrivateProfileString("CONFIG", "laserpowermap", LaserPowerMap.ToString(), pstrFileName);
            // Floats are written with the en-US culture to match the parse in FromFile, and ints
            // with plain ToString.
            IniFile.WritePrivateProfileString("CONFIG", "minwatts", MinWatts.ToString(usCulture), pstrFileName);
            IniFile.WritePrivateProfileString("CONFIG", "maxwatts", MaxWatts.ToString(usCulture), pstrFileName);
            IniFile.WritePrivateProfileString("CONFIG", "minbits", MinBits.ToString(), pstrFileName);
            IniFile.WritePrivateProfileString("CONFIG", "maxbits", MaxBits.ToString(), pstrFileName);
            IniFile.WritePrivateProfileString("CONFIG", "initbits", InitBits.ToString(), pstrFileName);

            IniFile.WritePrivateProfileString("CONFIG", "minvolts", MinVolts.ToString(usCulture), pstrFileName);
            IniFile.WritePrivateProfileString("CONFIG", "maxvolts", MaxVolts.ToString(usCulture), pstrFileName);

            // Booleans are written as 1 or 0, which FromFile reads back with GetPrivateProfileInt.
            IniFile.WritePrivateProfileString("CONFIG", "knobpower", (ExtPwrCtrl ? "1" : "0"), pstrFileName);
            IniFile.WritePrivateProfileString("CONFIG", "visiblepointer", (VisiblePointer ? "1" : "0"), pstrFileName);

            IniFile.WritePrivateProfileString("CONFIG", "fps", FpsWidth.ToString(), pstrFileName);

            IniFile.WritePrivateProfileString("CONFIG", "ticklewidth", TickleWidth.ToString(), pstrFileName);
            IniFile.WritePrivateProfileString("CONFIG", "ticklefrequency", TickleFrequency.ToString(usCulture), pstrFileName);
            IniFile.WritePrivateProfileString("CONFIG", "mindutycycle", MinDutyCycle.ToString(), pstrFileName);
            IniFile.WritePrivateProfileString("CONFIG", "maxdutycycle", MaxDutyCycle.ToString(), pstrFileName);
            IniFile.WritePrivateProfileString("CONFIG", "laserdelay", LaserPowerDelay.ToString(), pstrFileName);

            IniFile.WritePrivateProfileString("CONFIG", "enabledelay", EnableDelay.ToString(), pstrFileName);
            IniFile.WritePrivateProfileString("CONFIG", "enabletimeout", EnableTimeout.ToString(), pstrFileName);

            IniFile.WritePrivateProfileString("CONFIG", "minfrequency", MinFrequency.ToString(usCulture), pstrFileName);
            IniFile.WritePrivateProfileString("CONFIG", "maxfrequency", MaxFrequency.ToString(usCulture), pstrFileName);
            IniFile.WritePrivateProfileString("CONFIG", "minpulsewidth", MinPulseWidth.ToString(), pstrFileName);
            IniFile.WritePrivateProfileString("CONFIG", "maxpulsewidth", MaxPulseWidth.ToString(), pstrFileName);

            IniFile.WritePrivateProfileString("CONFIG", "fpspos", FpsPosition.ToString(), pstrFileName);
            IniFile.WritePrivateProfileString("CONFIG", "initlaser", InitLaser ? "1" : "0", pstrFileName);
            IniFile.WritePrivateProfileString("CONFIG", "inittype", InitType.ToString(), pstrFileName);

            IniFile.WritePrivateProfileString("CONFIG", "extpwrctrl", UseExtPwrCtrl ? "1" : "0", pstrFileName);
            IniFile.WritePrivateProfileString("CONFIG", "timing", this.LaserTiming.ToString(), pstrFileName);
            IniFile.WritePrivateProfileString("CONFIG", "lasermoddelay", this.LaserModDelay.ToString(), pstrFileName);

            IniFile.WritePrivateProfileString("CONFIG", "ticklewidth2", TickleWidth2.ToString(), pstrFileName);
            IniFile.WritePrivateProfileString("CONFIG", "ticklefrequency2", TickleFrequency2.ToString(usCulture), pstrFileName);

            IniFile.WritePrivateProfileString("CONFIG", "laserenableactivehigh", LaserEnableHigh ? "1" : "0", pstrFileName);
            IniFile.WritePrivateProfileString("CONFIG", "lasergateactivehigh", LaserOnHigh ? "1" : "0", pstrFileName);
            IniFile.WritePrivateProfileString("CONFIG", "lasergate2activehigh", LaserOn2High ? "1" : "0", pstrFileName);
            IniFile.WritePrivateProfileString("CONFIG", "lasergate2config", LaserOn2Cfg.ToString(), pstrFileName);
            IniFile.WritePrivateProfileString("CONFIG", "laserpower7bits", LaserPowerMode ? "1" : "0", pstrFileName);
            IniFile.WritePrivateProfileString("CONFIG", "laserfpkactivehigh", LaserFPKHigh ? "1" : "0", pstrFileName);
            IniFile.WritePrivateProfileString("CONFIG", "lasermodactivehigh", LaserMOD1High ? "1" : "0", pstrFileName);

            IniFile.WritePrivateProfileString("DISPLAY", "showfrequency", FixedFreq ? "1" : "0", pstrFileName);
            IniFile.WritePrivateProfileString("DISPLAY", "showpulsewidth", FixedPW ? "1" : "0", pstrFileName);
            // Watts mode writes an empty value and percent mode writes %, the two cases FromFile
            // tells apart.
            IniFile.WritePrivateProfileString("DISPLAY", "laserpowerunits", WattsFlag ? "" : "%", pstrFileName);

            IniFile.WritePrivateProfileString("INTERLOCKS", "endofline", LineEnd, pstrFileName);
            IniFile.WritePrivateProfileString("INTERLOCKS", "delimiter", Delimiter, pstrFileName);
            IniFile.WritePrivateProfileString("INTERLOCKS", "baudrate", BaudRate.ToString(), pstrFileName);

            // Only the first init string and the first deinit string are saved, each decoded as
            // ASCII from its byte array.
            String strInitString = Encoding.ASCII.GetString((byte[])InitStrings[0]);
            IniFile.WritePrivateProfileString("INTERLOCKS", "initstring", ((strInitString == null) ? "" : strInitString), pstrFileName);

            strInitString = Encoding.ASCII.GetString((byte[])DeinitStrings[0]);
            IniFile.WritePrivateProfileString("INTERLOCKS", "deinitstring", ((strInitString == null) ? "" : strInitString), pstrFileName);

            IniFile.WritePrivateProfileString("INTERLOCKS", "file", InterlockTxtFile, pstrFileName);

            // The correction values are turned into strings in index order and written as one
            // whole section, which FromFile reads back with ReadSection.
            StringCollection keyValues = new StringCollection();
            foreach (int iValue in CorrTable)
            {
                keyValues.Add(iValue.ToString());
            }

            IniFile init = new IniFile(pstrFileName);
            init.WriteSection("CORRECTION", keyValues);

            // Insert the END of section
            keyValues.Clear();
            // The END section gets a single empty entry and is written after the correction
            // section.
            keyValues.Add("");
            init.WriteSection("END", keyValues);
        }
    }
}
