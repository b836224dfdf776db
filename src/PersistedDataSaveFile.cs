/*
 * Abstract validated save payload that adds identity and info accessors.
 */
using UnityEngine;

public abstract class PersistedDataSaveFile : ValidatingMessage {
  public abstract string GetGuid();
  public abstract string GetSaveInfo();

  protected PersistedDataSaveFile() {
  }
}
