/*
 * Contract that takes a Type and returns a bool result.
 */
using System;

namespace PellaTra.Interfaces
{
    public interface IFragmentAdapterCallback
    {
        bool SelectFragmentType(Type TypeToSelect);
    }
}
