/*
 * Adds a settable flag that marks a database object as temporary.
 */
using System;
namespace EvriNix.DatabaseFramework
{
	public interface ITemporaryDatabaseObject : IDatabaseObject
	{
		Boolean IsTemporary { get; set; }
	}
}
