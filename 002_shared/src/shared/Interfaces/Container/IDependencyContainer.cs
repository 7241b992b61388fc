/*
 * Contracts for the container's two entry kinds: constructible registrations that can switch to
 * per-request creation, and fixed-instance registrations.
 */
namespace zalbeRex.Interfaces.Container
{
  public interface IDependencyContainer<out TInterface, out TClass> where TClass : class, new()
  {
    TInterface Get();
    TInterface Get(params object[] param);
    IDependencyContainer<TInterface, TClass> InstancePerRequest();
  }

  public interface IDependencyInstanceContainer<out TInterface, out TClass> where TClass : class
  {
    TInterface Get();
  }
}
