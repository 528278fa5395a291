/*
 * Declares the asynchronous connect, disconnect and write operations, plus a write that returns
 * the reply, for any communication transport.
 */
using System;
using System.Threading.Tasks;
using System.Threading;

namespace RalraRex.Models
{
    public interface ICommInterface
    {
        Task<Boolean> Connect();
        Task<Boolean> Disconnect();
        bool IsConnected();
        Task<Boolean> Write(byte[] bytesWr,CancellationToken ct);
        /// <summary>
        /// Pairs an SmResult with the returned bytes in one tuple.
        /// </summary>
        Task<(SmResult, byte[])> WriteGetResponse(byte[] bytesWr, CancellationToken ctWrite);

    }

    
}
