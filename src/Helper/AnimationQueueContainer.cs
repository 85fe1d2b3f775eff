/*
 * Plays animation steps batch by batch: the head batch of the shared queue runs until all its
 * steps complete, then the next batch starts. Each added step triggers a replay the first time it
 * completes.
 */
using System;
using System.Collections.Generic;
using UniRx;

namespace Helper
{
    public class AnimationQueueContainer
    {
        private Queue<List<IAnimationStep>> _animationSteps = new Queue<List<IAnimationStep>>();

        public void AddAnimation(IAnimationStep animationStep)
        {
            animationStep.SetAnimationQueue(_animationSteps);
            animationStep.state.Where(state => state == AnimationState.completed).First().Subscribe(_ =>
            {
                PlayCurrentAnimations();
            });

            PlayCurrentAnimations();
        }

        private void PlayCurrentAnimations()
        {
            if (_animationSteps.Count == 0)
            {
                return;
            }

            // The head batch stays queued until all its steps complete. Example: with batch [a,
            // b], a finishing counts 1 of 2 and keeps the batch; b finishing counts 2 of 2,
            // dequeues it and starts the next. An empty batch is dequeued at once.
            var currentAnimationBatch = _animationSteps.Peek();
            if (currentAnimationBatch == null)
            {
                return;
            }

            var completedAnimationsCount = 0;
            foreach (var animation in currentAnimationBatch)
            {
                if (animation.state.Value == AnimationState.completed)
                {
                    ++completedAnimationsCount;
                }

                if (animation.state.Value == AnimationState.idle)
                {
                    animation.Start();
                }
            }

            if (completedAnimationsCount == currentAnimationBatch.Count)
            {
                _animationSteps.Dequeue();
                PlayCurrentAnimations();
            }
        }
    }
}
