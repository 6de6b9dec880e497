/*
 * A base UI leaf whose Init hook does nothing by default and whose visibility follows its
 * GameObject's active state.
 */
using UnityEngine;

public class UIElement : MonoBehaviour
{
    public virtual void Init()
    {

    }

    public virtual void Show()
    {
        gameObject.SetActive(true);
    }
    public virtual void Hide()
    {
        gameObject.SetActive(false);
    }
    public virtual void ShowHide(bool show)
    {
        gameObject.SetActive(show);
    }
}
