/*
 * Runs actions after a delay, once or repeatedly, through LeanTween delayed calls bound to helper
 * GameObjects that survive scene loads. Single calls share one lazily created helper and are
 * identified by the LeanTween id that Invoke returns and Cancel(int) takes. Each Repeat gets its
 * own helper, which it returns for Cancel(GameObject) and destroys after its final call.
 */
using System;
using Assets.Platform.WebApi.Core;
using UnityEngine;


namespace Assets.Platform.Common
{
    public class DelayCall
	{
        /// <summary>
        /// Shared host for all Invoke calls, created on first use and not destroyed here.
        /// </summary>
        private static GameObject auxiliaryGameObject;


        /// <summary>
        /// Запуск действия после тайм аута в секундах
        /// </summary>
        public static int Invoke(Action action, float timeInSec)
        {
            if (auxiliaryGameObject == null)
            {
                auxiliaryGameObject = new GameObject();
                auxiliaryGameObject.name = "TMP_auxiliaryGameObject_for_DelayCall";
                auxiliaryGameObject.AddComponent(typeof(DelayCallAuxiliaryComponent));
            }

            // Bound to the shared object so Cancel(int) can find the call by the returned id.
            var descr = LeanTween.delayedCall(auxiliaryGameObject, timeInSec, () =>
            {
                Debug.Log((ExtHelpers.ToColorTeal("DelayCall execute " + action.Method.Name)));
                action();
            });

            Debug.Log(ExtHelpers.ToColorTeal("DelayCall.Invoke schedule " + action.Method.Name + " id=" + descr.id + " timeInSec=" + timeInSec));
            return descr.id;
        }


        /// <summary>
        /// Повторение действия periodInSec - перерыв в секундах, amountOfRepeats - сколько раз
        /// </summary>
        public static GameObject Repeat(Action action, float periodInSec, int amountOfRepeats)
		{
            // A separate object per Repeat lets one cancel stop all of its pending calls without
            // touching others.
            var auxiliaryRepeatGameObject = new GameObject();
			auxiliaryRepeatGameObject.name = "TMP_auxiliaryGameObject_for_DelayCall";
            auxiliaryRepeatGameObject.AddComponent(typeof(DelayCallAuxiliaryComponent));

			Debug.Log(ExtHelpers.ToColorNavy("DelayCall.Repeat schedule " + action.Method.Name + " periodInSec=" + periodInSec + " amountOfRepeats=" + amountOfRepeats));
			for (int i=0; i<amountOfRepeats; ++i) {
				// Copied because the for-loop variable is shared by all closures; each call would
				// otherwise see the final i.
				int i1 = i;
				// Calls are staggered from one start: period 2 with 3 repeats runs at 2, 4 and 6
				// seconds. With 0 repeats nothing is scheduled and the object remains until
				// Cancel.
				LeanTween.delayedCall(auxiliaryRepeatGameObject, periodInSec * (i1+1), () => {
					Debug.Log(ExtHelpers.ToColorNavy ("DelayCall.Repeat execute " + action.Method.Name + " id=" + i1));
					action ();
					// Only the last call, i1 = amountOfRepeats - 1, cancels and destroys the
					// helper.
					if (i1 >= (amountOfRepeats-1)) {
						LeanTween.cancel(auxiliaryRepeatGameObject);
                        auxiliaryRepeatGameObject.GetComponent<DelayCallAuxiliaryComponent>().Destroy();
					}
				});
			}
            return auxiliaryRepeatGameObject;
        }


        /// <summary>
        /// Отмена обработки
        /// </summary>
        public static void Cancel(GameObject gameObject)
		{
            if (gameObject != null)
            {
                Debug.Log(ExtHelpers.ToColorTeal("DelayCall.Cancel Repeat"));
                LeanTween.cancel(gameObject);
                gameObject.GetComponent<DelayCallAuxiliaryComponent>().Destroy();
            }
        }


        /// <summary>
        /// Отмена обработки
        /// </summary>
        public static void Cancel(int id)
		{
            // Ids of 0 or below are ignored.
            if (id > 0)
            {
                Debug.Log(ExtHelpers.ToColorTeal("DelayCall.Cancel id=" + id));
                LeanTween.cancel(auxiliaryGameObject, id);
            }
        }
	}


    /// <summary>
    /// Вспомогательный компонент
    /// </summary>
    internal class DelayCallAuxiliaryComponent : MonoBehaviour
	{
        private void Awake()
        {
            // Keeps the helper and its pending calls alive across scene loads.
            DontDestroyOnLoad(this);
        }


        /// <summary>
        /// самоуничтожение
        /// </summary>
        public void Destroy()
        {
            // Destroys the whole helper GameObject, not just this component.
            GameObject.Destroy(gameObject);
        }
    }
}
