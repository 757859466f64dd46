/*
 * Decodes position messages from a beacon network into one mutable record, with one parser per
 * wire format: a flag-driven universal binary format, a fixed 60-byte frame, a filter debug dump,
 * 42- and 47-byte orientation frames, and NMEA GGA text. Each parser sets logTime, dataType and
 * byteCount and fills only the fields its format carries. The other fields keep earlier values, so
 * a reused instance can mix data from several messages. Most binary parsers set valid from a
 * CRC-16 over all but the last two bytes. The copy constructor copies every field into a separate
 * snapshot.
 */
using IndoorPositioningSystem.Properties;
using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace IndoorPositioningSystem.ViewModels
{
    /// <summary>
    /// Class to contain the data received from the beacon network, accessed in the Output Configuration
    /// window to communicate configuration information, and on the main window as live output data
    /// </summary>
    public class PositionOutputData
    {
        /// <summary>
        /// Enum to hold the format type of the last parsed message
        /// </summary>
        public enum RxMessageFormat
        {
            VB3i,
            KFDebug,
            MoCapLocal,
            MoCapGlobal,
            VB3iMoCap,
            Universal,
            NMEA,
            unknown,
            waiting,
            indoorNav
        };

        // Bit flags used in the position output message
        internal const uint OUTPUT_GLOBAL_POSITION = 0x01;
        /// <summary>
        /// Each flag is one bit of the universal format's flag word; ParseNewFormatMessage reads
        /// the optional blocks in ascending bit order, so where a block starts depends on which
        /// lower bits are set.
        /// </summary>
        internal const uint OUTPUT_STATUS = 0x02;
        internal const uint OUTPUT_ORIENTATION = 0x04;
        internal const uint OUTPUT_VELOCITY = 0x08;
        internal const uint OUTPUT_VERT_VELOCITY = 0x10;
        internal const uint OUTPUT_UNCERTAINTY = 0x20;
        internal const uint OUTPUT_ACCURACY = 0x40;
        internal const uint OUTPUT_RAW_VIPS = 0x80;
        internal const uint OUTPUT_RAW_IMU = 0x100;
        internal const uint OUTPUT_UNIT_ID = 0x200;
        internal const uint OUTPUT_FIZ_DATA = 0x400;
        internal const uint OUTPUT_ORIGIN = 0x800;
        internal const uint OUTPUT_USED_IDs = 0x1000;

        // Message length definitions
        const int vb3i_messageLen = 60;
        const int BinMessageHeader = 42;
        const int NewMessageHeader1 = 36;
        const int NewMessageHeader2 = 217;
        const int kfDebugLen = 100;
        /// <summary>
        /// This is the type byte expected at offset+2 of a 60-byte frame; any other value makes
        /// ParseVB3iFormatMessage return false before reading position data.
        /// </summary>
        const int messageType = 3;

        /// <summary>
        /// Starts false. Each parser sets it true only after a CRC match, except the debug parser,
        /// which forces it true, and the NMEA parser, which sets it after every field converts.
        /// </summary>
        internal bool valid;
        internal int Beacons;
        internal int timeMS;
        internal double X;
        internal double Y;
        internal double Z;
        internal double speed;
        internal double heading;
        internal double XConf;
        internal double YConf;
        internal double ZConf;
        internal double HeadConf;
        internal double SpeedConf;
        internal double PositionResidual;
        internal double VelocityResidual;
        internal int solutionType;
        internal uint kfStatus;

        /// <summary>
        /// Length of the last parsed message in bytes. The universal format reads it from its
        /// header, the fixed formats set a constant, and NMEA uses the position of the line
        /// terminator.
        /// </summary>
        internal int byteCount;

        internal double UWB_X;
        internal double UWB_Y;
        internal double UWB_Z;
        internal double UWB_speed;
        internal double UWB_Heading;
        internal double IMU_XAcc;
        internal double IMU_YAcc;
        internal double IMU_ZAcc;
        internal double IMU_YawRate;
        internal double IMU_PitchRate;
        internal double IMU_RollRate;
        internal double KF_Yaw;
        internal double KF_Pitch;
        internal double KF_Roll;
        
        /// <summary>
        /// This is the UTC time at parsing, not the device's time; timeMS holds the time carried in
        /// the message.
        /// </summary>
        internal DateTime logTime;
        internal RxMessageFormat dataType;

        internal double Lat;
        internal double Lon;
        internal double Alt;
        /// <summary>
        /// Stays null until a universal message with OUTPUT_USED_IDs arrives, then holds 12 bytes;
        /// later messages without that flag leave it unchanged.
        /// </summary>
        internal byte[] IDsUsed = null;
        internal float focus;
        internal float iris;
        internal float zoom;
        internal uint outputFlags;

        internal PositionOutputData()
        {
            valid = false;
        }

        /// <summary>
        /// "Cloning" the object, probably not necessary, but the data is useful to keep away from the
        /// UI to avoid repaints causing message lag
        /// </summary>
        /// <param name="clone"></param>
        internal PositionOutputData(PositionOutputData clone)
        {
            this.valid = clone.valid;
            this.Beacons = clone.Beacons;
            this.timeMS = clone.timeMS;
            this.X = clone.X;
            this.Y = clone.Y;
            this.Z = clone.Z;
            this.speed = clone.speed;
            this.heading = clone.heading;
            this.XConf = clone.XConf;
            this.YConf = clone.YConf;
            this.ZConf = clone.ZConf;
            this.HeadConf = clone.HeadConf;
            this.SpeedConf = clone.SpeedConf;
            this.PositionResidual = clone.PositionResidual;
            this.VelocityResidual = clone.VelocityResidual;
            this.solutionType = clone.solutionType;
            this.kfStatus = clone.kfStatus;
            this.byteCount = clone.byteCount;
            this.UWB_X = clone.UWB_X;
            this.UWB_Y = clone.UWB_Y;
            this.UWB_Z = clone.UWB_Z;
            this.UWB_speed = clone.UWB_speed;
            this.UWB_Heading = clone.UWB_Heading;
            this.IMU_XAcc = clone.IMU_XAcc;
            this.IMU_YAcc = clone.IMU_YAcc;
            this.IMU_ZAcc = clone.IMU_ZAcc;
            this.IMU_YawRate = clone.IMU_YawRate;
            this.IMU_PitchRate = clone.IMU_PitchRate;
            this.IMU_RollRate = clone.IMU_RollRate;
            this.KF_Yaw = clone.KF_Yaw;
            this.KF_Pitch = clone.KF_Pitch;
            this.KF_Roll = clone.KF_Roll;
            this.logTime = clone.logTime;
            this.dataType = clone.dataType;
            this.Lat = clone.Lat;
            this.Lon = clone.Lon;
            this.Alt = clone.Alt;
            this.outputFlags = clone.outputFlags;

            // A new 12-byte array is made so the snapshot never shares its array with the source
            // record.
            if (clone.IDsUsed != null)
            {
                IDsUsed = new byte[12];
                Array.Copy(clone.IDsUsed, this.IDsUsed, 12);
            }
            this.focus = clone.focus;
            this.iris = clone.iris;
            this.zoom = clone.zoom;
        }

        /// <summary>
        /// Returns the readable text name of the format
        /// </summary>
        /// <param name="dataType"></param>
        /// <returns></returns>
        public static string GetFormatName(RxMessageFormat dataType)
        {
            switch (dataType)
            {
                case RxMessageFormat.VB3i:
                    return Resources.UwbOnlyVips;
                case RxMessageFormat.KFDebug:
                    return Resources.VipsKfDebug;
                case RxMessageFormat.MoCapLocal:
                    return Resources.VipsMoCapLocal;
                case RxMessageFormat.MoCapGlobal:
                    return Resources.VipsMoCapGlobal;
                case RxMessageFormat.VB3iMoCap:
                    return Resources.VB3iMoCap;
                case RxMessageFormat.NMEA:
                    return Resources.NmeaGga;
                case RxMessageFormat.Universal:
                    return Resources.NewUniversal;
                case RxMessageFormat.waiting:
                    return Resources.WaitingForData;
                // unknown, indoorNav and any undefined enum value all get the FormatError text.
                default:
                    return Resources.FormatError;
            }
        }


        private string getFormatName()
        {
            return GetFormatName(this.dataType);
        }


        /// <summary>
        /// The most commonly used message format at time of writing
        /// Includes choice of coordinate systems (global/local), system status information
        /// bitwise flags to show which of the 13 possible data fields are present, in any order
        /// check validity before using - CRC is checked
        /// </summary>
        /// <param name="messageBuffer">buffer containing the message</param>
        /// <param name="offset">index to the message start in the buffer</param>
        /// <param name="isGlobal">true if position information is geodetic</param>
        /// <returns></returns>
        internal bool ParseNewFormatMessage(byte[] messageBuffer, int offset, out bool isGlobal)
        {
            // index skips the two bytes at offset, which are not checked, to reach the 16-bit
            // length field.
            int index = offset + 2;
            isGlobal = false;
            uint poly = 4129;
            uint remainder = 0;
            uint flagValue;

            // At least four bytes are needed to reach the end of the length field, which
            // BitConverter reads in the machine's byte order.
            if (offset < 0 || messageBuffer.Length - offset < 4)
            {
                valid = false;
                return false;
            }

            byteCount = BitConverter.ToUInt16(messageBuffer, index);

            // byteCount counts the whole message, including its trailing 2-byte CRC. Below 2 there
            // is no room for a CRC, and the buffer must hold every byte from offset.
            if (byteCount < 2 || messageBuffer.Length - offset < byteCount)
            {
                valid = false;
                return false;
            }

            // CRC-16 with polynomial 0x1021 (4129), a zero start value and most significant bit
            // first, taken over every byte from offset except the final two; each %= 0x10000 keeps
            // remainder within 16 bits after a shift.
            for (int ii = 0; ii < byteCount - 2; ii++)
            {
                uint val = messageBuffer[offset + ii];
                remainder ^= val << 8;
                remainder %= 0x10000;
                for (int b = 0; b < 8; b++)
                {
                    if ((remainder & 0x8000) == 0x8000)
                    {
                        remainder <<= 1;
                        remainder ^= poly;
                    }
                    else
                    {
                        remainder <<= 1;
                    }
                    remainder %= 0x10000;
                }
            }


            // The CRC is stored high byte first: a remainder of 0x1A2B must match 0x1A and then
            // 0x2B at the end of the message.
            if ((byte)((remainder >> 8) & 0xff) == messageBuffer[offset + byteCount - 2])
            {
                if ((byte)(remainder & 0xff) == messageBuffer[offset + byteCount - 1])
                {
                    valid = true;
                }
                else { valid = false; }
            }
            else { valid = false; }

            // dataType is set even when the CRC fails, so a rejected message still reports
            // Universal.
            dataType = RxMessageFormat.Universal;

            // On a CRC failure this returns before any position field is written, so those fields
            // keep the previous message's values.
            if (!valid)
                return false;

            // After the length come the flags at offset+4, the time at offset+8, X and Y as
            // doubles at offset+12 and offset+20, and Z as a float at offset+28, which makes a
            // 28-byte core before the optional blocks at offset+32.
            index += 2;
            this.logTime = DateTime.UtcNow;

            flagValue = BitConverter.ToUInt32(messageBuffer, index);
            outputFlags = flagValue;
            index += 4;
            timeMS = (int)BitConverter.ToUInt32(messageBuffer, index);
            index += 4;

            X = BitConverter.ToDouble(messageBuffer, index);
            index += 8;
            Y = BitConverter.ToDouble(messageBuffer, index);
            index += 8;
            Z = BitConverter.ToSingle(messageBuffer, index);
            index += 4;
            // isGlobal only reports the flag. X, Y and Z go into the same fields either way, and
            // Lat, Lon and Alt are not filled here.
            if ((flagValue & OUTPUT_GLOBAL_POSITION) == OUTPUT_GLOBAL_POSITION)
            {
                isGlobal = true;
            }

            // The status block is 4 bytes: a beacon count byte, a solution type byte and a 16-bit
            // filter status.
            if ((flagValue & OUTPUT_STATUS) == OUTPUT_STATUS)
            {
                Beacons = messageBuffer[index];
                index++;

                solutionType = messageBuffer[index];
                index++;

                kfStatus = BitConverter.ToUInt16(messageBuffer, index);
                index += 2;
            }

            // The orientation block is 12 bytes: roll, pitch and yaw as floats, in that order.
            if ((flagValue & OUTPUT_ORIENTATION) == OUTPUT_ORIENTATION)
            {
                KF_Roll = BitConverter.ToSingle(messageBuffer, index);
                index += 4;
                KF_Pitch = BitConverter.ToSingle(messageBuffer, index);
                index += 4;
                KF_Yaw = (BitConverter.ToSingle(messageBuffer, index));
                index += 4;
            }

            if ((flagValue & OUTPUT_VELOCITY) == OUTPUT_VELOCITY)
            {
                speed = BitConverter.ToSingle(messageBuffer, index);
                index += 4;
                heading = BitConverter.ToSingle(messageBuffer, index);
                index += 4;
                // In local mode the two velocity floats are treated as components and turned into
                // a magnitude and an angle: 3 and 4 give speed 5 and heading atan2(4,3) = 53.13
                // degrees. In global mode they are kept as speed and heading.
                if ((flagValue & OUTPUT_GLOBAL_POSITION) == 0)
                {
                    float rho;
                    rho = (float)Math.Sqrt((speed * speed) + (heading * heading));
                    heading = (Math.Atan2(heading, speed) * 180) / Math.PI;
                    speed = rho;
                }
                // Without an orientation block, yaw is taken from heading; with orientation but no
                // velocity, heading is taken from yaw. When either block is present, both fields
                // hold a value from this message.
                if ((flagValue & OUTPUT_ORIENTATION) != OUTPUT_ORIENTATION)
                    KF_Yaw = heading;
            }
            else
            {
                if ((flagValue & OUTPUT_ORIENTATION) == OUTPUT_ORIENTATION)
                {
                    heading = KF_Yaw;
                }
            }

            // Blocks that are not stored are stepped over by size so later blocks stay aligned:
            // vertical velocity is 4 bytes; uncertainty is 12, plus 12 more each when orientation
            // and velocity are present; accuracy is 4 and unit ID is 4.
            if ((flagValue & OUTPUT_VERT_VELOCITY) == OUTPUT_VERT_VELOCITY)
            {
                index += 4;
            }
            if ((flagValue & OUTPUT_UNCERTAINTY) == OUTPUT_UNCERTAINTY)
            {
                index += 12;

                if ((flagValue & OUTPUT_ORIENTATION) == OUTPUT_ORIENTATION)
                {
                    index += 12;
                }

                if ((flagValue & OUTPUT_VELOCITY) == OUTPUT_VELOCITY)
                {
                    index += 12;
                }
            }

            if ((flagValue & OUTPUT_ACCURACY) == OUTPUT_ACCURACY)
            {
                index += 4;
            }

            // The raw block is 24 bytes: two 24-bit signed millimetre values, 16-bit Z and speed
            // in thousandths, heading in hundredths, four tenth-scaled bytes, two 16-bit residuals
            // in thousandths, and a 32-bit beacon count that replaces the one from the status
            // block.
            if ((flagValue & OUTPUT_RAW_VIPS) == OUTPUT_RAW_VIPS)
            {
                byte[] buffer = new byte[4];


                // convert from mm to m
                Array.Copy(messageBuffer, index, buffer, 0, 3);
                // Sign-extends the 3-byte little-endian value to 4 bytes: bytes 0x18 0xFC 0xFF get
                // a top byte of 0xFF, which gives -1000, so UWB_X is -1.0.
                if ((buffer[2] & 0x80) == 0) buffer[3] = 0;
                else buffer[3] = 0xff;
                UWB_X = BitConverter.ToInt32(buffer, 0) / 1000.0;
                index += 3;
                

                Array.Copy(messageBuffer, index, buffer, 0, 3);
                if ((buffer[2] & 0x80) == 0) buffer[3] = 0;
                else buffer[3] = 0xff;
                UWB_Y = BitConverter.ToInt32(buffer, 0) / 1000.0;
                index += 3;

                UWB_Z = BitConverter.ToInt16(messageBuffer, index) / 1000.0;
                index += 2;

                UWB_speed = BitConverter.ToInt16(messageBuffer, index) / 1000.0;
                index += 2;

                UWB_Heading = BitConverter.ToInt16(messageBuffer, index) / 100.0;
                index += 2;

                // Each byte holds tenths, so 25 gives 2.5.
                XConf = messageBuffer[index++] / 10.0;
                YConf = messageBuffer[index++] / 10.0;
                ZConf = messageBuffer[index++] / 10.0;
                SpeedConf = messageBuffer[index++] / 10.0;

                PositionResidual = BitConverter.ToUInt16(messageBuffer, index) / 1000.0;
                index += 2;
                VelocityResidual = BitConverter.ToUInt16(messageBuffer, index) / 1000.0;
                index += 2;

                Beacons = (int)BitConverter.ToUInt32(messageBuffer, index);
                index += 4;
                
            }

            // The IMU block is 24 bytes of floats: X, Y and Z acceleration, then roll, pitch and
            // yaw rates.
            if ((flagValue & OUTPUT_RAW_IMU) == OUTPUT_RAW_IMU)
            {
                IMU_XAcc = BitConverter.ToSingle(messageBuffer, index);
                index += 4;
                IMU_YAcc = BitConverter.ToSingle(messageBuffer, index);
                index += 4;
                IMU_ZAcc = BitConverter.ToSingle(messageBuffer, index);
                index += 4;
                IMU_RollRate = BitConverter.ToSingle(messageBuffer, index);
                index += 4;
                IMU_PitchRate = BitConverter.ToSingle(messageBuffer, index);
                index += 4;
                IMU_YawRate = BitConverter.ToSingle(messageBuffer, index);
                index += 4;
            }

            if ((flagValue & OUTPUT_UNIT_ID) == OUTPUT_UNIT_ID)
            {
                index += 4;
            }

            // The focus, iris and zoom block is 8 bytes: a 32-bit focus, a 16-bit iris in
            // hundredths (280 gives 2.8) and a 16-bit zoom taken as is.
            if ((flagValue & OUTPUT_FIZ_DATA) == OUTPUT_FIZ_DATA)
            {
                focus = (int)BitConverter.ToUInt32(messageBuffer, index);
                index += 4;
                iris = BitConverter.ToUInt16(messageBuffer, index) / 100.0f;
                index += 2;
                zoom = BitConverter.ToUInt16(messageBuffer, index);
                index += 2;

            }

            // The origin block is 24 bytes: latitude and longitude as doubles, then orientation
            // and altitude as floats.
            if ((flagValue & OUTPUT_ORIGIN) == OUTPUT_ORIGIN)
            {
                double originLatitude = BitConverter.ToDouble(messageBuffer, index);
                index += 8;
                double originLongitude = BitConverter.ToDouble(messageBuffer, index);
                index += 8;
                float originOrientation = BitConverter.ToSingle(messageBuffer, index);
                index += 4;
                float originAltitude = BitConverter.ToSingle(messageBuffer, index);
                index += 4;
            }

            // A fresh 12-byte array is allocated for each message that carries this block.
            if ((flagValue & OUTPUT_USED_IDs) == OUTPUT_USED_IDs)
            {
                IDsUsed = new byte[12];
                Array.Copy(messageBuffer, index, IDsUsed, 0, 12);
                index += 12;
            }

            return valid;
        }

        /// <summary>
        /// Original logging format at time of writing, but could be used for the live output
        /// </summary>
        /// <param name="messageBuffer"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        internal bool ParseVB3iFormatMessage(byte[] messageBuffer, int offset)
        {
            uint poly = 4129;
            uint remainder = 0;

            // The frame is a fixed 60 bytes with no length check, so reads beyond the end of the
            // buffer throw.
            byteCount = vb3i_messageLen;

            dataType = RxMessageFormat.VB3i;
            logTime = DateTime.UtcNow;
            
            // dataType, logTime and byteCount are set before this type check, so a rejected frame
            // still changes them, while valid keeps its old value.
            if(messageBuffer[offset+2] == messageType)
            {
                Beacons = messageBuffer[offset+3];

                // A 24-bit little-endian time from offset+4 to offset+6, in tens of milliseconds:
                // bytes 0xE8 0x03 0x00 give 1000, so 10000 ms.
                timeMS = messageBuffer[offset + 6] << 16;
                timeMS |= messageBuffer[offset + 5] << 8;
                timeMS |= messageBuffer[offset + 4];
                timeMS *= 10;

                X = BitConverter.ToDouble(messageBuffer, offset + 7);
                Y = BitConverter.ToDouble(messageBuffer, offset + 15);

                int speed_c = 0;
                speed_c |= messageBuffer[offset + 24] << 8;
                speed_c |= messageBuffer[offset + 23];

                int heading_c = 0;
                heading_c |= messageBuffer[offset + 26] << 8;
                heading_c |= messageBuffer[offset + 25];

                // The 16-bit speed count is scaled by 1.852/100, so 1000 gives 18.52; heading is
                // in hundredths, so 9000 gives 90.0.
                speed = (speed_c * 1.852)/100.0;
                heading = heading_c / 100.0;


                // Z is a 24-bit signed value in hundredths. A set top bit extends the sign: bytes
                // 0x9C 0xFF 0xFF give -100, so Z is -1.0.
                int zVal = 0;
                zVal |= messageBuffer[offset + 29] << 16;
                zVal |= messageBuffer[offset + 28] << 8;
                zVal |= messageBuffer[offset + 27];

                if((messageBuffer[offset + 29] & 0x80) != 0)
                    zVal |= unchecked((int)0xFF000000);

                Z = zVal / 100.0;

                XConf = BitConverter.ToSingle(messageBuffer, offset + 30);
                YConf = BitConverter.ToSingle(messageBuffer, offset + 34);
                ZConf = BitConverter.ToSingle(messageBuffer, offset + 38);
                HeadConf = BitConverter.ToSingle(messageBuffer, offset + 42);
                SpeedConf = BitConverter.ToSingle(messageBuffer, offset + 46);
                PositionResidual = BitConverter.ToSingle(messageBuffer, offset + 50);
                VelocityResidual = BitConverter.ToSingle(messageBuffer, offset + 54);

                // Uses the same CRC as the universal format, over offset to offset+57, compared
                // with the high-byte-first value at offset+58 and offset+59. The fields above are
                // written before this check, so a bad frame still changes them.
                for (int ii = 0; ii < byteCount - 2; ii++)
                {
                    uint val = messageBuffer[offset + ii];
                    remainder ^= val << 8;
                    remainder %= 0x10000;
                    for (int b = 0; b < 8; b++)
                    {
                        if ((remainder & 0x8000) == 0x8000)
                        {
                            remainder <<= 1;
                            remainder ^= poly;
                        }
                        else
                        {
                            remainder <<= 1;
                        }
                        remainder %= 0x10000;
                    }
                }

                if ((byte)((remainder >> 8)&0xff) == messageBuffer[offset + byteCount - 2])
                {
                    if ((byte)(remainder & 0xff) == messageBuffer[offset + byteCount - 1])
                    {
                        valid = true;
                    }
                    else { valid = false; }
                }
                else { valid = false; }
               
                return valid;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Format for Debugging KF on desktop/laptop only, as not efficient on bandwidth.
        /// Useful only for debugging Kalman filter on dev systems (laptop or desktop), and
        /// verifying output for sanity
        /// </summary>
        /// <param name="messageBuffer"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        internal bool ParseKFDebugFormatMessage(byte[] messageBuffer, int offset)
        {
            // The frame is read with no type, length or CRC check and valid is forced true. Reads
            // reach offset+99 and throw if the buffer is shorter.
            byteCount = kfDebugLen;
            logTime = DateTime.UtcNow;
            dataType = RxMessageFormat.KFDebug;

            int index = offset + 2;

            Beacons = BitConverter.ToUInt16(messageBuffer, index);
            index += 2;

            kfStatus = BitConverter.ToUInt32(messageBuffer, index);
            index += 4;

            timeMS = BitConverter.ToInt32(messageBuffer, index);
            index += 4;

            UWB_X = BitConverter.ToSingle(messageBuffer, index);
            index += 4;
            UWB_Y = BitConverter.ToSingle(messageBuffer, index);
            index += 4;
            UWB_Z = BitConverter.ToSingle(messageBuffer, index);
            index += 4;

            // Both speeds are multiplied by 3.6, so 10.0 in the frame gives 36.0.
            UWB_speed = BitConverter.ToSingle(messageBuffer, index) * 3.6;
            index += 4;
            UWB_Heading = BitConverter.ToSingle(messageBuffer, index);
            index += 4;

            XConf = messageBuffer[index++] / 10.0;
            YConf = messageBuffer[index++] / 10.0;
            ZConf = messageBuffer[index++] / 10.0;
            SpeedConf = messageBuffer[index++] / 10.0;
            PositionResidual = BitConverter.ToSingle(messageBuffer, index);
            index += 4;
            VelocityResidual = BitConverter.ToSingle(messageBuffer, index);
            index += 4;

            IMU_XAcc = BitConverter.ToSingle(messageBuffer, index);
            index += 4;
            IMU_YAcc = BitConverter.ToSingle(messageBuffer, index);
            index += 4;
            IMU_ZAcc = BitConverter.ToSingle(messageBuffer, index);
            index += 4;
            // In this format the rates come yaw, pitch, roll, the reverse of the universal
            // format's IMU block.
            IMU_YawRate = BitConverter.ToSingle(messageBuffer, index);
            index += 4;
            IMU_PitchRate = BitConverter.ToSingle(messageBuffer, index);
            index += 4;
            IMU_RollRate = BitConverter.ToSingle(messageBuffer, index);
            index += 4;

            X = BitConverter.ToSingle(messageBuffer, index);
            index += 4;
            Y = BitConverter.ToSingle(messageBuffer, index);
            index += 4;
            Z = BitConverter.ToSingle(messageBuffer, index);
            index += 4;
            speed = BitConverter.ToSingle(messageBuffer, index) * 3.6;
            index += 4;
            heading = BitConverter.ToSingle(messageBuffer, index);
            index += 4;
            KF_Roll = BitConverter.ToSingle(messageBuffer, index);
            index += 4;
            KF_Pitch = BitConverter.ToSingle(messageBuffer, index);
            index += 4;
            KF_Yaw = BitConverter.ToSingle(messageBuffer, index);

            valid = true;
            return true;
        }

        /// <summary>
        /// Format of an insane size, including debug kinematic data and combined image with ranges
        /// and azimuths, plus a bit as well.
        /// Does not support UWB ranges handed in, from UWB beacons or Laser Range-finders, so any visual image is
        /// only a diagnostic of beacon/anchor range geometry errors, rather than an accurate indication of pose.
        /// VICON distances also not supported, but VICON orientation is.
        /// </summary>
        /// <param name="messageBuffer"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        internal bool ParseVIPSGlobalFormatMessage(byte[] messageBuffer, int offset)
        {
            // Uses the same 42-byte layout as the local format; only dataType differs, and it is
            // overwritten after the local parser has set MoCapLocal.
            this.parseVIPSLocalFormatMessage(messageBuffer, offset);
            dataType = RxMessageFormat.MoCapGlobal;
            return valid;
        }

        /// <summary>
        /// Format of an insane size, supposed to be for Cinema Tracking, including debug kinematic data and
        /// combined image with ranges and azimuths, plus a bit as well.
        /// This one gives a position output, and not a range and azimuth output.
        /// </summary>
        /// <param name="messageBuffer"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        internal bool parseVIPSLocalFormatMessage(byte[] messageBuffer, int offset)
        {
            uint poly = 4129;
            uint remainder = 0;

            // A fixed 42-byte frame parsed with no type or length check. Fields are written before
            // the CRC check, so a frame that fails it still changes them.
            byteCount = 42;
            logTime = DateTime.UtcNow;
            dataType = RxMessageFormat.MoCapLocal;

            // The time is the low 24 bits of the word at offset+5, in tens of milliseconds; the
            // mask drops the byte at offset+8, where X starts. Low bytes 0x64 0x00 0x00 give 100,
            // so 1000 ms.
            uint msTime = BitConverter.ToUInt32(messageBuffer, offset + 5);
            msTime &= 0xFFFFFF;
            timeMS = (int)(msTime * 10);

            X = BitConverter.ToDouble(messageBuffer, offset + 8);
            Y = BitConverter.ToDouble(messageBuffer, offset + 16);
            Z = BitConverter.ToSingle(messageBuffer, offset + 24);
            
            KF_Roll = (BitConverter.ToSingle(messageBuffer, offset + 28));
            KF_Pitch = (BitConverter.ToSingle(messageBuffer, offset + 32));
            KF_Yaw = (BitConverter.ToSingle(messageBuffer, offset + 36));
            // heading copies yaw because this frame has no velocity field.
            heading = KF_Yaw;

            // The CRC covers offset to offset+39 and is compared with the bytes at offset+40 and
            // offset+41, high byte first.
            for (int ii = 0; ii < byteCount - 2; ii++)
            {
                uint val = messageBuffer[offset + ii];
                remainder ^= val << 8;
                remainder %= 0x10000;
                for (int b = 0; b < 8; b++)
                {
                    if ((remainder & 0x8000) == 0x8000)
                    {
                        remainder <<= 1;
                        remainder ^= poly;
                    }
                    else
                    {
                        remainder <<= 1;
                    }
                    remainder %= 0x10000;
                }
            }

            if ((byte)((remainder >> 8) & 0xff) == messageBuffer[offset + byteCount - 2])
            {
                if ((byte)(remainder & 0xff) == messageBuffer[offset + byteCount - 1])
                {
                    valid = true;
                }
                else { valid = false; }
            }
            else { valid = false; }

            return valid;
        }


        /// <summary>
        /// Utility function to convert NMEA time to milliseconds
        /// </summary>
        /// <param name="NMEATime"></param>
        /// <returns></returns>
        int NMEATimeToMS(string NMEATime)
        {
            // Converts hhmmss.sss to milliseconds since midnight, rounded: "123519.5" gives
            // 43200000 + 2100000 + 19500 = 45319500. The caller ensures there are at least six
            // characters.
            int hrs = Convert.ToInt32(NMEATime.Substring(0, 2));
            int min = Convert.ToInt32(NMEATime.Substring(2, 2));
            double sec = Convert.ToDouble(NMEATime.Substring(4), CultureInfo.InvariantCulture);
            return (int)((sec * 1000) + 0.5) + min * 60 * 1000 + (hrs * 3600 * 1000);
        }

        /// <summary>
        /// Checks and parses a NMEA GLL/GGA message and extracts useful information from it.
        /// </summary>
        /// <param name="messageBuffer"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        internal bool ParseGGAFormatMessage(byte[] messageBuffer, int offset)
        {
            logTime = DateTime.UtcNow;
            dataType = RxMessageFormat.NMEA;
            // Scans from offset+1 for CR or LF over at most 127 bytes, so byteCount is the
            // sentence length without its terminator, or 128 if none is found. This scan is
            // outside the try, so a buffer that ends first throws to the caller.
            int i = 1;
            while (i < 128 && messageBuffer[offset + i] != '\n' && messageBuffer[offset + i] != '\r')
                i++;

            byteCount = i;
            try
            {
                string NMEAEntry = Encoding.UTF8.GetString(messageBuffer, offset, i);
                // Comma fields used: 1 time, 2 and 3 latitude and hemisphere, 4 and 5 longitude
                // and hemisphere, 6 fix quality, 7 satellite count (stored in Beacons), 9 altitude
                // and 11 geoid separation.
                string[] Elements = NMEAEntry.Split(',');

                // These early false returns leave valid as it was, though timeMS may already hold
                // the new time.
                if (Elements.Length < 12)
                    return false;

                if (Elements[1].Length < 6)
                    return false;

                timeMS = NMEATimeToMS(Elements[1]);

                if (Elements[2].Length < 4)
                    return false;

                // Converts ddmm.mmmm to decimal degrees: "4807.038" gives 48 + 7.038/60 = 48.1173.
                // X holds latitude, negated for S.
                X = Convert.ToInt32(Elements[2].Substring(0, 2));
                X += (Convert.ToDouble(Elements[2].Substring(2), CultureInfo.InvariantCulture) / 60);
                if (Elements[3] == "S") X = -X;



                if (Elements[4].Length < 5)
                    return false;

                // Longitude has three degree digits: "01131.000" gives 11 + 31/60 = 11.5167,
                // negated for W.
                Y = Convert.ToInt32(Elements[4].Substring(0, 3));
                Y += (Convert.ToDouble(Elements[4].Substring(3), CultureInfo.InvariantCulture) / 60);
                if (Elements[5] == "W") Y = -Y;

                if (Elements[6].Length > 0)
                    solutionType = Convert.ToInt32(Elements[6]);
                else
                    solutionType = 0;

                if (Elements[7].Length > 0)
                    Beacons = Convert.ToInt32(Elements[7]);
                else
                    Beacons = 0;

                // Z becomes altitude plus separation; if the altitude field is empty, the
                // separation is added to the previous Z.
                if (Elements[9].Length > 0)
                    Z = Convert.ToDouble(Elements[9], CultureInfo.InvariantCulture);
                if (Elements[11].Length > 0)
                    Z += Convert.ToDouble(Elements[11], CultureInfo.InvariantCulture);

                // Any exception from the conversions in the try marks the message invalid instead
                // of propagating.
                valid = true;

            }
            catch
            {
                valid = false;
            }
            return valid;
        }

        /// <summary>
        /// Not used, for legacy logging reasons only. Small message, for global output system.
        /// Original MoCap expected a Vicon type system expecting global geodetic coordinate frame output
        /// </summary>
        /// <param name="messageBuffer"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        internal bool ParseVB3iGlobalFormatMessage(byte[] messageBuffer, int offset)
        {
            uint poly = 4129;
            uint remainder = 0;

            // A fixed 47-byte frame with no length or type check. Fields are written before the
            // CRC check, so a frame that fails it still changes them.
            byteCount = 47;
            logTime = DateTime.UtcNow;
            dataType = RxMessageFormat.VB3iMoCap;

            // A 32-bit time in tens of milliseconds: 500 gives 5000 ms.
            timeMS = BitConverter.ToInt32(messageBuffer, offset + 5) * 10;

            // X is read from offset+17 and Y from offset+9, each divided by 60: 3000.0 gives 50.0.
            X = BitConverter.ToDouble(messageBuffer, offset + 17)/60.0;
            Y = BitConverter.ToDouble(messageBuffer, offset + 9) / 60.0;

            Z = BitConverter.ToDouble(messageBuffer, offset + 25);
                        
            KF_Roll = (BitConverter.ToSingle(messageBuffer, offset + 33));
            KF_Pitch = (BitConverter.ToSingle(messageBuffer, offset + 37));
            KF_Yaw = (BitConverter.ToSingle(messageBuffer, offset + 41));

            // The CRC covers offset to offset+44 and is compared with the bytes at offset+45 and
            // offset+46, high byte first.
            for (int ii = 0; ii < byteCount - 2; ii++)
            {
                uint val = messageBuffer[offset + ii];
                remainder ^= val << 8;
                remainder %= 0x10000;
                for (int b = 0; b < 8; b++)
                {
                    if ((remainder & 0x8000) == 0x8000)
                    {
                        remainder <<= 1;
                        remainder ^= poly;
                    }
                    else
                    {
                        remainder <<= 1;
                    }
                    remainder %= 0x10000;
                }
            }

            if ((byte)((remainder >> 8) & 0xff) == messageBuffer[offset + byteCount - 2])
            {
                if ((byte)(remainder & 0xff) == messageBuffer[offset + byteCount - 1])
                {
                    valid = true;
                }
                else { valid = false; }
            }
            else { valid = false; }

            return valid;
        }
    }
}
