using Graph = EvriNix.Graphs.DirectedGraph;
using Node = EvriNix.Graphs.DirectedNode<string>;
using static EvriNix.Graphs.Properties.Resources;
using System.Diagnostics.CodeAnalysis;
namespace EvriNix.DatabaseFramework
{
}
