using UnityEngine;

public class UnderAgeDisabler : MonoBehaviour
{
    public bool _isSetAgeButton;

	private void OnEnable()
	{
        // Every branch only deactivates the object; nothing here turns it back on.
        if (DataPersister.instance._data.IsUnderAge())
		{
            if (_isSetAgeButton)
			{
                //if this is the segmented age button, and we haven't passed the time to press it, inactive ourselves
                if (ServerTimeManager.instance.GetServerTimeUtcNow(false) < DataPersister.instance._log.canSelectAgeAgainTime)
				{
                    gameObject.SetActive(false);
				}
			}
			else
			{
                //if the user is under age, don't let them spend real money; inactive ourselves
                gameObject.SetActive(false);
			}
		}
        else if (_isSetAgeButton) //over age clientside
        {
            //the set age button is not needed when the user is over age, so inactive ourselves
            //we don't need to reactive ourselves because on age change the entire scene (most likely) is dumped anyway
            gameObject.SetActive(false);
        }
    }
}
