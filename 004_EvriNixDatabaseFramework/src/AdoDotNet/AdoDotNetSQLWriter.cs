using static EvriNix.DatabaseFramework.AdoDotNetGenericDataTypes;
namespace EvriNix.DatabaseFramework.AdoDotNet
{
}
