using System;
using System.ComponentModel;

namespace EVTARA.FIT.FiberChek.Database
{
	/// <summary>
	/// Fiber identifier made of a name and an auto incremented index
	/// </summary>
	public interface IFiberID : INotifyPropertyChanged
	{
		string Name { get; set; }
		int Index { get; set; }
		int Increment { get; set; }
	}
}
