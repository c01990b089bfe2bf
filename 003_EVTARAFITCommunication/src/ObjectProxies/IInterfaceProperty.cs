/*
 * Declares a property that can be read and watched for changes. It can be set either by a plain
 * request or by a call that returns a bool and takes a timeout.
 */
using System.ComponentModel;

namespace EVTARA.FIT.Communication.ObjectProxies
{
	public interface IInterfaceProperty<T> : IReadOnlyInterfaceProperty<T>, IReceivedMessageHandler, INotifyPropertyChanged
	{
		void	RequestSetValue	(T value);
		
		bool 	SetValue		(T value, int timeout = -1);
	}
}
