using System.ComponentModel;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.FiberChek.Database
{
	/// <summary>
	/// Fiber identifier made of a name and an index that goes up by the increment after each saved report.
	/// </summary>
	public class FiberID : IFiberID
	{
		private string _name = string.Empty;
		private int _index = 1;
		private int _increment = 1;

		public event PropertyChangedEventHandler PropertyChanged;

		public string Name
		{
			get { return _name; }
			set { _name = value; RaisePropertyChanged("Name"); }
		}

		public int Index
		{
			get { return _index; }
			set { _index = value; RaisePropertyChanged("Index"); }
		}

		public int Increment
		{
			get { return _increment; }
			set { _increment = value; RaisePropertyChanged("Increment"); }
		}

		/// <summary>
		/// Moves the index on by the increment.
		/// </summary>
		public void DoIncrement()
		{
			Index = Index + Increment;
		}

		/// <summary>
		/// The name and the index, joined by the given separator (the index alone when there is no name).
		/// </summary>
		public string ToString(string separator)
		{
			return string.IsNullOrEmpty(Name) ? Index.ToInvariantString() : Name + separator + Index.ToInvariantString();
		}

		public override string ToString()
		{
			return ToString(string.Empty);
		}

		private void RaisePropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
