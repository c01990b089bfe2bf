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
			base.AddChild((ISetupGroup) (_rootContainer.Resolve<LanguageSetup>()));
			base.AddChild((ISetupGroup) (_rootContainer.Resolve<BluetoothSetup>()));
			base.AddChild((ISetupGroup) (_rootContainer.Resolve<MicroscopeSetup>()));
			base.AddChild((ISetupGroup)_rootContainer.Resolve<PCProfilesSetup>(new DependencyOverride<IProfileStore>(FCProCore.DB)));
			base.AddChild((ISetupGroup) (_rootContainer.Resolve<ReportOptionsSetup>()));
			base.AddChild((ISetupGroup) (_rootContainer.Resolve<OPMSoftwareSetup>(new ParameterOverride("availableVoices", new string[0]))));
			UserInfoSetup userInfoSetup = _rootContainer.Resolve<UserInfoSetup>();
			userInfoSetup.SetName(new LocalizedString("User Info"));
			base.AddChild((ISetupGroup) (userInfoSetup));
			userInfoSetup = _rootContainer.Resolve<UserInfoSetup>();
			userInfoSetup.SetName(new LocalizedString("Job Info"));
			base.AddChild((ISetupGroup)userInfoSetup);
			JobInfoSetup jobInfoSetup = _rootContainer.Resolve<JobInfoSetup>();
			jobInfoSetup.SetName(new LocalizedString("Test Info"));
			base.AddChild((ISetupGroup) (jobInfoSetup));
			base.AddChild((ISetupGroup) (_rootContainer.Resolve<StrataSyncSetup2>()));
		}
	}
}
