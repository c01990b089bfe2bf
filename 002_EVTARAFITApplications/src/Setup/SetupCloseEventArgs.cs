namespace EVTARA.FIT.Applications.Setup
{
	public class SetupCloseEventArgs
	{
		public SetupCloseEventArgs(ISetupGroup source, bool commitChanges)
		{
			Source = source;
			CommitChanges = commitChanges;
		}

		/// <summary>
		/// Gets the setup group object which had its close button clicked.
		/// </summary>
		public ISetupGroup Source
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets whether the close command should commit the changes.  If no, it should
		/// explicitly roll back any changes, if yes it should commit.  The bottom line, however, is that
		/// if you have code in the "Closed" event which does other actions you should assume your setup
		/// code's state is already fully committed as if this parameter were true.
		/// </summary>
		public bool CommitChanges
		{
			get;
			private set;
		}
	}
}
