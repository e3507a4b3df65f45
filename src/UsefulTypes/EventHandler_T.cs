namespace Evrano.Common.UsefulTypes
{
	using System;

	/// <summary>
	/// Generic delegate, that should be used as cast to IEventSource.
	/// </summary>
	/// <typeparam name="TSender">New event</typeparam>
	/// <typeparam name="TArgs">Subscription state iterator type.</typeparam>
	/// <param name="sender">Newly created event source object</param>
	/// <param name="eventArgs">Subscription state iterator</param>
	/// <remarks>
	/// Design concept was taken from http://msdn.microsoft.com/en-us/library/ms364413(VS.80).aspx.
	/// </remarks>
	public delegate void EventHandler<TSender, TArgs>(TSender sender, TArgs eventArgs) where TArgs : EventArgs;
}
