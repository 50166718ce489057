// Stand-in for Unity's timeline player (UnityEngine.Playables) and the post-processing stack v1
// (UnityEngine.PostProcessing): a director whose time runs in the frame loop; profiles as data; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    public struct PlayableBinding
    {
        public Object sourceObject { get; set; }
    }

    public class PlayableAsset : ScriptableObject
    {
        public virtual double duration => 0;
        public virtual IEnumerable<PlayableBinding> outputs => Array.Empty<PlayableBinding>();
    }

    public class PlayableDirector : MonoBehaviour
    {
        readonly Dictionary<Object, Object> bindings = new Dictionary<Object, Object>();
        bool playing;
        public PlayableAsset playableAsset { get; set; }
        public double time { get; set; }
        public double duration => playableAsset == null ? 0 : playableAsset.duration;
        public void Play() { time = 0; playing = true; }
        public void Stop() { time = 0; playing = false; }
        /// <summary>
        /// Only records the pair; no track is evaluated here, so the bound object is never driven
        /// the way Unity's director drives it.
        /// </summary>
        public void SetGenericBinding(Object key, Object value) => bindings[key] = value;
        void Update()
        {
            if (!playing) return;
            time += Time.deltaTime;
            if (time >= duration) { time = duration; playing = false; }
        }
    }
}

namespace UnityEngine.PostProcessing
{
    [Serializable]
    public class DepthOfFieldModel
    {
        [Serializable] public struct Settings { public float focusDistance; }
        public Settings settings { get; set; }
    }

    [Serializable]
    public class ColorGradingModel
    {
        [Serializable] public struct BasicSettings { public float postExposure, temperature, tint, hueShift, saturation, contrast; }
        [Serializable] public struct Settings { public BasicSettings basic; }
        public Settings settings { get; set; } = new Settings { basic = new BasicSettings { saturation = 1, contrast = 1 } };
    }

    public class PostProcessingProfile : ScriptableObject
    {
        public DepthOfFieldModel depthOfField = new DepthOfFieldModel();
        public ColorGradingModel colorGrading = new ColorGradingModel();
    }

    public class PostProcessingBehaviour : MonoBehaviour
    {
        public PostProcessingProfile profile;
    }
}

namespace UnityEngine.AddressableAssets
{
    // Only imported by the game (`using`), never called.
    public static class Addressables { }
}
