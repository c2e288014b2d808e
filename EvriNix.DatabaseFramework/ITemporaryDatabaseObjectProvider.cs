using System;
namespace EvriNix.DatabaseFramework
{
	/// <summary>
	/// Interface for providing temporary <see cref="ITemporaryDatabaseObject">ITemporaryDatabaseObjects</see>.
	/// </summary>
	/// <typeparam name="T">The type of database object to act upon. Must implement <see cref="ITemporaryDatabaseObject"/>.</typeparam>
	/// <seealso cref="ITemporaryDatabaseObject"/>
	public interface ITemporaryDatabaseObjectProvider<out T> : IDatabaseObjectProvider<T> where T : ITemporaryDatabaseObject
	{
		Int32 DeleteTemporaryObjects();
	}

}
