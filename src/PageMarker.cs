/*
 * Records where this UI element sits in world space: Start stores the starting position once and
 * Update refreshes CurrentPos every frame, with both fields serialized so they show in the
 * inspector.
 */
using UnityEngine;
using UnityEngine.UI;

public class PageMarker : MonoBehaviour
{
    private RectTransform _Rect;
    [SerializeField] private Vector3 _StartPos;
    [SerializeField] private Vector3 _CurrentPos;
    public RectTransform Rect { get { return _Rect; } }
    public Vector3 StartPos { get { return _StartPos; } }
    public Vector3 CurrentPos { get { return _CurrentPos; } }

    // Start is called before the first frame update
    void Start()
    {
        // Start must run before Update reads _Rect.
        _Rect = GetComponent<RectTransform>();
        _StartPos = _Rect.gameObject.transform.position;
    }

    void Update()
    {
        _CurrentPos = _Rect.gameObject.transform.position;
    }
}
