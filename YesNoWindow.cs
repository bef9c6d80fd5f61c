/*
 * Spawns a confirmation dialog prefab under a parent, shows a message, and on either button runs
 * the matching optional callback before destroying itself.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class YesNoWindow : MonoBehaviour
{
    public Text _text;
    private UnityAction _yesCallback;
    private UnityAction _noCallback;

    public static YesNoWindow Create(Transform parent, string text, UnityAction yesCallback, UnityAction noCallback)
    {
        YesNoWindow nw = Instantiate(Resources.Load<GameObject>("mainMenu/yesNoWindow"), parent).GetComponent<YesNoWindow>();

        nw._text.text = text;
        nw._yesCallback = yesCallback;
        nw._noCallback = noCallback;

        return nw;
    }

    public void OnYes()
    {
        if (_yesCallback != null)
        {
            _yesCallback.Invoke();
        }

        // Destroyed whether or not a callback was set, so each dialog gives one answer.
        Destroy(gameObject);
    }

    public void OnNo()
    {
        if (_noCallback != null)
        {
            _noCallback.Invoke();
        }

        Destroy(gameObject);
    }
}
