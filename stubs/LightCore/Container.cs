// Stand-in for the LightCore dependency-injection container, which no package registry serves.
// It holds only what the program calls: the two Resolve forms of IContainer, and a Container
// built from a service collection. The work is handed on to Microsoft.Extensions.DependencyInjection.
using System;
using Microsoft.Extensions.DependencyInjection;

namespace LightCore
{
    public interface IContainer
    {
        T Resolve<T>();

        T Resolve<T>(params object[] arguments);
    }

    public class Container : IContainer
    {
        private readonly IServiceProvider _provider;

        /// <summary>
        /// Registers the container itself, so that the services can take IContainer in their
        /// constructors.
        /// </summary>
        public Container(IServiceCollection services)
        {
            services.AddSingleton<IContainer>(this);
            _provider = services.BuildServiceProvider();
        }

        /// <summary>
        /// Gives default(T) for a type that is not registered.
        /// </summary>
        public T Resolve<T>()
        {
            return (T)_provider.GetService(typeof(T));
        }

        /// <summary>
        /// Builds a new instance whose constructor takes the arguments besides the registered
        /// services.
        /// </summary>
        public T Resolve<T>(params object[] arguments)
        {
            return ActivatorUtilities.CreateInstance<T>(_provider, arguments);
        }
    }
}
