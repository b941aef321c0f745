/*
 * Inspector-set tooltip data exposed through properties. Text, width (0.4 m unless set) and show
 * time are read-only, while the image can be replaced at runtime.
 */
using TMPro;
using UnityEngine;

public class TooltipContentHolder : MonoBehaviour
{
    [SerializeField] private TMP_Text _TooltipText;
    public TMP_Text TooltipText { get { return _TooltipText; } }

    [SerializeField] private Texture2D _TooltipImage;
    public Texture2D TooltipImage { 
        get { return _TooltipImage; } 
        set { _TooltipImage = value; } 
    }

    [SerializeField] private float _TooltipWidth = 0.4f;
    public float TooltipWidthInMeters { get { return _TooltipWidth; } }

    [SerializeField] private float _TooltipShowTime;
    public float TooltipShowTime { get { return _TooltipShowTime; } }
}
