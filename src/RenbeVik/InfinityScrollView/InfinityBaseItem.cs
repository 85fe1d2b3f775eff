/*
 * Base item for an infinite scroll view; it remembers the owning view and its data index, both set
 * through Reload.
 */
using UnityEngine;

namespace RenbeVik.InfinityScrollView
{
	public class InfinityBaseItem : MonoBehaviour
	{
		private InfinityScrollView infinityScrollView;
		/// <summary>
		/// int.MinValue marks an item that Reload has not yet assigned; SelfReload returns at once
		/// in that state.
		/// </summary>
		private int index = int.MinValue;
			
		public int Index
		{
			get => index;
			private set => index = value;
		}

		public InfinityScrollView GetInfinityScrollView()
		{
			return infinityScrollView;
		}

		// Use this for initialization
		void Start () 
		{
		}
	
		// Update is called once per frame
		void Update () 
		{
		}

		public virtual void Reload(InfinityScrollView infinity, int _index) 
		{
			infinityScrollView = infinity;
			Index = _index;
		}

		public virtual void SelfReload()
		{
			if (Index == int.MinValue) return;
		}
	}
}
