using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Model;
using UniRx;

namespace Helper
{
    public interface IAnimationStep
    {
        /// <summary>
        /// Used for animations queue by UOW modifications result
        /// </summary>
        /// <param name="animationSteps"></param>
        void SetAnimationQueue(Queue<List<IAnimationStep>> animationSteps);

        /// <summary>
        /// This is read-only reactive state: callers can observe it but not set it.
        /// </summary>
        IReadOnlyReactiveProperty<AnimationState> state { get; }

        void Start();

        void Stop(bool completeOnStop);
    }
}
