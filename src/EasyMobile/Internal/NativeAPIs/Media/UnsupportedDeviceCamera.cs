/*
 * Fallback camera for platforms without one: no camera type is reported available, and picture and
 * video requests only log a warning.
 */
using System;
using UnityEngine;

namespace EasyMobile.Internal.NativeAPIs.Media
{
    internal class UnsupportedDeviceCamera : IDeviceCamera
    {
        private const string UnsupportedMessage = "Device camera is not supported on this platform.";

        #region IDeviceCamera implementation

        public bool IsCameraAvailable(CameraType cameraType)
        {
            return false;
        }

        /// <summary>
        /// The callback is never called, so no path or result comes back.
        /// </summary>
        public void TakePicture(CameraType cameraType, Action<string, MediaResult> callback)
        {
            Debug.LogWarning(UnsupportedMessage);
        }

        public void RecordVideo(CameraType cameraType, Action<string, MediaResult> callback)
        {
            Debug.LogWarning(UnsupportedMessage);
        }

        #endregion
    }
}
