/*
 * Holds report template file names and a recovery timeout, all as fixed values in code rather than
 * values loaded from storage. They are reached through one shared instance.
 */
namespace EVTARA.FIT.FiberChek.Properties
{
    public class Settings
    {
        /// <summary>
        /// Created when the type is first used, and Default hands back this same object each time.
        /// </summary>
        private static Settings defaultInstance = new Settings();

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        public string Reporting_StandardTemplate
        {
            get
            {
                return "SingleFiberReport.xslt";
            }
        }

        public string Reporting_ConsolidatedTemplate
        {
            get
            {
                return "MultiFiberReport.xslt";
            }
        }

        public string Reporting_DetailViewTemplate
        {
            get
            {
                return "DetailInspectionView.xslt";
            }
        }

        public string Reporting_StandardTempate_BT
        {
            get
            {
                return "SingleFiberReport-BT.xslt";
            }
        }

		public string Reporting_BTAlmeTraTemplate
		{
			get
			{
				return "BTAlmeTraTemplate.xslt";
			}
		}
		
		public int RecoverMicroscopeTimeout
		{
			get {
				// This is a constant 2, and the unit is set by the code that reads it.
				return 2;
			}
		}

        public string Reporting_OpticalTemplate
        {
            get
            {
                return "OpticalPowerReport.xslt";
            }
        }
    }
}
