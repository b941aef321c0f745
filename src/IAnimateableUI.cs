using UnityEngine;

/// <summary>
/// A themed UI element whose colour can be animated and put back.
/// </summary>
public interface IAnimateableUI
{
    void PingPongColor(Color targetColor, float speed);
    void ResetColor();
}
