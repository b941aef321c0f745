/*
 * Wraps a browser view as the image source of the Unity_Overlay on the same object. Awake creates
 * the view, waits for it to initialise, hands its texture and pixel sizes to the overlay, then
 * loads either the URL field or a built-in UI page from the local server. World size is pixel size
 * divided by pixelDensity × 1300, both at creation and on resize. Handlers on static
 * XSOEventSystem events are attached after initialisation and removed in OnDestroy, and each
 * ignores broadcasts meant for another view. The collision texture is a CPU-side copy of the page
 * pixels, rebuilt on request, on resize and when a hover switch names this overlay.
 */
using UnityEngine;
using Vuplex.WebView;
using System.Threading.Tasks;
using UnityEngine.UI;
using TMPro;
using System;

namespace XSOverlay.WebApp
{
    public class OverlayWebView : MonoBehaviour
    {
        /// <summary>
        /// Loaded as is when UserInterfaceSelection is URL, and returned by LoadedURL until
        /// BuildURL has cached a built-in page path.
        /// </summary>
        public string URL;
        public UserInterfacePaths UserInterfaceSelection;
        /// <summary>
        /// Pixel width of the page; the world width is Width / (pixelDensity × 1300), so 1300 px at
        /// density 1 gives 1.0 and at density 2 gives 0.5.
        /// </summary>
        public float Width;
        public float Height;
        public float pixelDensity = 1.0f;
        public WebViewPrefab _webView { get; private set; }
        public Unity_Overlay _overlay { get; private set; }
        public bool SyncOverlayFramerateToHmd = true;

        /// <summary>
        /// Replaced on every UpdateCollisionTexture call; the old texture is destroyed first, since
        /// Unity textures are not freed just by dropping the reference.
        /// </summary>
        public Texture2D collisionTexture;
        public bool enableLogging;
        public bool enableDebugging;
        public bool DisableOnStart = false;
        public Transform ReparentTarget;

        private string Theme = "Default";
        /// <summary>
        /// Set only by BuildURL for built-in pages; in URL mode it keeps its default, so the load
        /// log lines carry no address.
        /// </summary>
        private string CachedLoadString = default;

        /// <summary>
        /// Before BuildURL has built a path for a built-in page, this falls back to URL.
        /// </summary>
        public string LoadedURL { get 
            {
                if (!string.IsNullOrEmpty(CachedLoadString))
                    return CachedLoadString;
                else
                    return URL;
    } }

    private string BuildURL()
        {
            if (UserInterfaceSelection == UserInterfacePaths.URL) return URL;
            // The enum member's name doubles as the HTML file name, so renaming a member changes
            // the page it loads.
            string dir = System.Enum.GetName(typeof(UserInterfacePaths), UserInterfaceSelection);
            string url = $"http://localhost:{ExternalMessageHandler.Instance.Config.WebSocketPort + 1}/apps/_UI/{Theme}/{dir}.html";
            CachedLoadString = url;
            return url;
		}

        /// <summary>
        /// Unity runs this up to the first await in the normal Awake slot, so OnEnable follows with
        /// _webView set but its WebView possibly not ready; every step after the await, including
        /// the overlay hookup and subscriptions, waits for initialisation.
        /// </summary>
        async Task Awake()
        {
            _overlay = GetComponent<Unity_Overlay>();
            Web.SetUserAgent(false);
            _webView = WebViewPrefab.Instantiate(Width / (pixelDensity * 1300), Height / (pixelDensity * 1300));
            _webView.PixelDensity = pixelDensity;
            _webView.transform.parent = transform;
            await _webView.WaitUntilInitialized();
            _overlay.WebViewHandler = _webView;
            _overlay.OverlayWebView = this;
            _overlay.SetTextureBoundsToInvertedBounds();
            _overlay.overlayTexture = _webView.WebView.Texture;
            _overlay.renderTexHeightOverride = (int)Height;
            _overlay.renderTexWidthOverride = (int)Width;
            _overlay.SyncUpdateRateToHMDRefreshRate = SyncOverlayFramerateToHmd;
            _webView.LogConsoleMessages = enableLogging;
			_webView.RemoteDebuggingEnabled = enableDebugging;
            _webView.WebView.LoadUrl(BuildURL());
            // GetComponentInChildren returns only the first collider; deactivating its GameObject
            // takes that collider out of physics raycasts.
            _webView.GetComponentInChildren<Collider>().gameObject.SetActive(false);

            // These are static events, removed in OnDestroy. The handlers filter for this
            // instance, because every webview receives every broadcast.
            XSOEventSystem.UpdateWebviewCollision += UpdateCollisionTexture;
            XSOEventSystem.OnSwitchHoveringOverlay += UpdateWebTexture;
            _webView.WebView.LoadProgressChanged += HandleWebViewLoadProgressChanged;
            _webView.WebView.FocusChanged += HandleWebViewFocusChanged;
            // Announced last, once the page load has started and the handlers are attached.
            XSOEventSystem.Current.EventRegisterWebviewOverlay(this);
        }

        private void HandleWebViewFocusChanged(object sender, EventArgs<bool> e)
        {
            
        }

        private void HandleWebViewLoadProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            switch (e.Type)
            {
                case ProgressChangeType.Updated:
                    break;
                case ProgressChangeType.Finished:
                    XSTools.log("UI LOAD SUCCESS: " + CachedLoadString);
                    // Reparenting and DisableOnStart wait until the page has finished loading, so
                    // the page loads while the object is still active. DisableOnStart acts on the
                    // first load only, so a later load does not hide a shown overlay.
                    if (ReparentTarget != null)
                        transform.SetParent(ReparentTarget);
                    if (DisableOnStart)
                    {
						_overlay.overlayRootObject.SetActive(false);
						gameObject.SetActive(false);
						DisableOnStart = false;
					}
						break;
                // A failed load is only logged, so reparenting and DisableOnStart are not applied
                // for it.
                case ProgressChangeType.Failed:
                    XSTools.logErr("UI LOAD FAILED: " + CachedLoadString);
                    break;
                case ProgressChangeType.Started:
                    XSTools.log("UI LOAD START: " + CachedLoadString);
                    break;
            }
        }

        /// <summary>
        /// Copies the current page pixels into a new RGBA32 texture without mipmaps; the raw data
        /// must hold width × height × 4 bytes, e.g. 1300 × 800 gives 4,160,000.
        /// </summary>
        public async void UpdateCollisionTexture(OverlayWebView webView)
        {
            if (this != webView)
                return;
            if (collisionTexture)
                Destroy(collisionTexture);
            collisionTexture = new Texture2D(_webView.WebView.Size.x, _webView.WebView.Size.y, TextureFormat.RGBA32, false);
            collisionTexture.LoadRawTextureData(_webView.WebView.GetRawTextureData().Result);
            collisionTexture.Apply();
        }

        /// <summary>
        /// Scales widthInMeters by the width ratio: going from 1000 to 1500 px turns 0.5 m into
        /// 0.75 m, while a height-only change leaves it as is. The view is then resized with the
        /// same density formula as Awake.
        /// </summary>
        public void UpdateResolution(Resolution resolution)
        {
            var previousWidth = Width;

            Width = resolution.width;
            Height = resolution.height;

            _overlay.renderTexWidthOverride = (int)Width;
            _overlay.renderTexHeightOverride = (int)Height;

            _overlay.widthInMeters *= Width / previousWidth;

            _webView.Resize(Width / (pixelDensity * 1300), Height / (pixelDensity * 1300));

            UpdateCollisionTexture(this);
		}

        /// <summary>
        /// Every hover switch reaches every view; only the view whose overlay is the one named
        /// rebuilds its collision texture.
        /// </summary>
        private async void UpdateWebTexture(Raycaster raycaster, Unity_Overlay overlay)
        {
            if (overlay != _overlay)
                return;
            UpdateCollisionTexture(this);
        }
        /// <summary>
        /// Rendering stops while the object is inactive; the checks skip a view not yet initialised
        /// or already disposed.
        /// </summary>
        private void OnDisable()
        {
            if (_webView.WebView != null && !_webView.WebView.IsDisposed)
            {
                _webView.WebView.SetRenderingEnabled(false);
                XSTools.log("Webview rendering disabled : " + _webView.WebView.Url);
            }
        }
        private void OnEnable()
        {
            if (_webView.WebView != null && !_webView.WebView.IsDisposed)
            {
                _webView.WebView.SetRenderingEnabled(true);
                XSTools.log("Webview rendering enabled : " + _webView.WebView.Url);
            }
        }
        /// <summary>
        /// A leftover static subscription would keep calling into this component after destruction.
        /// </summary>
        private void OnDestroy()
        {
            XSOEventSystem.UpdateWebviewCollision -= UpdateCollisionTexture;
            XSOEventSystem.OnSwitchHoveringOverlay -= UpdateWebTexture;
        }
        /// <summary>
        /// OnApplicationQuit runs before OnDisable and OnDestroy, so OnDisable then finds the view
        /// disposed and skips it.
        /// </summary>
        private void OnApplicationQuit()
        {
            if (_webView.WebView != null)
                _webView.WebView.Dispose();
        }

        /// <summary>
        /// URL selects the URL field as is; every other member names an HTML page under the theme
        /// folder.
        /// </summary>
        public enum UserInterfacePaths
        {
            URL,
            WindowToolbar,
            Wrist,
            Settings,
            WindowSettings,
            Tooltip,
            Notification
        }
    }


}
