using static EvriNix.Graphs.Properties.Resources;
namespace EvriNix.DatabaseFramework
{
}
