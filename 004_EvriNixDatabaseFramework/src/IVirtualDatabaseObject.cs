using System;
using Graph = EvriNix.Graphs.DirectedGraph;
using Node = EvriNix.Graphs.DirectedNode<string>;
namespace EvriNix.DatabaseFramework
{
	public interface IVirtualDatabaseObject : IDatabaseObject
	{
		/// <summary>
		/// Properties here are accessed by name instead of through compiled members.
		/// </summary>
		Object GetPropertyValue(String propertyName);
		void SetPropertyValue(String propertyName, Object propertyValue);
	}
}
