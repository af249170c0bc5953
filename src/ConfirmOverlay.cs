using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A panel that asks the player to confirm: a title, a text and two buttons. The buttons call
/// OnConfirm and OnCancel, which run the callbacks given to Show.
/// </summary>
public class ConfirmOverlay : MonoBehaviour
{
    public Text titleText;
    public Text bodyText;
    public Text confirmLabel;
    public Text cancelLabel;
    public Button confirmButton;

    private System.Action onConfirm;
    private System.Action onCancel;

    public void Show(string title, string text, System.Action onConfirm, System.Action onCancel, string confirmLabel, string cancelLabel)
    {
        this.titleText.text = title;
        this.bodyText.text = text;
        this.confirmLabel.text = confirmLabel;
        this.cancelLabel.text = cancelLabel;
        this.onConfirm = onConfirm;
        this.onCancel = onCancel;

        gameObject.SetActive(true);
        Util.ResetSelectedGameObject(this.confirmButton.gameObject);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void OnConfirm()
    {
        onConfirm?.Invoke();
    }

    public void OnCancel()
    {
        onCancel?.Invoke();
    }
}
