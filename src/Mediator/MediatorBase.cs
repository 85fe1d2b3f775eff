/*
 * Base for the mediators: the typed base holds the view given to the constructor, and the untyped
 * base collects disposables that OnDestroy disposes. The typed base formats ToString from both the
 * mediator and view type names.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using View;

namespace Mediator
{
    public abstract class MediatorBase<T> : MediatorBase where T : ViewBase
    {
        public MediatorBase(T view)
        {
            View = view;
        }

        protected T View { get; private set; }

        public override string ToString()
        {
            return string.Format("Mediator {0} of view {1}", GetType().Name, View.GetType().Name);
        }
    }

    public abstract class MediatorBase: IVfxShower
    {
        /// <summary>
        /// Disposed in the order added, then cleared, so a second OnDestroy has nothing left to
        /// dispose.
        /// </summary>
        private readonly List<IDisposable> disposeOnDestroyBuffer = new List<IDisposable>();
        protected MediatorBase()
        {
            
        }

        public virtual void OnStart()
        {
        }

        public virtual void OnDestroy()
        {
            foreach (var disposable in disposeOnDestroyBuffer)
            {
                disposable.Dispose();
            }
            disposeOnDestroyBuffer.Clear();
        }

        public override string ToString()
        {
            return string.Format("Abstract mediator {0}", GetType().Name);
        }

        /// <summary>
        /// Zero unless overridden; RuntimeMediator returns the view's center.
        /// </summary>
        public virtual Vector3 GetVfxPoint()
        {
            return Vector3.zero;
        }

		public void DisposeAtDestroy(IDisposable disposable)
		{
			// Null disposables are skipped, so a call that returns null can be passed straight in.
			if (disposable != null)
			{
				disposeOnDestroyBuffer.Add(disposable);
			}
		}
	}
}
