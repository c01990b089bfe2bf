/*
 * Builds the application's top-level setup tree. The constructor hands the shared services and a
 * localized title to the base class. AddChildren resolves each child setup page from the root
 * Unity container and appends them in a fixed sequence.
 */
using EVTARA.FIT.Applications;
using EVTARA.FIT.Applications.Events;
using EVTARA.FIT.Applications.Setup;
using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Application.OPM;
using EVTARA.FIT.FiberChek.Application.Setup;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.Logging;
using Unity;
using Unity.Resolution;
using ParameterOverride = Unity.Resolution.ParameterOverride;

namespace EVTARA.FIT.FiberChek.Application.Setup
{
	public class SoftwareSetup : SoftwareSetupBase
	{
		public SoftwareSetup(IEventScope eventSvc, ILoggerFactory loggerFactory, IUnityContainer container) : base(eventSvc, loggerFactory, container, new LocalizedString("FiberChekMOBILE Setup"))
		{
		}

		protected override void AddChildren()
		{
			base.AddChild(_rootContainer.Resolve<LanguageSetup>());
			base.AddChild(_rootContainer.Resolve<BluetoothSetup>());
			base.AddChild(_rootContainer.Resolve<MicroscopeSetup>());
			// The profiles page is given FCProCore.DB as its IProfileStore, overriding what the
			// container would otherwise inject for that dependency.
			base.AddChild(_rootContainer.Resolve<PCProfilesSetup>(new DependencyOverride<IProfileStore>(FCProCore.DB)));
			base.AddChild(_rootContainer.Resolve<ReportOptionsSetup>());
			// The OPM page's "availableVoices" constructor argument is forced to an empty array.
			base.AddChild(_rootContainer.Resolve<OPMSoftwareSetup>(new ParameterOverride("availableVoices", new string[0])));
			UserInfoSetup userInfoSetup = _rootContainer.Resolve<UserInfoSetup>();
			userInfoSetup.SetName(new LocalizedString("User Info"));
			base.AddChild(userInfoSetup);
			// A second UserInfoSetup is resolved and labelled "Job Info", and JobInfoSetup below
			// is labelled "Test Info". Each label is set before the page is added.
			userInfoSetup = _rootContainer.Resolve<UserInfoSetup>();
			userInfoSetup.SetName(new LocalizedString("Job Info"));
			base.AddChild(userInfoSetup);
			JobInfoSetup jobInfoSetup = _rootContainer.Resolve<JobInfoSetup>();
			jobInfoSetup.SetName(new LocalizedString("Test Info"));
			base.AddChild(jobInfoSetup);
			base.AddChild(_rootContainer.Resolve<StrataSyncSetup2>());
		}
	}
}
