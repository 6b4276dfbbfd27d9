/*
 * Bakes the Auth MonoBehaviour into ECS data: one main entity and three extra entities. Two of the
 * extra entities become tween clocks. Each has a timer, output modifier, index range, easing, loop
 * count and loop mode. The main entity and the third extra entity each hold a JopaPivo value with
 * a tween toward an end value.
 */
using UnityEngine;
using TweenDotsGen.Generator;
using TweenDotsGen;
using Unity.Entities;
using Unity.Mathematics;

#pragma warning disable CS0618

public class Auth : UnityEngine.MonoBehaviour {

    private class AuthBaker : Baker<Auth> {

        /// <summary>
        /// The main entity uses Dynamic transform flags. The extra entities use None, so they get
        /// no transform components.
        /// </summary>
        public override void Bake(Auth authoring) {

            // create main entity
            Entity mainEntity = this.GetEntity(TransformUsageFlags.Dynamic);

            // create three entity for tween playback test
            var timer1Entity = this.CreateAdditionalEntity(TransformUsageFlags.None);
            var timer2Entity = this.CreateAdditionalEntity(TransformUsageFlags.None);
            var timer3Entity = this.CreateAdditionalEntity(TransformUsageFlags.None);



            #region 3D transform tween

            // timer 1 config
            this.AddComponent(timer1Entity, new TweenClockTimer { FullTime = 2, RemainTime = 1 });
            // Components added by type only keep default field values, so timer 1 keeps the
            // default easing index while timer 2 sets 4.
            this.AddComponent(timer1Entity, ComponentType.ReadOnly<TweenClockComponents>());
            this.AddComponent(timer1Entity, new TweenClockOutputModifier { Value = 1000 });
            // Timer 1 is given indices 0 to 3 and timer 2 is given 4 to 7. The tween indices 3 and
            // 5 below fall inside these ranges.
            this.AddComponent(timer1Entity, new TweenClockIndexRange() { Value = new int2(0, 3) });
            this.AddComponent(timer1Entity, ComponentType.ReadOnly<TweenClockBaseEasingFunc>());


            this.AddComponent(timer1Entity, ComponentType.ReadOnly<TweenClockLoopCount>());
            this.AddComponent(timer1Entity, ComponentType.ReadOnly<TweenClockLoopMode>());

            // timer 2 config
            this.AddComponent(timer2Entity, new TweenClockTimer { FullTime = 10, RemainTime = 10 });
            // Timer 2 starts with RemainTime equal to FullTime (10 of 10), while timer 1 starts at
            // 1 of 2.
            this.AddComponent(timer2Entity, ComponentType.ReadOnly<TweenClockComponents>());
            this.AddComponent(timer2Entity, new TweenClockOutputModifier { Value = 1000 });
            this.AddComponent(timer2Entity, new TweenClockIndexRange() { Value = new int2(4, 7) });
            this.AddComponent(timer2Entity, new TweenClockBaseEasingFunc { EasingIndex = 4 });
            this.AddComponent(timer2Entity, ComponentType.ReadOnly<TweenClockLoopCount>());
            this.AddComponent(timer2Entity, ComponentType.ReadOnly<TweenClockLoopMode>());
            

            // sub entity for tween values
            this.AddComponent(mainEntity, new JopaPivo());
            this.AddComponent(mainEntity, new TweenForJopaPivo {
                StartValue = new JopaPivo { } ,
                EndValue = new JopaPivo { Zet = 12 },
                Index = 3
            });

            // The third extra entity gets no clock components and holds only a JopaPivo and its
            // tween.
            this.AddComponent(timer3Entity, new JopaPivo());
            this.AddComponent(timer3Entity, new TweenForJopaPivo {
                StartValue = new JopaPivo { } ,
                EndValue = new JopaPivo { Zet = 10 },
                Index = 5
            });

            #endregion

            


        }
    }

   
}
