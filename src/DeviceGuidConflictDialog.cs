/*
 * A dialog that can't be hidden until _canClose is set, either when the GUID registration started
 * by Retry calls back or through ForceHide. _registering keeps Retry from starting a second
 * registration, and only Start clears it.
 */
using UnityEngine;

public class DeviceGuidConflictDialog : WindowV2
{
  public static DeviceGuidConflictDialog instance;

  bool _registering;
  bool _canClose;

  public void Awake()
  {
    instance = this;
    _canClose = false;
  }

  protected override bool CanHide()
  {
    return _canClose;
  }

  public void Start()
  {
    _registering = false;
  }

  public void Retry()
  {
    if (!_registering)
    {
      _registering = true;
      RemoteSaves.instance.RegisterGuid(OnDoneRegistering);
    }
  }

  void OnDoneRegistering()
  {
    _canClose = true;
    TryHide(false);
  }

  public void ForceHide()
  {
    _canClose = true;
    TryHide(false);
  }
}
