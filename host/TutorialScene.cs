// The tutorial's part of the main scene (Unity's part: what the step prefabs wire): the steps start
// hidden until their mediator shows them, and the ghost cards the "drag the ten onto the jack" step flies. Called by Scenes.BuildMain before the placeholders
// fill the rest.
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static class TutorialScene
    {
        public static void Build(GameObject holder)
        {
            var step = holder.GetComponentInChildren<GamePlayTutorial4View>(true);
            var ghosts = new GameObject[3];
            for (int i = 0; i < ghosts.Length; i++)
            {
                ghosts[i] = Scenes.Ui("CardGhost" + i, step.transform, typeof(Image));
                ghosts[i].SetActive(false);
            }
            Scenes.Set(step, "_cardGoust", ghosts);
            foreach (BaseTutorialStepView view in holder.GetComponent<View.TutorialHolderView>().TutorialSteps)
                view.gameObject.SetActive(false);
        }
    }
}
