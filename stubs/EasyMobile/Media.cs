// Stand-in for the EasyMobile types that the game's EasyMobile/Internal files implement or hold:
// device camera and gallery interfaces and their value types, the gif decoder's callback and the
// real-time multiplayer client's base. Only what those files use.
using System;
using UnityEngine;

namespace EasyMobile
{
    public enum CameraType { }

    public enum ImageFormat { JPG }

    /// A picked or captured media file.
    public class MediaResult { }
}

namespace EasyMobile.Internal.NativeAPIs.Media
{
    internal interface IDeviceCamera
    {
        bool IsCameraAvailable(CameraType cameraType);
        void TakePicture(CameraType cameraType, Action<string, MediaResult> callback);
        void RecordVideo(CameraType cameraType, Action<string, MediaResult> callback);
    }

    internal interface IDeviceGallery
    {
        void Pick(Action<string, MediaResult[]> callback);
        void SaveImage(Texture2D image, string name, ImageFormat format = ImageFormat.JPG, Action<string> callback = null);
        void LoadImage(MediaResult media, Action<string, Texture2D> callback, int maxSize = -1);
    }
}

namespace EasyMobile.Internal.Gif
{
    internal delegate void DecodeCompleteCallback();
}

namespace EasyMobile.Internal.GameServices
{
    /// Base of the real-time multiplayer clients for platforms without one; the message says why.
    internal class UnsupportedRealTimeMultiplayerClient
    {
        protected virtual string mUnavailableMessage => "Real-time multiplayer is not supported on this platform.";
    }
}
