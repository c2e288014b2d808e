#region Using Directives

using System.Linq;

#endregion

namespace EvriNix.DatabaseFramework
{
    public abstract partial class BaseAbstractObjectProvider<T>
    {
        #region Event handlers

        /// <summary>
        /// Gets or sets the Database update event handler.
        /// </summary>
        public DataUpdateEventHandler DataUpdate = null;

        /// <summary>
        /// Triggers the Database update event - i.e. based on current value of DatabaseUpdateEvent.
        /// </summary>
        /// <param name="operation">The current operation.</param>
        public void TriggerDataUpdate(CrudOperation operation)
        {
            // The handler is copied first so a concurrent unsubscribe cannot turn it null between
            // the check and the call.
            var handler = this.DataUpdate;
            if (handler != null)
            {
                DataUpdateEventArgs args = new DataUpdateEventArgs(operation);
                handler(this, args);
            }
        }

        /// <summary>
        /// Subscribes an event handler to the DataUpdate event, which is triggered on CRUD operations.
        /// </summary>
        /// <param name="handler">The event handler to subscribe.</param>
        public void SubscribeToDataUpdate(DataUpdateEventHandler handler)
        {
            // DataUpdate is a public field, so these methods add and remove handlers but do not
            // prevent direct assignment.
            this.DataUpdate += handler;
        }

        /// <summary>
        /// Unsubscribes an event handler from the DataUpdate event.
        /// </summary>
        /// <param name="handler">The event handler to unsubscribe.</param>
        public void UnsubscribeFromDataUpdate(DataUpdateEventHandler handler)
        {
            this.DataUpdate -= handler;
        }

        #endregion
    }
}
