/*
 * Tutorial step window base whose virtual Show and Hide call the window base's versions with null.
 */
using UnityEngine;
using View;

public class BaseTutorialStepView : WindowBase
{
    // Methods
    public virtual void Hide()
    {
        base.Hide(null);
    }

    public virtual void Show()
    {
        base.Show(null);
    }

    private void OnDisable()
    {
    }

    private void OnEnable()
    {
    }
}
