using UnityEngine;

/// <summary>
/// Cycles through this object's children, showing one at a time and switching every SwitchInterval
/// seconds, starting once Time.time reaches the first interval.
/// </summary>
public class SportsScreen : MonoBehaviour {
    private float _switchTime = 0;
    private int _currentIndex = 0;
    public float SwitchInterval = 3f;
    

    void Update() {
        if (Time.time - _switchTime >= SwitchInterval) {
            doScreenSwitch();
        }
    }

    private void doScreenSwitch() {
        _switchTime = Time.time;
        // disable the last sports screen.
        Transform transform = this.transform.GetChild(_currentIndex);
        if (transform != null) {
            transform.gameObject.SetActive(false);
        }
        // move to the next sports screen.
        _currentIndex ++;
        // Wraps to the first child, so with 4 children index 3 advances to 4 and resets to 0.
        if (_currentIndex >= this.transform.childCount) {
            _currentIndex = 0;
        }
        transform = this.transform.GetChild(_currentIndex);
        if (transform != null) {
            transform.gameObject.SetActive(true);
        }
    }
}
