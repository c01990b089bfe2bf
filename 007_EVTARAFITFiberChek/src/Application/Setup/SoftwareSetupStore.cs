using EVTARA.FIT.FiberChek.Database;
using EVTARA.FIT.FiberChek.NEW.Settings;

namespace EVTARA.FIT.FiberChek.Application.Setup
{
    // We don't want to mess with the real UserInfo and Settings until we're ready to save
    // All these classes now do is make sure that no matter how many times "GetUserInfo" is called, the same
    // UserInfo is returned. They ignore the userinfo passed into PutUserInfo. Then, when this object is asked
    // CommitChanges, it writes whatever it holds to the actual store.

    class SoftwareSetupUserInfoStore : IUserInfoStore
    {
        private IUserInfoStore _innerStore;

        private UserInfo _sharedUserInfo;

        public SoftwareSetupUserInfoStore(IUserInfoStore innerStore)
        {
            _innerStore = innerStore;
        }

        #region IUserInfoStore Members

        public UserInfo GetUserInfo()
        {
            if (_sharedUserInfo == null)
            {
                _sharedUserInfo = _innerStore.GetUserInfo();
            }
            return _sharedUserInfo;
        }

        public void PutUserInfo(UserInfo userInfo)
        {
            // ignore
        }

        public void CommitChanges()
        {
            if (_sharedUserInfo != null)
            {
                _innerStore.PutUserInfo(_sharedUserInfo);
            }
        }

        #endregion
    }

    class SoftwareSetupStrataSyncInfoStore : IStrataSyncInfoStore
    {
        private IStrataSyncInfoStore _innerStore;

        private StrataSyncInfo _sharedStrataSyncInfo;

        public SoftwareSetupStrataSyncInfoStore(IStrataSyncInfoStore innerStore)
        {
            _innerStore = innerStore;
        }

        #region IStrataSyncInfoStore Members

        public StrataSyncInfo GetStrataSyncInfo()
        {
            if (_sharedStrataSyncInfo == null)
            {
                _sharedStrataSyncInfo = _innerStore.GetStrataSyncInfo();
            }
            return _sharedStrataSyncInfo;
        }

        public void PutStrataSyncInfo(StrataSyncInfo strataSyncInfo)
        {
            _innerStore.PutStrataSyncInfo(strataSyncInfo);
        }

        #endregion
    }
}
