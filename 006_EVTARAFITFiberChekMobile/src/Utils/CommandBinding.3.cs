/*
 * Binds a two-argument command at a property path to a button. CanExecute drives the button's
 * Enabled state one way through a PropertyBinder. A click runs the command with the two items of
 * the tuple the provider returns.
 */
using System;
using Android.Views;
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Commanding;
using EVTARA.FIT.DotNetCommons.Threading;

namespace EVTARA.FIT.FiberChek.Mobile.Utils
{
	public class CommandBinding<T1, T2> : IDisposable
	{
		private PropertyBinder _binder;
		private View _button;
		private Func<Tuple<T1,T2>> _cmdArgProvider;

		private PropertyAccessor<ICATCommand<T1,T2>> _cmdGetter;

		public CommandBinding(object source, string commandPath, View button, Func<Tuple<T1,T2>> cmdArgProvider)
		{
			if(cmdArgProvider == null)
				throw new ArgumentNullException("cmdArgProvider");

			_binder = new PropertyBinder(source, commandPath + ".CanExecute", button, "Enabled",
				PropertyBinderMode.LeftToRight, null, null, null, ThreadMarshallerService.GetThreadMarshaller());
			_button = button;
			_button.Click += button_Click;

			_cmdArgProvider = cmdArgProvider;

			_cmdGetter = new PropertyAccessor<ICATCommand<T1, T2>>(source, commandPath);
		}

		void button_Click(object sender, EventArgs e)
		{
			var cmd = _cmdGetter.Value;
			if (cmd != null)
			{
				var arg = _cmdArgProvider();
				// A null tuple from the provider runs the command with default(T1) and
				// default(T2), e.g. null and 0 for string and int.
				cmd.Execute(arg == null ? default(T1) : arg.Item1, arg == null ? default(T2) : arg.Item2);
			}
		}

		public void Dispose()
		{
			if (_button != null)
			{
				_button.Click -= button_Click;
			}
			_button = null;
			if (_binder != null)
				_binder.Dispose();
			_binder = null;
			if(_cmdGetter != null)
				_cmdGetter.Dispose();
			_cmdGetter = null;
		}
	}
}
