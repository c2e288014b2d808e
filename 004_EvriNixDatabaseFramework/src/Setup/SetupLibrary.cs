namespace EvriNix.DatabaseFramework.Setup
{
}
