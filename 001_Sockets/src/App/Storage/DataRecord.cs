/*
 * Declares an empty class and a delegate type that receives one instance of it.
 */
namespace App.Storage
{
    public class DataRecord
    {
    }

    public delegate void DataPayload(DataRecord record);
}
