/*
 * Reads a typed company setting by key, with a caller-supplied fallback.
 */
namespace zalbeRex.Interfaces
{
  public interface ICompanySetting
  {
    TType GetCompanySetting<TType>(string key, TType defaultIfNotFound);
  }
}
