using System;
namespace EvriNix.DatabaseFramework.Serialization
{
	/// <summary>
	/// Generic interface for serializing <see cref="IDatabaseObject"/> to and from <see cref="String"/>.
	/// </summary>
	/// <typeparam name="T">The type of serializer</typeparam>
	public interface IDatabaseObjectSerializer<out T> where T : IDatabaseObject
	{
		SerializerType Type { get; }
		Object Serialize(IDatabaseObject obj, Boolean expandParentObjects, Boolean clearIdColumns);
		T Deserialize(String serialized);
	}

}
