/*
 * Success flag plus string payload; a default value holds false and null.
 */
namespace PellaTra.Fragments
{
    public struct DecodeResult
    {
        public bool IsSuccess;
        public string[] Payload;
    }
}
