/*
 * Loops one in-air clip through a playable graph, timed from predicted data. PreparePredictedData
 * advances a normalized phase in InAirAnimationData while the character is off the ground and
 * resets it on landing, and PrepareFrame turns that phase back into clip time. Initialize must run
 * first to set the controller and the clip.
 */
using Unity.NetCode.Hybrid;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Playables;
using Unity.NetCode;
using Unity.Transforms;
using DORVILIN.Components;

namespace Samples.HelloNetcode.Hybrid
{
    public class InAirGhostPlayableBehaviour : GhostPlayableBehaviour
    {
        GhostAnimationController m_controller;
        AnimationClipPlayable m_clip;

        public override void PreparePredictedData(NetworkTick serverTick, float deltaTime, bool isRollback)
        {
            ref var data = ref m_controller.GetPlayableDataRef<InAirAnimationData>();

            var firstPerson = m_controller.GetEntityComponentData<FirstPersonCharacterControl>();
            if (firstPerson.OnGround == 0)
            {
                var transform = m_controller.GetEntityComponentData<LocalTransform>();
                m_controller.SetEntityComponentData(transform);
            }

            // Phase is a 0 to 1 fraction of the clip. For example, a 0.5 s clip and a 0.1 s step
            // add 0.2, and 0.9 wraps to 0.1.
            if (firstPerson.OnGround != 0)
                data.Phase = 0f;
            else
                data.Phase = Mathf.Repeat(data.Phase + deltaTime / (float)m_clip.GetDuration(), 1f);
        }

        public override void PrepareFrame(Playable playable, FrameData info)
        {
            var data = m_controller.GetPlayableData<InAirAnimationData>();
            // Converts phase to seconds, so the clip follows the predicted phase rather than the
            // graph's own clock.
            m_clip.SetTime(data.Phase * m_clip.GetDuration());
            base.PrepareFrame(playable, info);
        }

        public void Initialize(GhostAnimationController controller, PlayableGraph graph, Playable owner, AnimationClip clip, AnimationClip aimClip)
        {
            m_controller = controller;
            m_clip = AnimationClipPlayable.Create(graph, clip);
            m_clip.SetDuration(clip.length);
            // A layer mixer with one input at full weight connects the clip to the owner's single
            // input.
            var mixer = AnimationLayerMixerPlayable.Create(graph, 0);
            var idx = mixer.AddInput(m_clip, 0);
            mixer.SetInputWeight(idx, 1f);

            owner.SetInputCount(1);
            graph.Connect(mixer, 0, owner, 0);
            owner.SetInputWeight(0, 1f);
        }
    }
}
