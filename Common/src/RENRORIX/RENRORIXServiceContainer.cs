using System;
using System.Collections.Generic;
using RENRORIX.Contracts;

namespace RENRORIX
{
    /// <summary>
    /// Services keyed by type, or by type plus name. Every call does a linear search under one
    /// lock.
    /// </summary>
    public class RENRORIXServiceContainer : IServiceProvider, IMCPServiceContainer
    {
        protected object _containerLock = new object();
        private log4net.ILog _Log;

        public RENRORIXServiceContainer(log4net.ILog logger)
        {
            _Log = logger;
        }

        struct ServiceObject
        {
            public Type serviceType;
            public string serviceName;
            public object service;
        }

        private List<ServiceObject> services = new List<ServiceObject>();

        #region IServiceProviderExt Members
        /// <summary>
        /// Add a new service to the provider.  Will fail (return false) if the service type has already
        /// been registered.
        /// </summary>
        /// <param name="serviceType">interface type</param>
        /// <param name="provider">class that implements the interface</param>
        /// <returns>true if it worked, false if serviceType is already registered in the container</returns>
        public bool AddService(Type serviceType, object provider)
        {
            // Checks type only, so this rejects a type already registered under any name.
            lock (_containerLock)
            {
                foreach (ServiceObject service in services)
                {
                    if (service.serviceType == serviceType)
                    {
                        // Logs through log4net when a logger was given, otherwise to the console.
                        if (_Log != null)
                            _Log.Error(String.Format("The service container already has a service provider of type {0}.", service.serviceType));
                        else
                            Console.WriteLine(String.Format("The service container already has a service provider of type {0}.", service.serviceType));
                        return false;
                    }
                }
                // Registered with an empty name, so GetService(type, string.Empty) finds it too.
                ServiceObject newService = new ServiceObject()
                {
                    serviceName = string.Empty,
                    service = provider,
                    serviceType = serviceType
                };
                services.Add(newService);
            }
            return true;
        }

        /// <summary>
        /// One type can be registered under several names. Only an exact type-and-name pair is
        /// rejected. A null name matches only null.
        /// </summary>
        public bool AddService(Type serviceType, string serviceName, object provider)
        {
            lock (_containerLock)
            {
                foreach (ServiceObject service in services)
                {
                    if (service.serviceType == serviceType && service.serviceName == serviceName)
                    {
                        if (_Log != null)
                            _Log.Error(String.Format("The service container already has a service provider of type {0}, with a name of '{1}'", service.serviceType, service.serviceName));
                        else
                            Console.WriteLine(String.Format("The service container already has a service provider of type {0}, with a name of '{1}'", service.serviceType, service.serviceName));
                        return false;
                    }
                }
                ServiceObject newService = new ServiceObject()
                {
                    serviceName = serviceName,
                    service = provider,
                    serviceType = serviceType
                };
                services.Add(newService);
            }
            return true;
        }

        /// <summary>
        /// Find a provider that has been registered for the given service type.
        /// </summary>
        /// <param name="serviceType">the interface type to find</param>
        /// <param name="serviceName">the name of the service</param>
        /// <returns>the object that was registered for this interface type, or null if it hasn't been registered</returns>
        public object GetService(Type serviceType, string serviceName)
        {
            lock (_containerLock)
            {
                foreach (ServiceObject service in services)
                {
                    // Type must match exactly; base types and interfaces are not searched. The
                    // name comparison is case-sensitive.
                    if (service.serviceType == serviceType
                        && service.serviceName == serviceName)
                        return service.service;
                }
            }
            return null;
        }

        /// <summary>
        /// Find a provider that has been registered for the given service type.
        /// </summary>
        /// <param name="serviceType">the interface type to find</param>
        /// <returns>the object that was registered for this interface type, or null if it hasn't been registered</returns>
        public object GetService(Type serviceType)
        {
            lock (_containerLock)
            {
                foreach (ServiceObject service in services)
                {
                    // Matches on type alone and returns the earliest registration of that type,
                    // whatever its name.
                    if (service.serviceType == serviceType)
                        return service.service;
                }
            }
            return null;
        }

        public T GetService<T>()
        {
            // An unregistered type gives default(T), which is null for reference types. A
            // registered object that is not a T makes the cast throw InvalidCastException.
            object service = this.GetService(typeof(T));
            if (service != null)
            {
                return (T)service;
            }
            return default(T);
        }

        public bool RemoveService(Type serviceType)
        {
            lock (_containerLock)
            {
                // Removes only the earliest registration of the type. Other named registrations of
                // it remain.
                for (int i = 0; i < services.Count; ++i)
                {
                    if (services[i].serviceType == serviceType)
                    {
                        services.RemoveAt(i);
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Determine if a given service type has been registered.
        /// </summary>
        /// <param name="serviceType">the interface type to find</param>
        /// <returns>true if registered</returns>
        public bool ContainsService(Type serviceType)
        {
            lock (_containerLock)
            {
                foreach (ServiceObject service in services)
                {
                    // True if any registration of the type exists, named or unnamed.
                    if (service.serviceType == serviceType)
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Determine if a given service type has been registered.
        /// </summary>
        /// <param name="serviceType">the interface type to find</param>
        /// <param name="serviceName">the name of the service</param>
        /// <returns>true if registered</returns>
        public bool ContainsService(Type serviceType, string serviceName)
        {
            lock (_containerLock)
            {
                foreach (ServiceObject service in services)
                {
                    if (service.serviceType == serviceType
                        && service.serviceName == serviceName)
                        return true;
                }
            }
            return false;
        }

        #endregion
    }
}
