/*
 * Each method forwards to a single call: the button and wheel ones to the caller's InputSimulator,
 * and the cursor move straight to user32. Nothing is kept between calls, so the caller must pair
 * every Down with the same button's Up.
 */
using System.Runtime.InteropServices;
using WindowsInput;

/// <summary>
/// Mouse clicks, presses, releases and scrolls through the input simulator, and cursor moves to
/// absolute virtual-desktop pixels.
/// </summary>
public static class MouseOperations
{
    /// <summary>
    /// Coordinates are virtual-screen pixels, which can be negative for monitors left of or above
    /// the primary one.
    /// </summary>
    [DllImport("user32.dll")]
    private static extern bool SetCursorPos(int x, int y);

    public static void LMouseClick(InputSimulator sim)
    {
        sim.Mouse.LeftButtonClick();
    }

    public static void RMouseClick(InputSimulator sim)
    {
        sim.Mouse.RightButtonClick();
    }

    public static void MMouseClick(InputSimulator sim)
    {
        sim.Mouse.MiddleButtonClick();
    }

    public static void LMouseDown(InputSimulator sim)
    {
        sim.Mouse.LeftButtonDown();
    }

    public static void RMouseDown(InputSimulator sim)
    {
        sim.Mouse.RightButtonDown();
    }

    public static void MMouseDown(InputSimulator sim)
    {
        sim.Mouse.MiddleButtonDown();
    }

    public static void LMouseUp(InputSimulator sim)
    {
        sim.Mouse.LeftButtonUp();
    }

    public static void RMouseUp(InputSimulator sim)
    {
        sim.Mouse.RightButtonUp();
    }

    public static void MMouseUp(InputSimulator sim)
    {
        sim.Mouse.MiddleButtonUp();
    }

    // Positive clicks scroll up, negative down.
    public static void Scroll(int clicks, InputSimulator sim)
    {
        // The simulator sends each click as one wheel notch, so 3 scrolls three notches up.
        sim.Mouse.VerticalScroll(clicks);
    }

    public static void SetCursorPosition(int x, int y)
    {
        // The Win32 result is not passed on to the caller.
        SetCursorPos(x, y);
    }
}
