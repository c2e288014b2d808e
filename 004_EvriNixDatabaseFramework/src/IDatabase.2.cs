using System;
namespace EvriNix.DatabaseFramework
{
	/// <summary>
	/// Event handler to attach in order to receive SQL error notifications.
	/// </summary>
	/// <param name="sender">The sender.</param>
	/// <param name="query">The query.</param>
	/// <param name="error">The error.</param>
	public delegate void SqlErrorEventHandler(Object sender, String query, String error);
}
