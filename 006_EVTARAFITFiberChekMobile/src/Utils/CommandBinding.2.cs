/*
 * Ties a button to a command at a property path on a source object. A PropertyBinder drives the
 * button's Enabled state one way from the command's CanExecute. A click runs the command with an
 * argument from the supplied provider.
 */
using System;
using Android.Views;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.DotNetCommons.Threading;

namespace EVTARA.FIT.FiberChek.Mobile.Utils
{
	public class CommandBinding<T> : IDisposable
	{
		private PropertyBinder _binder;
		private View _button;
		private Func<T> _cmdArgProvider;

		private PropertyAccessor<ICATCommand<T>> _cmdGetter;

		public CommandBinding(object source, string commandPath, View button, Func<T> cmdArgProvider)
		{
			if(cmdArgProvider == null)
				throw new ArgumentNullException("cmdArgProvider");

			_binder = new PropertyBinder(source, commandPath + ".CanExecute", button, "Enabled", PropertyBinderMode.LeftToRight,
				null, null, null, ThreadMarshallerService.GetThreadMarshaller());
			_button = button;
			_button.Click += button_Click;

			_cmdArgProvider = cmdArgProvider;

			_cmdGetter = new PropertyAccessor<ICATCommand<T>>(source, commandPath);
		}

		void button_Click(object sender, EventArgs e)
		{
			// The command is read at click time, so a command swapped on the source after
			// construction is the one that runs; a null command makes the click do nothing.
			var cmd = _cmdGetter.Value;
			if (cmd != null)
			{
				cmd.Execute(_cmdArgProvider());
			}
		}

		public void Dispose()
		{
			if (_button != null)
			{
				_button.Click -= button_Click;
			}
			_button = null;
			if(_binder != null) 
				_binder.Dispose();
			_binder = null;
			if (_cmdGetter != null)
				_cmdGetter.Dispose();
			_cmdGetter = null;
		}
	}
}
