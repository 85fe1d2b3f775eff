/*
 * Carries the Type it was built for, readable through MarkedType and fixed afterwards.
 */
using System;

namespace Zenject
{
    public class ValidationMarker
    {
        public ValidationMarker(Type markedType)
        {
            MarkedType = markedType;
        }

        public Type MarkedType
        {
            get;
            private set;
        }
    }
}
