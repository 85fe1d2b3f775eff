/*
 * Base for UI views that wraps showing and hiding, with optional transitions that fire OnShow and
 * OnHide. It also provides RectTransform size and centre helpers and disposes registered
 * IDisposables whenever the object is disabled. Subclasses add cleanup by overriding ClenupEvents,
 * which does nothing here.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace View
{ 
	public abstract class ViewBase : MonoBehaviour
	{
		public event Action OnShow = null;
		public event Action OnHide = null;

		/// <summary>
		/// Filled by DisposeAtDisable and emptied by OnDisable.
		/// </summary>
		readonly List<IDisposable> disposeAtDisableBuffer = new List<IDisposable>();

		public Vector2 Size
		{
			get
			{
				var size = ((RectTransform) transform).sizeDelta;
				// A zero width or height calls Canvas.ForceUpdateCanvases; the size returned was
				// read before that call.
				if (size.x == 0 || size.y == 0)
				{
					Debug.Log("ForceUpdateCanvases!");
					Canvas.ForceUpdateCanvases();
				}

				return size;
			}
			protected set
			{
				((RectTransform)transform).sizeDelta = value;
			}
		}

		public Vector2 WorldSize
		{
			get
			{
				// For a non-RectTransform the corners stay zero and the result is (0,0);
				// GetWorldCorners orders bottom-left, top-left, top-right, bottom-right, so
				// corners 0–3 span the width and 0–1 the height.
				var sizeVec = new Vector3[4];
				if (transform is RectTransform)
					(transform as RectTransform).GetWorldCorners(sizeVec);
				var width = Vector3.Magnitude(sizeVec[0] - sizeVec[3]);
				var height = Vector3.Magnitude(sizeVec[0] - sizeVec[1]);
				return new Vector2(width, height);
			}
		}

		/// <summary>
		/// With a transition, activation and OnShow wait until the transition invokes its callback;
		/// if it never does, the view stays inactive.
		/// </summary>
		public virtual void Show(Action<GameObject, Action> transition = null)
		{
			if (transition == null)
			{
				gameObject.SetActive(true);
				if (OnShow != null)
					OnShow();
			}
			else
				transition(gameObject, () =>
				{
					gameObject.SetActive(true);
					if (OnShow != null)
						OnShow();
				});
		}

		/// <summary>
		/// With a transition, the object stays active while it runs and is deactivated only in its
		/// callback.
		/// </summary>
		public virtual void Hide(Action<GameObject, Action> transition = null)
		{
			if (transition == null)
			{
				gameObject.SetActive(false);
				if (OnHide != null)
					OnHide();
			}
			else
				transition(gameObject, () =>
				{
					gameObject.SetActive(false);
					if (OnHide != null)
						OnHide();
				});
		}

		internal void SetParent(RectTransform parent, bool worldPoisitonStays)
		{
			transform.SetParent(parent, worldPoisitonStays);
		}

		public virtual void ClenupEvents()
		{
		}

		public Vector3 GetCenterWorldPos()
		{
			// rect.center is in local space; TransformPoint converts it to world space.
			return transform.TransformPoint(GetRoot().rect.center);
		}

		public Vector3 GetSize()
		{
			var rect = GetRoot().rect;
			Vector2 v = new Vector2(rect.width, rect.height);
			// The Vector2 converts to a Vector3 with z set to 0.
			return v;
		}

		public RectTransform GetRoot()
		{
			return transform as RectTransform;
		}

		void OnDisable()
		{
			foreach (var item in disposeAtDisableBuffer)
			{
				item.Dispose();
			}

			// Clearing after disposal means each registration is disposed once, on the first
			// disable after it was added.
			disposeAtDisableBuffer.Clear();
		}

		protected void DisposeAtDisable(IDisposable disposable)
		{
			disposeAtDisableBuffer.Add(disposable);
		}
	}
}
