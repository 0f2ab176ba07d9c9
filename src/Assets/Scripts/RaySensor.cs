/*
 * Raises the inspector-assigned sensEnter event whenever the pointer enters this UI element.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;


public class RaySensor : MonoBehaviour, IPointerEnterHandler
{
    public UnityEvent sensEnter;

    #region IPointerEnterHandler implementation
    public void OnPointerEnter(PointerEventData eventData)
    {
        sensEnter.Invoke();
    }
    #endregion
}
