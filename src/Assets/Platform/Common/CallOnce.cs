/*
 * Wraps an action so that calls after its first completed run do nothing, tracking this in a flag
 * object captured by the returned closure.
 */
using System;
using UnityEngine;

namespace Assets.Platform.Common
{
    public static class CallOnce
    {
        public static Action ToCallOnceAction(Action action)
        {
            ContextCallOnlyOnce context = new ContextCallOnlyOnce();

            var callOnceActon = new Action(() =>
            {
                if (context.AlreadyCalled)
                {
                    return;
                }

                action();
                // The flag is set only after action returns, so if action throws, the next call
                // runs it again.
                context.AlreadyCalled = true;
            });

            return callOnceActon;
        }
    }

    class ContextCallOnlyOnce
    {
        public bool AlreadyCalled;
    }
}
