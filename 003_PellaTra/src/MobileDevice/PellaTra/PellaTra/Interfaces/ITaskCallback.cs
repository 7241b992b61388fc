/*
 * Contract told the TaskEnum when a task starts, and the TaskEnum with a string result when it
 * completes.
 */
using PellaTra.Tasks;
using Java.Lang;

namespace PellaTra.Interfaces
{
    public interface ITaskCallback
    {
        void TaskStarted(TaskEnum TaskEnum);
        void TaskCompleted(TaskEnum TaskEnum, string Result);
    }
}
