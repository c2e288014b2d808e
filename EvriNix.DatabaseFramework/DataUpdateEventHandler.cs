/*
 * Callback signature that provider SubscribeToDataUpdate and UnsubscribeFromDataUpdate accept.
 */
namespace EvriNix.DatabaseFramework {
    public delegate void DataUpdateEventHandler(object sender, DataUpdateEventArgs args);
} // namespace EvriNix.DatabaseFramework
