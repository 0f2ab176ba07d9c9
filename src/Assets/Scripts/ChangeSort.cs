/*
 * Sets the sorting order of the assigned sorting group, and does nothing if none is set.
 */
using UnityEngine;

public class ChangeSort : MonoBehaviour
{
    public UnityEngine.Rendering.SortingGroup sortGroup;

    public void ChangeSortOrder(int value)
    {
        if (sortGroup != null)
        {
            sortGroup.sortingOrder = value;
        }
    }
}
