using System.Runtime.CompilerServices;
using static EvriNix.Graphs.Properties.Resources;
namespace EvriNix.DatabaseFramework
{
}
