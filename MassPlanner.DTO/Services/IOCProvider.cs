using System;
using StructureMap;

namespace MassPlanner.DTO.Services
{
    /// <summary>
    /// Thin access point to the StructureMap container (ObjectFactory). The main program registers
    /// its singletons once through Register; the Control Center calls ObjectFactory.Initialize
    /// itself and resolves through Instance as well.
    /// </summary>
    public class IOCProvider
    {
        private static readonly IOCProvider _instance = new IOCProvider();

        public static IOCProvider Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Replaces the whole container configuration with the given registrations.
        /// </summary>
        public void Register(Action<IInitializationExpression> registrations)
        {
            ObjectFactory.Initialize(registrations);
        }

        /// <summary>
        /// Resolves T; a type registered with ForSingletonOf gives the same instance on every call.
        /// </summary>
        public T Get<T>()
        {
            return ObjectFactory.GetInstance<T>();
        }
    }
}
