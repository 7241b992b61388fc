/*
 * Registry entry that creates or receives its TClass once, at construction, and returns that
 * shared object from Get, or a fresh new TClass() on each Get after InstancePerRequest is called.
 */
using System;
using zalbeRex.Interfaces.Container;

namespace zalbeRex.Container
{
  internal class DependencyContainer<TInterface, TClass> : IDependencyContainer<TInterface, TClass> where TClass : class, TInterface, new()
  {
    private readonly TClass _lifetimeInstance;
    private bool _instancePerRequest;

    public DependencyContainer(TClass instance = null)
    {
      if (instance == null) instance = new TClass();

      _lifetimeInstance = instance;
    }

    public TInterface Get()
    {
      if (_instancePerRequest) return new TClass();
      return _lifetimeInstance;
    }

    /// <summary>
    /// Ignores the per-request setting and builds a new object through the constructor that matches
    /// param.
    /// </summary>
    public TInterface Get(params object[] param)
    {
      return Activator.CreateInstance(typeof(TClass), param) as TClass;
    }

    public IDependencyContainer<TInterface, TClass> InstancePerRequest()
    {
      _instancePerRequest = true;
      return this;
    }
  }
}
