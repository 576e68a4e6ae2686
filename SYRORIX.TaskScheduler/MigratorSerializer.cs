// Serializer that writes JSON and falls back to binary deserialization for jobs stored in the older format

using System;
using Quartz;
using Quartz.Simpl;
using Quartz.Spi;

namespace SYRORIX.TaskScheduler;

/// <summary>
/// Quartz serializer that stores every object as JSON but can still read binary-serialized records.
/// </summary>
public class MigratorSerializer : IObjectSerializer
{
    private BinaryObjectSerializer binarySerializer;
    private JsonObjectSerializer jsonSerializer;

    public MigratorSerializer()
    {
        binarySerializer = new BinaryObjectSerializer();
        jsonSerializer = new JsonObjectSerializer();
    }

    /// <summary>
    /// Any JSON failure is swallowed and the same bytes are retried with the binary serializer; a
    /// binary failure propagates to the caller.
    /// </summary>
    public T DeSerialize<T>(byte[] data) where T : class
    {
        try
        {
            return jsonSerializer.DeSerialize<T>(data);
        }
        catch (Exception)
        {
        }
        return binarySerializer.DeSerialize<T>(data);
    }

    /// <summary>
    /// Both inner serializers are initialized because reads may use either one.
    /// </summary>
    public void Initialize()
    {
        binarySerializer.Initialize();
        jsonSerializer.Initialize();
    }

    /// <summary>
    /// Writes are JSON only, so a binary record becomes JSON once it is saved again.
    /// </summary>
    public byte[] Serialize<T>(T obj) where T : class
    {
        return jsonSerializer.Serialize(obj);
    }
}
