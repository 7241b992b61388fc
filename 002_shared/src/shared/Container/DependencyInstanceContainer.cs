/*
 * Wraps one caller-supplied, non-null object and returns that same reference from every Get.
 */
using System;
using zalbeRex.Interfaces.Container;

namespace zalbeRex.Container
{
  public class DependencyInstanceContainer<TInterface, TClass> : IDependencyInstanceContainer<TInterface, TClass> where TClass : class, TInterface
  {
    private readonly TClass _instance;

    public DependencyInstanceContainer(TClass instance)
    {
      if (instance == null) throw new ArgumentNullException(nameof(instance));

      _instance = instance;
    }

    public TInterface Get()
    {
      return _instance;
    }
  }
}
