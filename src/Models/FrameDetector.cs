using System;

namespace RalraRex.Models
{
    /// <summary>
    /// Rebuilds frames delimited by SOH and EOT, where DLE escapes the next byte. State carries
    /// across calls, so use one instance per byte stream. Example: 01 41 10 04 42 04 yields 41 04
    /// 42.
    /// </summary>
    public class FrameDetector
    {
        public const int MAX_FRAMELEN = 200;
        public byte[] FrameBuffer = new byte[MAX_FRAMELEN];
        public int ByteCount = 0;

        public const byte SOH = 1;
        public const byte EOT = 4;
        public const byte DLE = 16;

        private bool Escape = false;

        public DetectorState Detect(byte serialByte)
        {
            DetectorState ds = new DetectorState();
            ds.IsDetected = false;

            // Once 200 bytes are buffered, everything is dropped until the next SOH byte restarts
            // the frame.
            if (ByteCount < FrameDetector.MAX_FRAMELEN)
            {
                switch (serialByte)
                {
                    // An unescaped SOH discards any partial frame.
                    case SOH://Beginning of frame
                        if (Escape)
                        {
                            FrameBuffer[ByteCount++] = serialByte;
                            Escape = false;
                        }
                        else
                            ByteCount = 0;
                        break;
                    case EOT://End of frame
                        if (Escape)
                        {
                            FrameBuffer[ByteCount++] = serialByte;
                            Escape = false;
                        }
                        else
                        {
                            // An empty frame, SOH directly followed by EOT, is not reported.
                            if (ByteCount > 0)
                            {//Packet complted
                                ds.ParsedBytes = new byte[ByteCount];
                                Array.Copy(FrameBuffer, ds.ParsedBytes, ByteCount);
                                ds.IsDetected = true;
                            }
                            ByteCount = 0;
                        }
                        break;
                    // DLE DLE stores one literal DLE.
                    case DLE://byte Stuffing we need to send very second DLE
                        if (Escape)
                        {
                            FrameBuffer[ByteCount++] = serialByte;
                            Escape = false;
                        }
                        else
                        {
                            Escape = true;
                        }
                        break;
                    default:
                        FrameBuffer[ByteCount++] = serialByte;
                        Escape = false;
                        break;
                }
            }
            else if (serialByte == SOH)//overlong frame dropped, a new one begins
                ByteCount = 0;
            return ds;
        }
    }

}
