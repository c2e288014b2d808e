namespace EvriNix.DatabaseFramework
{
}
