using Unity;
using Unity.Builder;

namespace EVTARA.FIT.Applications.Unity
{
	/// <summary>
	/// What is known of one object that the container builds: Unity 5 hands its build context to the
	/// strategies as a struct, so the extension keeps this in its place from the start to the end of the build.
	/// </summary>
	public class BuildUpContext
	{
		public BuildUpContext(ref BuilderContext context)
		{
			Container = context.Container;
			OriginalBuildKey = new NamedTypeBuildKey(context.RegistrationType ?? context.Type, context.Name);
		}

		/// <summary>
		/// Gets the container that builds the object.
		/// </summary>
		public IUnityContainer Container { get; private set; }

		/// <summary>
		/// Gets the type and name that were asked for.
		/// </summary>
		public NamedTypeBuildKey OriginalBuildKey { get; private set; }

		/// <summary>
		/// Gets or sets the object built so far.
		/// </summary>
		public object Existing { get; set; }
	}
}
