namespace RalraRex.Models
{
    /// <summary>
    /// Result of a detection pass; a new instance starts with no parsed bytes and not detected.
    /// </summary>
    public class DetectorState
    {
        public byte[] ParsedBytes;
        public bool IsDetected;
        public DetectorState()
        {
            ParsedBytes = null;
            IsDetected = false;
        }
    }
}
