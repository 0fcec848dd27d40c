namespace GarroTra.Core.Model
{
    /// <summary>The envelope of a peer's JSON answer: {"result": ...}.</summary>
    public class FileSendResultInfo<T>
    {
        public T result { get; set; }
    }

    /// <summary>
    /// The answer to GET /pair. On the wire the names are "Device-Name" and "Device-Id"; readers
    /// rename them before deserializing.
    /// </summary>
    public class _1001TVsPairResult
    {
        public int pair_result { get; set; }
        public string Device_Name { get; set; }
        public string Device_Id { get; set; }
    }
}
