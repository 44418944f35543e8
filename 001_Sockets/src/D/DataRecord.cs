namespace D
{
    public class DataRecord
    {
    }

    public delegate void DataPayload(DataRecord record);
}
