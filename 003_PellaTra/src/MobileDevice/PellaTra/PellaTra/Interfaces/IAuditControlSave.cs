/*
 * Contract for saving against a response identifier given as a Guid.
 */
using System;

namespace PellaTra.Interfaces
{
    public interface IAuditControlSave
    {
        void Save(System.Guid responseId);
    }
}
