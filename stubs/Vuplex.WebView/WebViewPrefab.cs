// Stand-in for the Vuplex embedded browser: the prefab that holds a web view, 1300 pixels per unit, initialised at its second frame's Update, as the browser takes frames to start.
using System.Threading.Tasks;
using UnityEngine;

namespace Vuplex.WebView
{
    /// <summary>
    /// LogConsoleMessages and RemoteDebuggingEnabled are never read in this stub, unlike in Vuplex,
    /// and the view child is scaled to the size but given no renderer that shows the texture.
    /// </summary>
    public class WebViewPrefab : MonoBehaviour
    {
        private const float PixelsPerUnit = 1300f;

        public float PixelDensity = 1f;
        public bool LogConsoleMessages;
        public bool RemoteDebuggingEnabled;

        private readonly TaskCompletionSource<bool> initialized = new TaskCompletionSource<bool>();
        private StandaloneWebView webView;
        private Vector2 sizeInUnits;
        private Transform view;
        private int updates;

        public IWebView WebView
        {
            get { return webView; }
        }

        // A prefab of this size in units, with a child holding its collider.
        public static WebViewPrefab Instantiate(float width, float height)
        {
            GameObject root = new GameObject("WebViewPrefab");
            WebViewPrefab prefab = root.AddComponent<WebViewPrefab>();
            GameObject viewObject = new GameObject("WebViewPrefabView");
            viewObject.transform.SetParent(root.transform, false);
            viewObject.AddComponent<BoxCollider>();
            prefab.view = viewObject.transform;
            prefab.SetSize(width, height);
            return prefab;
        }

        public Task WaitUntilInitialized()
        {
            return initialized.Task;
        }

        public void Resize(float width, float height)
        {
            SetSize(width, height);
            if (webView != null)
            {
                Vector2Int pixels = PixelSize();
                webView.Resize(pixels.x, pixels.y);
            }
        }

        private void SetSize(float width, float height)
        {
            sizeInUnits = new Vector2(width, height);
            view.localScale = new Vector3(width, height, 1f);
        }

        private Vector2Int PixelSize()
        {
            return new Vector2Int(Mathf.RoundToInt(sizeInUnits.x * PixelsPerUnit * PixelDensity), Mathf.RoundToInt(sizeInUnits.y * PixelsPerUnit * PixelDensity));
        }

        private void Update()
        {
            if (webView != null || ++updates < 2)
            {
                return;
            }
            Vector2Int pixels = PixelSize();
            webView = new StandaloneWebView(pixels.x, pixels.y);
            initialized.TrySetResult(true);
        }

        private void OnDestroy()
        {
            webView?.Dispose();
        }
    }
}
