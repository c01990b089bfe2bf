/*
 * The logout button hands the model's Logout to a background thread, so the click returns at once.
 */
using System;

namespace EVTARA.FIT.FiberChek.Mobile.Setup
{
    public partial class StrataSyncSetupFragment
    {
        private void logoutBtn_Click(object sender, EventArgs e)
        {
            UIApp.BeginInvokeOnBackgroundThread(() => _model.Logout());
        }
    }
}
