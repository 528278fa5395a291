using System;
using System.Collections.Concurrent;
using System.Threading;

namespace RalraRex.Models
{
    public class RXPacketUtil
    {
        private static readonly string TAG = "RXPacketUtil";

        /// <summary>
        /// Each examined frame is dequeued, so non-matching frames are discarded. An exception from
        /// one frame is swallowed and the scan goes on.
        /// </summary>
        private static ResultIndex SearchForMsgType(EnMsgIDs_Resps enMsgType, ConcurrentQueue<byte[]> list)
        {
            ResultIndex ri = new ResultIndex();
            ri.BResult = false;
            if (list != null)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    try
                    {
                        list.TryDequeue(out byte[] cellbytes);
                        GetBytesAsString(cellbytes);
                        if (EnMsgIDs_Resps.isFrameValid(enMsgType, cellbytes))
                        {
                            ri.BResult = true;
                            ri.ResultBytes = cellbytes;
                            break;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            return ri;
        }

        /// <summary>
        /// This method will wait till the function returns provided response FuncCode.
        /// </summary>
        /// <param name="resp"></param>
        /// <param name="timems"></param>
        /// <returns></returns>
        public static ResultIndex AwaitMsgResponse(EnMsgIDs_Resps resp, int timems,
            ref ConcurrentQueue<byte[]> m_ListValidFrames, CancellationToken ct)
        {
            // Only frames queued after this call are considered.
            EmptyConcurrentQueue(ref m_ListValidFrames);
            ResultIndex ri = new ResultIndex();
            // Int subtraction keeps the elapsed time correct across TickCount wraparound.
            int ts = Environment.TickCount;
            //Wait till timeout
            while (Environment.TickCount - ts < timems)
            {
                ri = SearchForMsgType(resp, m_ListValidFrames);
                if (ri.BResult)
                {
                    // Byte 1 is the ACK flag. A value of 1 ends with success; any other value ends
                    // the wait at once with false.
                    if (ri.ResultBytes[1] == 1)
                    { //ACK received.
                        break;
                    }
                    else
                    {//NAK received
                        ri.BResult = false;
                        break;
                    }
                }
                if (ct.IsCancellationRequested)
                {
                    ri.BResult = false;
                    break;
                }
                // Polls about once per millisecond and blocks the calling thread.
                System.Threading.Thread.Sleep(1);
            }
            return ri;
        }
        /// <summary>
        /// For debug we will show these bytes. This allows to view the packet for rx for processing
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static string GetBytesAsString(byte[] bytes)
        {
            string msg = "";
            foreach (var cellbyte in bytes)
            {
                msg += "0x" + cellbyte.ToString("X2") + ",";
            }

            System.Diagnostics.Debug.WriteLine("Length: " + bytes.Length + ". Bytes: " + msg);
            return msg;
        }
        /// <summary>
        /// Empty the queue before checking
        /// </summary>
        public static void EmptyConcurrentQueue(ref ConcurrentQueue<byte[]> q)
        {
            while (q.TryDequeue(out byte[] bytes))
            {
            };
        }

        /// <summary>
        /// Swaps each adjacent pair, so {A,B,C,D} becomes {B,A,D,C}. An odd length throws
        /// IndexOutOfRangeException.
        /// </summary>
        public static byte[] FlipByteArrayEvenOddIndexes(byte[] inb)
        {
            byte[] opb = new byte[inb.Length];

            for (int i = 0; i < inb.Length; i += 2)
            {
                opb[i] = inb[i + 1];
                opb[i + 1] = inb[i];
            }
            return opb;
        }
        /// <summary>
        /// True only for a non-null frame whose first byte is cmdcode and whose last byte equals
        /// TXPacketUtil.GetCheckSum(frame, 0, Length-2). Frames too short to index return false.
        /// </summary>
        public static bool IsResponseValid(byte cmdcode, byte[] bytesResponseFrame)
        {
            bool bOut = false;
            try
            {
                if (bytesResponseFrame != null &&
                    cmdcode == bytesResponseFrame[0]
                    && bytesResponseFrame[bytesResponseFrame.Length - 1] == TXPacketUtil.GetCheckSum(bytesResponseFrame, 0, (bytesResponseFrame.Length - 2)))
                {
                    bOut = true;
                }
            }
            catch (Exception)
            {
            }
            return bOut;
        }
    }
}
