using Graph = EvriNix.Graphs.DirectedGraph;
using Node = EvriNix.Graphs.DirectedNode<string>;
namespace EvriNix.DatabaseFramework
{
	/// <summary>
	/// Chooses the direction of traversal across object references.
	/// </summary>
	public enum ObjectGraphSearchType
	{
		SearchForReferencingObjects,
		SearchForReferencedObjects
	}
}
