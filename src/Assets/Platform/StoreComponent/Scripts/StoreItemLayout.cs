/*
 * Fires the ShowItensList animator trigger each time the object is enabled, using the Animator on
 * the same GameObject that Awake caches.
 */
using UnityEngine;
using Zenject;
using Assets.Platform.WebApi;
using Assets.Platform.WebApi.DTO;
using Assets.Platform.SimpleSound.Scripts;

namespace Assets.Platform.StoreComponent.Scripts
{
	public class StoreItemLayout : MonoBehaviour
	{
		private Animator animator;

		void Awake()
		{
			animator = GetComponent<Animator>();
		}
		private void OnEnable()
		{
			animator.SetTrigger("ShowItensList");
		}
	}
}
