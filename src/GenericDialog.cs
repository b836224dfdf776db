/*
 * A yes/no dialog window that reports the user's choice through a one-shot callback after it
 * hides. SetData fills the texts and decides whether the dialog may close without an answer. The
 * buttons record the answer and ask the base window to hide, CanHide allows that only once closing
 * is permitted, and OnAfterHide passes the answer to the callback.
 */
using System;
using UnityEngine;

public class GenericDialog : WindowV2
{
    public TextBoxProxy _title1;

    public TextBoxProxy _bodyText;

    public TextBoxProxy _yesButtonText;

    public TextBoxProxy _noButtonText;

    public GameObject _yesButton;

    public GameObject _noButton;

    public GameObject _closeButton;

    public Action<bool> _dialogClosedCb;

    [HideInInspector] public bool _canClose;

    private bool _yesButtonPressed;

    /// <summary>
    /// Awake overwrites this, so it refers to the most recently woken dialog.
    /// </summary>
    public static GenericDialog instance;

    public void Awake()
    {
        instance = this;
    }

    public void SetData(string title, string bodyText, Action<bool> callback, string yesButtonText, string noButtonText, bool requireResponse)
    {
        FC.Debug.Log(string.Format("GenericDialog.SetData: title='{0}', body='{1}'", title, bodyText));

        this._dialogClosedCb = callback;
        this._title1.text = title;
        this._bodyText.text = bodyText;
        this._yesButtonText.text = yesButtonText;
        // When requireResponse is true, CanHide refuses every hide until a yes or no button sets
        // _canClose.
        this._canClose = !requireResponse;
        if (!this._canClose)
        {
            this._closeButton.gameObject.SetActive(false);
        }

        if (string.IsNullOrEmpty(noButtonText))
        {
            this._noButton.gameObject.SetActive(false);

            // Center the yes button
            var leftButtonPosition = this._yesButton.transform.localPosition;
            leftButtonPosition.x = 0;
            this._yesButton.transform.localPosition = leftButtonPosition;
        }
        else
        {
            this._noButtonText.text = noButtonText;
        }
    }

    protected override bool CanHide()
    {
        return this._canClose;
    }

    protected override void OnAfterHide()
    {
        this.TryCloseCb();
    }

    public void YesButtonClicked()
    {
        this._canClose = true;
        this._yesButtonPressed = true;
        base.TryHide(false);
    }

    public void NoButtonClicked()
    {
        this._canClose = true;
        this._yesButtonPressed = false;
        base.TryHide(false);
    }

    private void TryCloseCb()
    {
        if (this._dialogClosedCb != null)
        {
            // The field is cleared before the call, so the callback runs at most once even if it
            // leads to another hide.
            Action<bool> dialogClosedCb = this._dialogClosedCb;
            this._dialogClosedCb = null;
            dialogClosedCb.Invoke(this._yesButtonPressed);
        }
    }
}
