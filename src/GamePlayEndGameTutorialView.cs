/// <summary>
/// Tutorial step window that adds nothing to the base Show and Hide.
/// </summary>
public class GamePlayEndGameTutorialView : BaseTutorialStepView
{
}
