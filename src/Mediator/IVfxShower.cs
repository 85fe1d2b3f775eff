/*
 * Supplies a Vector3 point at which to show a visual effect.
 */
using UnityEngine;

namespace Mediator
{
    public interface IVfxShower
    {
        Vector3 GetVfxPoint();
    }
}
