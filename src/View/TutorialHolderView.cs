/*
 * Window that exposes the tutorial step views assigned in the inspector, in inspector order,
 * through the TutorialSteps getter.
 */
using System.Collections.Generic;
using Core;
using UnityEngine;

namespace View
{
    public class TutorialHolderView : WindowBase
    {
        [SerializeField]
        private List<BaseTutorialStepView> tutorialSteps;


        public List<BaseTutorialStepView> TutorialSteps
        {
            get
            {
                return tutorialSteps;
            }
        }

        private void Awake()
        {
        }
    }
}
