/*
 * Starter pile mediator that uses the shared tableau behaviour without changes.
 */
using View;

namespace Mediator
{
    public class StarterTableauMediator : TableauMediatorBase<StarterTableauView>
    {
        public StarterTableauMediator(StarterTableauView view) : base(view)
        {
        }
    }
}
