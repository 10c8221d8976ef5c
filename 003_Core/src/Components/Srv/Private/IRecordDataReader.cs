namespace Core.Components.Srv.Private
{
    using System.Collections.Generic;

    /// <summary>
    ///     Reads a DNS reply.
    /// </summary>
    internal interface IRecordDataReader
    {
        /// <summary>Reads the reply's header and sections.</summary>
        SrvRecord ParseData(IEnumerable<byte> recordData);
    }
}
