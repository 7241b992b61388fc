/*
 * Contract for an expandable list bound to a source list, with Build and expansion of an entry by
 * index or by name.
 */
using System.Collections.Generic;

namespace zalbeRex.Interfaces.Controls
{
  public interface IControlAlleriaExpandableList<TData> : IControl where TData : class
  {
    IList<TData> SourceData { get; }
    IControlAlleriaExpandableList<TData> SetSource(IList<TData> source);
    void Build();
    void Expand(int index);
    void Expand(string name);
  }
}
