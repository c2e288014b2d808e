using static EvriNix.DatabaseFramework.Administration.TableDefFileUtilities;
namespace EvriNix.DatabaseFramework.Administration
{
}
