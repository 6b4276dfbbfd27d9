// Stand-in for Unity's animation and audio types (Animator, legacy Animation, AnimationClip, Playables, AudioSource, AudioMixer): they keep what is set and play nothing.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode { Once = 1, Loop = 2, ClampForever = 8 }
    public enum AnimationCullingType { AlwaysAnimate = 0 }

    public class AnimationClip : Object
    {
        public float length { get; protected set; }
        /// <summary>
        /// This is empty here, so the GameObject is left as it was. Unity poses it at the given
        /// time of the clip.
        /// </summary>
        public void SampleAnimation(GameObject go, float time) { }
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; protected set; } = Array.Empty<AnimationClip>();
    }

    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
    }

    public sealed class AnimationState
    {
        public AnimationClip clip { get; }
        public string name { get; set; }
        public bool enabled { get; set; }
        public float weight { get; set; }
        public int layer { get; set; }
        public WrapMode wrapMode { get; set; }
        public float time { get; set; }
        public float speed { get; set; } = 1f;
    }

    // Clips are never added here, so it holds none.
    public sealed class Animation : Behaviour, IEnumerable
    {
        public bool playAutomatically { get; set; } = true;
        public AnimationCullingType cullingType { get; set; }
        public AnimationState this[string name] => null;
        public int GetClipCount() => 0;
        public bool Play(string animation) => false;
        public void Stop() { }
        public void Sample() { }
        public IEnumerator GetEnumerator() => Array.Empty<AnimationState>().GetEnumerator();
    }

    public class AudioClip : Object { }

    public sealed class AudioSource : Behaviour
    {
        public float volume { get; set; } = 1f;
        public void Play() { }
        public void Stop() { }
        public void Pause() { }
        public void UnPause() { }
        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) { }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> values = new();
        /// <summary>
        /// This stub accepts any name and always returns true. Unity returns false when the mixer
        /// exposes no parameter of that name.
        /// </summary>
        public bool SetFloat(string name, float value) { values[name] = value; return true; }
    }
}

namespace UnityEngine.Playables
{
    public sealed class PlayableNode
    {
        internal double duration;
        internal readonly List<(PlayableNode input, float weight)> inputs = new();
    }
    public interface IPlayable { PlayableNode GetHandle(); }
    public struct FrameData { }
    public struct Playable : IPlayable
    {
        internal PlayableNode node;
        public PlayableNode GetHandle() => node ??= new PlayableNode();
    }
    public struct PlayableGraph
    {
        public bool Connect<U, V>(U source, int sourceOutputPort, V destination, int destinationInputPort) where U : struct, IPlayable where V : struct, IPlayable
        {
            var d = destination.GetHandle().inputs;
            while (d.Count <= destinationInputPort) d.Add((null, 0f));
            d[destinationInputPort] = (source.GetHandle(), d[destinationInputPort].weight);
            return true;
        }
    }
    public class PlayableBehaviour
    {
        public virtual void PrepareFrame(Playable playable, FrameData info) { }
    }
    public static class PlayableExtensions
    {
        public static void SetInputCount<U>(this U playable, int value) where U : struct, IPlayable
        {
            var l = playable.GetHandle().inputs;
            while (l.Count < value) l.Add((null, 0f));
            if (l.Count > value) l.RemoveRange(value, l.Count - value);
        }
        public static void SetInputWeight<U>(this U playable, int inputIndex, float weight) where U : struct, IPlayable
        {
            var l = playable.GetHandle().inputs;
            if (inputIndex >= 0 && inputIndex < l.Count) l[inputIndex] = (l[inputIndex].input, weight);
        }
        public static int AddInput<U, V>(this U playable, V sourcePlayable, int sourceOutputIndex, float weight = 0f) where U : struct, IPlayable where V : struct, IPlayable
        {
            var l = playable.GetHandle().inputs;
            l.Add((sourcePlayable.GetHandle(), weight));
            return l.Count - 1;
        }
        public static double GetDuration<U>(this U playable) where U : struct, IPlayable => playable.GetHandle().duration;
        public static void SetDuration<U>(this U playable, double value) where U : struct, IPlayable => playable.GetHandle().duration = value;
        /// <summary>
        /// The value is dropped, so no playable keeps a time here. Unity sets the playable's local
        /// time.
        /// </summary>
        public static void SetTime<U>(this U playable, double value) where U : struct, IPlayable { }
    }
}

namespace UnityEngine.Animations
{
    using UnityEngine.Playables;
    public struct AnimationClipPlayable : IPlayable
    {
        PlayableNode node;
        public PlayableNode GetHandle() => node;
        public static AnimationClipPlayable Create(PlayableGraph graph, AnimationClip clip) => new() { node = new PlayableNode { duration = clip != null ? clip.length : 0 } };
    }
    public struct AnimationLayerMixerPlayable : IPlayable
    {
        PlayableNode node;
        public PlayableNode GetHandle() => node;
        public static AnimationLayerMixerPlayable Create(PlayableGraph graph, int inputCount = 0) { var p = new AnimationLayerMixerPlayable { node = new PlayableNode() }; p.SetInputCount(inputCount); return p; }
    }
}
