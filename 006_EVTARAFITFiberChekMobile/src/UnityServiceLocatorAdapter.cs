using System;
using System.Collections.Generic;
using CommonServiceLocator;
using Unity;

namespace EVTARA.FIT.FiberChek.Mobile
{
    // Need to adapt the unity container to a service locator.
    // This is provided by the Unity.ServiceLocation library, but
    // this library is not nuget-packaged, and there is no working
    // binary for the dll, so we can't reference it directly.
    // We'll produce the library here as temporary fix.
    // Original source code:
    // https://github.com/unitycontainer/unity/blob/master/src/Microsoft.Practices.Unity.ServiceLocation/UnityServiceLocatorAdapter.cs
    internal class UnityServiceLocatorAdapter : ServiceLocatorImplBase
    {
        private readonly IUnityContainer _unityContainer;

        public UnityServiceLocatorAdapter(IUnityContainer unityContainer)
        {
            _unityContainer = unityContainer;
        }

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
        {
            return _unityContainer.ResolveAll(serviceType);
        }

        protected override object DoGetInstance(Type serviceType, string key)
        {
            return _unityContainer.Resolve(serviceType, key);
        }
    }
}
