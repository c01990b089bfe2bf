/*
 * Binds a command's CanExecute at the given path to the button's Enabled state. Only when
 * shouldInvokeCmd is true does a click also fetch and run the command; otherwise clicks are not
 * handled here and _cmdGetter stays null.
 */
using Android.Views;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.DotNetCommons.Threading;
using System;

namespace EVTARA.FIT.FiberChek.Mobile.Utils
{
	public class CommandBinding : IDisposable
	{
		private PropertyBinder _binder;
		private View _button;

		private PropertyAccessor<ICATCommand> _cmdGetter;

		public CommandBinding(object source, string commandPath, View button, bool shouldInvokeCmd = false)
		{
			_binder = new PropertyBinder(source, commandPath + ".CanExecute", button, "Enabled", PropertyBinderMode.LeftToRight,
				null, null, null, ThreadMarshallerService.GetThreadMarshaller());
			_button = button;

			if (shouldInvokeCmd)
			{
				_button.Click += button_Click;
				_cmdGetter = new PropertyAccessor<ICATCommand>(source, commandPath);
			}
		}

		void button_Click(object sender, EventArgs e)
		{
			var cmd = _cmdGetter.Value;
			if (cmd != null)
			{
				cmd.Execute();
			}
		}

		public void Dispose()
		{
			if (_button != null)
			{
				_button.Click -= button_Click;
			}
			// The null checks and the nulling of each field let Dispose run more than once without
			// error.
			_button = null;
			if(_binder != null) 
				_binder.Dispose();
			_binder = null;
			if(_cmdGetter != null)
				_cmdGetter.Dispose();
			_cmdGetter = null;
		}
	}
}
