/*
 * Applies a serialized sorting layer name to the attached Renderer in Awake, also in edit mode.
 * The Renderer lookup is cached after its first use.
 */
using UnityEngine;

[RequireComponent(typeof(Renderer)), ExecuteInEditMode]
public class SetSortingLayer : MonoBehaviour
{
    [HideInInspector, SerializeField] private string _currentLayer;

    private Renderer _target;
    private Renderer Target
    {
        get { return _target ?? (_target = GetComponent<Renderer>()); }
    }

    private void Awake()
    {
        UpdateSortingLayer();
    }

    private void UpdateSortingLayer()
    {
        Target.sortingLayerName = _currentLayer;
    }
}
