using System;

namespace RENRORIX.Contracts
{
    /// <summary>
    /// Service registry; a service can also be registered under a name, so several providers can
    /// share one type.
    /// </summary>
    public interface IMCPServiceContainer
    {
        /// <summary>
        /// The bool result reports whether the registration was accepted.
        /// </summary>
        bool AddService(Type serviceType, object provider);
        bool AddService(Type serviceType, string serviceName, object provider);
        object GetService(Type serviceType, string serviceName);
        object GetService(Type serviceType);
        T GetService<T>();
        bool RemoveService(Type serviceType);
        bool ContainsService(Type serviceType);
        bool ContainsService(Type serviceType, string serviceName);
    }
}
