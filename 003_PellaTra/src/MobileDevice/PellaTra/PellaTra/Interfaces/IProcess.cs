/*
 * Internal contract with a single parameterless Process method.
 */
namespace PellaTra.Interfaces
{
    interface IProcess
    {
         void Process();
    }
}
