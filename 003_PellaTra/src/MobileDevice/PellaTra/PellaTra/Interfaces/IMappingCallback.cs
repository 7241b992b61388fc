/*
 * Contract that receives a DirectionsResponse object.
 */
using BrataNor;

namespace PellaTra.Interfaces
{
    public interface IMappingCallback
    {
        void SetDirections(DirectionsResponse Directions);
    }
}
