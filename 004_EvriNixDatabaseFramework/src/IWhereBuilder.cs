using System.Linq.Expressions;
namespace EvriNix.DatabaseFramework
{
}
