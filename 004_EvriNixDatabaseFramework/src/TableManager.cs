using System.Collections.Concurrent;
using Graph = EvriNix.Graphs.DirectedGraph;
using Node = EvriNix.Graphs.DirectedNode<string>;
using static EvriNix.Graphs.Properties.Resources;
namespace EvriNix.DatabaseFramework
{
}
