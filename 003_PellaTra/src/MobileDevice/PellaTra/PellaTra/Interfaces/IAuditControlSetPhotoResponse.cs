/*
 * Contract that sets a photo response from an Android Intent and a Guid.
 */
using System;
using Android.Content;

namespace PellaTra.Interfaces
{
    public interface IAuditControlSetPhotoResponse
    {
        void SetPhotoResponse(Intent data, Guid responseId);
    }
}
