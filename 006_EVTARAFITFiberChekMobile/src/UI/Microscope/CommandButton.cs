using System;
using Android.Content;
using Android.Util;
using EVTARA.FIT.Applications;
using EVTARA.FIT.DotNetCommons.Threading;
using EVTARA.FIT.FiberChek.Mobile.Utils;

namespace EVTARA.FIT.FiberChek.Mobile.UI.Microscope
{
    /// <summary>
    /// A microscope bar button bound to a model: a command (enabled while it can execute, run on a tap, with the
    /// argument its provider gives) and a selection (the button shown activated while the model's value converts to true).
    /// </summary>
    public class CommandButton : CustomButton
    {
        private IDisposable _commandBinding;
        private IDisposable _selectionBinding;

        public CommandButton(Context c, IAttributeSet a) : base(c, a) { }

        public void SetCommandBinding(object source, string commandPath, bool invokeCmd = true)
        {
            ClearCommandBinding();
            _commandBinding = new CommandBinding(source, commandPath, this, invokeCmd);
        }

        public void SetCommandBinding<T>(object source, string commandPath, Func<T> cmdArgProvider)
        {
            ClearCommandBinding();
            _commandBinding = new CommandBinding<T>(source, commandPath, this, cmdArgProvider);
        }

        public void SetCommandBinding<T1, T2>(object source, string commandPath, Func<Tuple<T1, T2>> cmdArgProvider)
        {
            ClearCommandBinding();
            _commandBinding = new CommandBinding<T1, T2>(source, commandPath, this, cmdArgProvider);
        }

        public void ClearCommandBinding()
        {
            if (_commandBinding != null)
                _commandBinding.Dispose();
            _commandBinding = null;
        }

        public void SetSelectionBinding(object source, string propertyPath, Func<object, bool> isSelected)
        {
            ClearSelectionBinding();
            _selectionBinding = new PropertyBinder(source, propertyPath, this, "Activated", PropertyBinderMode.OneWay,
                v => isSelected(v), null, null, ThreadMarshallerService.GetThreadMarshaller());
        }

        public void ClearSelectionBinding()
        {
            if (_selectionBinding != null)
                _selectionBinding.Dispose();
            _selectionBinding = null;
        }
    }
}
