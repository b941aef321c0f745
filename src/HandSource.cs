using Valve.VR;

/// <summary>
/// Names the controller that raised an input event, e.g. the hand that asked for a recenter.
/// </summary>
public class HandSource
{
    public SteamVR_Input_Sources InputSource;
}
