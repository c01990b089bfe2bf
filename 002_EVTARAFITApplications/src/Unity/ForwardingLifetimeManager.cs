using System;
using Unity.Lifetime;

namespace EVTARA.FIT.Applications.Unity
{
	/// <summary>
	/// Convenience class as a base for lifetime managers which forward everything to another.
	/// </summary>
	/// <remarks>
	///		By default all implemented calls forward to the inner manager.  An inheriting type can override
	///		those calls to perform additional actions.
	///		
	///		NotifyBuildCompleteLifetimeManager builds on this one and will raise an event when a singleton
	///		is created.
	/// </remarks>
	public abstract class ForwardingLifetimeManager : LifetimeManager, ITypeLifetimeManager, IInstanceLifetimeManager
	{
		protected LifetimeManager _innerManager;

		public ForwardingLifetimeManager(LifetimeManager innerManager)
		{
			if (innerManager == null)
			{
				throw new ArgumentNullException("innerManager");
			}

			_innerManager = innerManager;
		}

		public override object GetValue(ILifetimeContainer container = null)
		{
			return _innerManager.GetValue(container);
		}

		public override void RemoveValue(ILifetimeContainer container = null)
		{
			_innerManager.RemoveValue(container);
		}

		public override void SetValue(object newValue, ILifetimeContainer container = null)
		{
			_innerManager.SetValue(newValue, container);
		}
	}

	/// <summary>
	/// A lifetime manager which will raise an event when a singleton instance
	/// is first created.
	/// </summary>
	public class NotifyBuildCompleteLifetimeManager : ForwardingLifetimeManager
	{
		public event Action<object> BuildCompleted;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="eventHandler">Event handler to call when the object is built.</param>
		/// <param name="innerManager">The actual lifetime manager being forwarded to.</param>
		public NotifyBuildCompleteLifetimeManager(Action<object> eventHandler, 
			LifetimeManager innerManager)
			: this(innerManager)
		{
			BuildCompleted += eventHandler;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="innerManager">The object being wrapped.</param>
		public NotifyBuildCompleteLifetimeManager(LifetimeManager innerManager)
			: base(innerManager)
		{ }

		/// <summary>
		/// The SetValue call will notify anyone listening to the BuildCompleted that the 
		/// object has been built and is being set as the singleton value.
		/// </summary>
		/// <param name="newValue">The object being set as the singleton.</param>
		public override void SetValue(object newValue, ILifetimeContainer container = null)
		{
			base.SetValue(newValue, container);

			if (BuildCompleted != null)
			{
				BuildCompleted(newValue);
			}
		}

		protected override LifetimeManager OnCreateLifetimeManager()
		{
			return new NotifyBuildCompleteLifetimeManager(BuildCompleted, _innerManager.CreateLifetimePolicy());
		}
	}
}
