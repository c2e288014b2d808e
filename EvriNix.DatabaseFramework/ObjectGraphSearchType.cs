/*
 * Picks the direction an object graph search follows: referencing or referenced objects.
 */
namespace EvriNix.DatabaseFramework
{
	public enum ObjectGraphSearchType
	{
		SearchForReferencingObjects,
		SearchForReferencedObjects
	}
}
