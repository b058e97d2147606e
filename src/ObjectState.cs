using UnityEngine;

[System.Reflection.Obfuscation(Exclude = true)]
public class ObjectState : MonoBehaviour
{
    /// <summary>
    /// Is current object pressed
    /// </summary>
    public bool isPressed = false;

    /// <summary>
    /// Raises the press event.
    /// </summary>
    /// <param name="isPressed">1 if set to <c>true</c>.</param>
    void OnPress(bool isPressed)
    {
        // Keeps the latest press state, so other code can check whether the object is held down.
        this.isPressed = isPressed;
    }
}
