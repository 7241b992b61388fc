/*
 * A small dependency container with two registries keyed by the abstraction type. One registry
 * holds DependencyContainer entries that create or hold a TClass, and the other holds
 * DependencyInstanceContainer entries that wrap a supplied object. Register calls add an entry
 * only when the key is new. A repeat call returns the existing entry cast to the requested generic
 * types, which gives null if TClass differs. Resolve checks the type registry first, then the
 * instance registry, and returns null when neither has the key.
 */
using System;
using System.Collections.Generic;
using zalbeRex.Interfaces.Container;

namespace zalbeRex.Container
{
  public class AlleriaContainer
  {
    private readonly Dictionary<Type, IDependencyContainer<object, object>> _registeredTypes = new Dictionary<Type, IDependencyContainer<object, object>>();
    private readonly Dictionary<Type, IDependencyInstanceContainer<object, object>> _instanceTypes = new Dictionary<Type, IDependencyInstanceContainer<object, object>>();

    public IDependencyContainer<TRegistree, TClass> RegisterType<TRegistree, TClass>() where TRegistree : class where TClass : class, TRegistree, new()
    {
      if (_registeredTypes.ContainsKey(typeof(TRegistree))) return _registeredTypes[typeof(TRegistree)] as IDependencyContainer<TRegistree, TClass>;

      var registeredType = new DependencyContainer<TRegistree, TClass>();
      _registeredTypes.Add(typeof(TRegistree), registeredType);

      return registeredType;
    }

    /// <summary>
    /// The given instance becomes the lifetime object; a null argument makes DependencyContainer
    /// build one with new TClass().
    /// </summary>
    public IDependencyContainer<TRegistree, TClass> RegisterType<TRegistree, TClass>(TClass instance) where TRegistree : class where TClass : class, TRegistree, new()
    {
      if (_registeredTypes.ContainsKey(typeof(TRegistree))) return _registeredTypes[typeof(TRegistree)] as IDependencyContainer<TRegistree, TClass>;

      var registeredType = new DependencyContainer<TRegistree, TClass>(instance);
      _registeredTypes.Add(typeof(TRegistree), registeredType);

      return registeredType;
    }

    public IDependencyInstanceContainer<TRegistree, TClass> RegisterInstance<TRegistree, TClass>(TClass instance) where TRegistree : class where TClass : class, TRegistree
    {
      // Null is rejected before the duplicate check, so it throws even when the key is already
      // registered.
      if (instance == null) throw new ArgumentNullException(nameof(instance));
      if (_instanceTypes.ContainsKey(typeof(TRegistree))) return _instanceTypes[typeof(TRegistree)] as IDependencyInstanceContainer<TRegistree, TClass>;

      var registeredType = new DependencyInstanceContainer<TRegistree, TClass>(instance);
      _instanceTypes.Add(typeof(TRegistree), registeredType);

      return registeredType;
    }

    public TRegistree Resolve<TRegistree>() where TRegistree : class
    {
      // A type registered both ways always resolves from the type registry.
      if (_registeredTypes.ContainsKey(typeof(TRegistree))) return _registeredTypes[typeof(TRegistree)].Get() as TRegistree;
      if (_instanceTypes.ContainsKey(typeof(TRegistree))) return _instanceTypes[typeof(TRegistree)].Get() as TRegistree;

      return default(TRegistree);
    }

    /// <summary>
    /// Passes param to the entry's Get, which builds a new object through a matching constructor on
    /// every call; instance registrations are not consulted, so they give null here.
    /// </summary>
    public TRegistree Resolve<TRegistree>(params object[] param) where TRegistree : class
    {
      if (_registeredTypes.ContainsKey(typeof(TRegistree))) return _registeredTypes[typeof(TRegistree)].Get(param) as TRegistree;

      return default(TRegistree);
    }
  }
}
