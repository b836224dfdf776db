/*
 * Alternates two messages in _letters, showing _message1 for _message1Time seconds, then _message2
 * for _message2Time seconds, and repeating. Text is written only when the shown message changes or
 * right after StartRotation, and enabling or disabling the object clears both text boxes.
 */
using UnityEngine;

public class TextMessageRotator : MonoBehaviour {
    public string _message1;
    public string _message2;
    public float _message1Time = 3f;
    public float _message2Time = 3f;

    private float _currentTime;
    public TextBoxProxy _letters;
    public TextBoxProxy _digitsOnly;

    private bool _warmStart;

    public void StartRotation(string m1, float t1, string m2, float t2) {
        _warmStart = true;
        _currentTime = 0f;
        _message1 = m1;
        _message1Time = t1;
        _message2 = m2;
        _message2Time = t2;
        // Update runs at once, so the first message appears this frame rather than at the first
        // switch.
        Update();
    }

    private void Start() {
    }

    void OnEnable() {
        if (_letters != null) {
            _letters.text = string.Empty;
        }

        if (_digitsOnly != null) {
            _digitsOnly.text = string.Empty;
        }
    }

    void OnDisable() {
        OnEnable();
    }

    void Update() {
        int oldTime = TimeToMessage(_currentTime);

        // Past the end of the cycle the clock goes back to 0. With 3 s and 3 s, message 1 covers
        // (0, 3) and message 2 covers [3, 6); without StartRotation's warm start, nothing is
        // written until the switch at 3 s.
        _currentTime += Time.deltaTime;
        if (_currentTime > _message1Time + _message2Time) {
            _currentTime = 0f;
        }

        int newTime = TimeToMessage(_currentTime);

        if (oldTime != newTime || _warmStart) {
            _warmStart = false;
            string message = newTime == 0 ? _message1 : _message2;
            if (ContainsLetter(message)) {
                if (_letters != null) {
                    _letters.text = message;
                }

                if (_digitsOnly != null) {
                    _digitsOnly.text = string.Empty;
                }
            } else {
                if (_letters != null) {
                    _letters.text = message;
                }

                if (_digitsOnly != null) {
                    _digitsOnly.text = string.Empty;
                }
            }
        }
    }

    int TimeToMessage(float t) {
        if (t > 0f && t < _message1Time) {
            return 0;
        }
        if (t >= _message1Time && t < _message1Time + _message2Time) {
            return 1;
        }
        return 0;
    }

    /// <summary>
    /// Returns true at the first character that char.IsLetter accepts; an empty message gives
    /// false.
    /// </summary>
    bool ContainsLetter(string msg) {
        for (int i = 0; i < msg.Length; ++i) {
            char c = msg[i];
            if (char.IsLetter(c)) {
                return true;
            }
        }
        return false;
    }
}
