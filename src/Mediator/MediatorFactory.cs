/*
 * Renames a view after its type and an optional postfix, optionally reparents it first, and builds
 * the mediator for it by reflection. For example, a CardView with postfix "3" is named "CardView
 * 3", while a null postfix leaves a trailing space.
 */
using System;
using UnityEngine;
using View;

namespace Mediator
{
    public static class MediatorFactory
    {
        public static TMediator InitMediatorForView<TMediator, TView>(TView view, RectTransform newViewRoot, string renamingPostFix = null)
            where TMediator : RuntimeMediator<TView> where TView : ViewBase
        {
            view.SetParent(newViewRoot, false);
            return InitMediatorForView<TMediator, TView>(view, renamingPostFix);
        }

        public static TMediator InitMediatorForView<TMediator, TView>(TView view, string renamingPostFix = null)
            where TMediator : RuntimeMediator<TView> where TView : ViewBase
        {
            view.name = string.Format("{0} {1}", typeof(TView).Name,
                string.IsNullOrEmpty(renamingPostFix) ? string.Empty : renamingPostFix);

            // Casting to object makes the view the single constructor argument; TMediator needs a
            // public constructor taking the view.
            var mediator = Activator.CreateInstance(typeof(TMediator), (object)view) as TMediator;

            return mediator;
        }
    }
}
