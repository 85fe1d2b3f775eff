/*
 * Base for controllers with an OnBind, OnStart, OnDestroy lifecycle around the core provider given
 * at construction. Subclasses hand subscriptions to DisposeAtDestroy. OnDestroy disposes them in
 * the order they were added, then empties the list, so a later bind and start cycle begins with
 * none. FindView looks views up through the core context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core;
using Model;
using UnityEngine;
using View;
using Object = UnityEngine.Object;

namespace Controller
{
    public class ControllerBase
    {
        private readonly List<IDisposable> disposeAtDestoryBuffer = new List<IDisposable>();

	    protected ControllerBase(ICoreProvider coreProvider)
        {
            Core = coreProvider;
        }

        protected ICoreProvider Core { get; private set; }

        public virtual void OnBind()
        {
        }

	    public virtual void OnStart()
	    {
	    }

		public virtual void OnDestroy()
		{
		    foreach (var d in disposeAtDestoryBuffer)
		    {
		        d.Dispose();
		    }
		    disposeAtDestoryBuffer.Clear();
		}

	    public void DisposeAtDestroy(IDisposable disposable)
	    {
	        disposeAtDestoryBuffer.Add(disposable);
	    }

        protected T FindView<T>() where T : ViewBase
        {
            return Core.Context.FindObjectOfType<T>();
        }

        protected T FindView<T>(Func<T, bool> predicate) where T : ViewBase
        {
            return Core.Context.FindObjectsOfType<T>().FirstOrDefault(predicate);
        }
    }
}
