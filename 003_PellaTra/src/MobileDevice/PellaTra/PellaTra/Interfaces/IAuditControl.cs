/*
 * Contract with a bool Validate check and an untyped SetResponse setter.
 */
namespace PellaTra.Interfaces
{
    public interface IAuditControl
    {
        bool Validate();

        void SetResponse(object response);
    }
}
