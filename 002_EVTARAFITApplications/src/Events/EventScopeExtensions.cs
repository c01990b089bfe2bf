using System;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.Applications.Events
{
	public static class EventScopeExtensions
	{

		/// <summary>
		/// Gets or registers and returns an event
		/// </summary>
		/// <param name="name">The Event's name</param>
		/// <returns></returns>
		public static IEvent GetEvent(this IEventScope svc, Enum name)
		{
			// DO it!!
			return svc.GetEvent(name.FullName());
		}

		/// <summary>
		/// Gets or registers and returns an event
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="name"></param>
		/// <returns></returns>
		public static IEvent<T> GetEvent<T>(this IEventScope svc, Enum name)
		{
			// DO it!!
			return svc.GetEvent<T>(name.FullName());
		}

		/// <summary>
		/// Alt to GetEvent(or rather Register): resolves event only if it's registered yet.
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public static IRaisableEvent GetRaisableEvent(this IEventScope svc, Enum name)
		{
			// Extract
			return svc.GetRaisableEvent(name.FullName());
		}

		/// <summary>
		/// Alt to GetEvent(or rather Register): resolves event only if it's registered yet.
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public static IRaisableEvent<T> GetRaisableEvent<T>(this IEventScope svc, Enum name)
		{
			// Extract
			return svc.GetRaisableEvent<T>(name.FullName());
		}

	}
}
