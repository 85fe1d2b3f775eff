/*
 * A view with no behaviour beyond what ViewBase provides.
 */
using DG.Tweening;
using UnityEngine;

namespace View
{
    public class HintNoMovesView : ViewBase
    {
    }
}
