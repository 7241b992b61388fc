using System;
using Android.Content;
using Android.Webkit;

namespace PellaTra.Interfaces
{
    public interface IAuditControlSetPhotoResponse
    {
        void SetPhotoResponse(Intent data, Guid responseId);
    }
}
