/*
 * Getter and setter pairs for a photo's full path string and its Guid file name.
 */
using System;

namespace PellaTra.Interfaces
{
    public interface IPhotoCallback
    {
        string GetPhotoFullPath();
        void SetPhotoFullPath(string PhotoFullPath);
        Guid GetPhotoFileName();
        void SetPhotoFileName(Guid PhotoFileName);
    }
}
