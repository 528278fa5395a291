namespace RalraRex.Models
{
    /// <summary>
    /// Pairs result bytes with a success flag; the bytes start null and the flag false.
    /// </summary>
    public class ResultIndex
    {
        public byte[] ResultBytes;
        public bool BResult;

        public ResultIndex()
        {
            BResult = false;
        }

    }
}
