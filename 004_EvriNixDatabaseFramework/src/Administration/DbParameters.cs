using CultureInfo = System.Globalization.CultureInfo;
namespace EvriNix.DatabaseFramework.Administration
{
}
