/*
 * Passes show and hide requests, with the yes and no callbacks, straight through to RateUsView;
 * Dispose releases nothing.
 */
namespace Assets.Scripts.Mediator.Windows
{
    public class RateUsMediator
    {
        private RateUsView _view;

        public RateUsMediator(RateUsView view)
        {
            _view = view;
        }

        public virtual void ShowView(System.Action onYes, System.Action onNo)
        {
            _view.Show(onYes, onNo);
        }

        public virtual void HideView()
        {
            _view.Hide();
        }

        public void Dispose()
        {
            
        }
    }
}
