/*
 * Holds the GC handles for the gif metadata, per-frame metadata and image data, plus the
 * decode-complete callback.
 */
using UnityEngine;
using System.Runtime.InteropServices;
using EasyMobile.Internal.Gif;

namespace EasyMobile.Internal.Gif
{
    internal class GifDecodeResources
    {
        public GCHandle gifMetadataHandle;
        public GCHandle[] frameMetadataHandles;
        public GCHandle[] imageDataHandles;
        public DecodeCompleteCallback completeCallback;
    }
}
