/*
 * Forwards Unity EventSystem pointer, drag, select and submit callbacks on this GameObject to C#
 * events that other components subscribe to. Each handler raises its event only when it has
 * subscribers. A click raises the plain click event, then the click event that carries the
 * GameObject, then, after mDelay seconds through a coroutine, the delayed click event. Submit
 * reuses the click events with null data, so click listeners must accept a null PointerEventData.
 */
using UnityEngine.EventSystems;
using UnityEngine;
using System.Collections;

/// <summary>
/// Simple Button events
/// why? So that you can easily add these behaviours to non-ui objects such as models in the game
/// </summary>
public class NoButtonEvents : MonoBehaviour,IPointerClickHandler,IPointerDownHandler,IPointerUpHandler,IDragHandler,ISelectHandler,ISubmitHandler,IDeselectHandler
{
    /// <summary>
    /// For HandlePointerClickDelay, delay from normal click
    /// </summary>
    public float mDelay = 0.2f;

    public delegate void OnAction<T>(T inT);
    public delegate void OnAction<T,U>(T inT, U inU);

    public event OnAction<BaseEventData> HandleDeselect;
    public event OnAction<BaseEventData> HandleSelect;
    
    public event OnAction<PointerEventData> HandlePointerDown;
    public event OnAction<PointerEventData> HandlePointerDrag;
    public event OnAction<PointerEventData> HandlePointerUp;
    public event OnAction<PointerEventData> HandlePointerClick;
    public event OnAction<PointerEventData> HandlePointerClickDelay;

    public event OnAction<PointerEventData,GameObject> HandlePointerClickGameObject;

    /// <summary>
    /// Run through StartCoroutine. It waits mDelay seconds (0.2 by default) and then checks for
    /// subscribers again, because they may have unsubscribed during the wait.
    /// </summary>
    System.Collections.Generic.IEnumerator<WaitForSeconds> DelayClick(PointerEventData inData)
    {
        yield return new WaitForSeconds(mDelay);
        if (HandlePointerClickDelay != null)
        {
            HandlePointerClickDelay(inData);
        }
    }

    public void OnDeselect(BaseEventData inData)
    {
        if (HandleDeselect != null)
        {
            HandleDeselect(inData);
        }
    }

    public void OnDrag(PointerEventData inData)
    {
        if (HandlePointerDrag != null)
        {
            HandlePointerDrag(inData);
        }
    }

    public void OnPointerClick(PointerEventData inData)
    {
        if (HandlePointerClick != null)
        {
            HandlePointerClick(inData);
        }

        if (HandlePointerClickGameObject != null)
        {
            // Passes this GameObject so that one handler subscribed to several objects can tell
            // which one was clicked.
            HandlePointerClickGameObject(inData,this.gameObject);
        }

        if (HandlePointerClickDelay != null)
        {
            // Each click starts its own coroutine, so two clicks within mDelay produce two delayed
            // callbacks.
            StartCoroutine(DelayClick(inData));
        }
    }

    public void OnPointerDown(PointerEventData inData)
    {
        if (HandlePointerDown != null)
        {
            HandlePointerDown(inData);
        }
    }

    public void OnPointerUp(PointerEventData inData)
    {
        if (HandlePointerUp != null)
        {
            HandlePointerUp(inData);
        }
    }

    public void OnSelect(BaseEventData inData)
    {
        if (HandleSelect != null)
        {
            HandleSelect(inData);
        }
    }

    /// <summary>
    /// Submit has no pointer, so the click events receive null. HandlePointerClickGameObject is not
    /// raised here.
    /// </summary>
    public void OnSubmit(BaseEventData inData)
    {
        if (HandlePointerClick != null)
        {
            HandlePointerClick(null);
        }

        if (HandlePointerClickDelay != null)
        {
            StartCoroutine(DelayClick(null));
        }
    }
}
