/*
 * Supplies view instances, reusing pooled views before it instantiates a prefab, and puts released
 * views back into the pool.
 */
using Helper;
using View;

namespace Model
{
	public class ResourcesModel : ModelBase
	{
		public CardsVisualCollection DefaultDeck { get; private set; }
		private readonly ObjectsPool pool = new ObjectsPool();

		public override void OnInit()
		{
			base.OnInit();
			
			DefaultDeck = ResourcesFabric.GetDefaultDeck();
		}
		
		public T NewView<T>() where T : ViewBase
		{
			if (pool.HasObject<T>())
				return pool.Pull<T>();
			
			var prefab = ResourcesFabric.GetViewPrefab<T>();
			// The instance has no parent and starts inactive, which matches a pooled view after
			// release, so callers must activate whatever they receive.
			var instance = UnityEngine.Object.Instantiate<T>(prefab, null, true);
			instance.gameObject.SetActive(false);
			return instance.GetComponent<T>();
		}
		
		public void ReleaseView<T>(T view) where T : ViewBase
		{
			// Event cleanup runs before pooling, so a reused view carries no old subscribers.
			view.ClenupEvents();
			if (view.gameObject != null)
				view.gameObject.SetActive(false);
			pool.Push(view);
		}
	}
}
