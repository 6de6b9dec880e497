/*
 * Builds, on Initialise, tables of the containers and UI elements nested under this object and
 * then initialises each one, so that every child container initialises its own subtree in turn.
 * Setup walks the hierarchy depth-first and stops at any child that is a container or an element,
 * so a container owns only the objects up to the next such boundary. GetContainer and GetElement
 * search those tables by name, so Initialise must run before either is called.
 */
using UnityEngine;

public class UIContainer : MonoBehaviour
{
    private const int MaxContainers = 256;
    private const int MaxElements = 256;

    private UIContainer[] containers;
    private UIElement[] elements;

    public bool IsShown => gameObject.activeInHierarchy;

    public void Initialise()
    {
        containers = new UIContainer[MaxContainers];
        elements = new UIElement[MaxElements];

        var contIndex = 0;
        var elemIndex = 0;
        // Both counters are passed by ref so that recursing through plain intermediate objects
        // appends to the same tables, which hold at most 256 containers and 256 elements.
        Setup(transform, ref contIndex, ref elemIndex);

        for (var i = 0; i < contIndex; ++i)
            containers[i].Initialise();

        for (var i = 0; i < elemIndex; ++i)
            elements[i].Init();
    }

    private void Setup(Transform transform, ref int contIndex, ref int elemIndex)
    {
        foreach (Transform child in transform)
        {
            var cont = child.GetComponent<UIContainer>();

            if (cont != null)
            {
                containers[contIndex] = cont;
                ++contIndex;
                continue;
            }


            // The button check comes before the plain element check, and both store into the
            // UIElement table, so a UIButton must be a UIElement.
            var button = child.GetComponent<UIButton>();
            if (button != null)
            {
                elements[elemIndex] = button;
                ++elemIndex;
                continue;
            }

            var elem = child.GetComponent<UIElement>();

            if (elem != null)
            {
                elements[elemIndex] = elem;
                ++elemIndex;
                continue;
            }

            // Only an object with none of these components is searched further, so elements nested
            // inside an element or container are not collected here.
            if (child.childCount > 0)
                Setup(child, ref contIndex, ref elemIndex);
        }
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

    public UIContainer GetContainer(string name)
    {
        // The whole fixed array is scanned and empty slots are skipped; when names repeat, the
        // first match in discovery order is returned.
        for (var i = 0; i < containers.Length; ++i)
        {
            if (containers[i] != null && containers[i].gameObject.name == name)
                return containers[i];
        }

        return null;
    }

    public T GetContainer<T>(string name) where T : UIContainer
    {
        for (var i = 0; i < containers.Length; ++i)
        {
            // The `as T` cast filters by type first, so a container with the same name but a
            // different type is passed over and the search goes on.
            if (containers[i] as T != null)
            {
                if (containers[i].gameObject.name == name)
                    return containers[i] as T;
            }
        }

        return null;
    }

    public UIElement GetElement(string name)
    {
        for (var i = 0; i < elements.Length; ++i)
        {
            if (elements[i] != null && elements[i].gameObject.name == name)
                return elements[i];
        }

        return null;
    }

    public T GetElement<T>(string name) where T : UIElement
    {
        for (var i = 0; i < elements.Length; ++i)
        {
            if (elements[i] as T != null)
            {
                if (elements[i].gameObject.name == name)
                    return elements[i] as T;
            }
        }

        return null;
    }
}
