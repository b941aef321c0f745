/*
 * Turns a UI button into a link opener. Enabling the component wires its click to OpenLink, which
 * picks a URL and a notification title from the serialized enum value, opens the URL in the system
 * browser, greys out the button and queues a short notification through XSOEventSystem. The
 * listener is added on each enable and cleared on each disable, so toggling the component still
 * fires OpenLink once per click.
 */
using UnityEngine;
using UnityEngine.UI;
using XSOverlay;
using static XSOverlay.Websockets.API.Objects;

public class ExternalLinkButton : MonoBehaviour
{

    public enum _Link { Discord, Twitter, Github, SteamCommunity, Documentation }
    [SerializeField]
    _Link LinkToOpen;

    Button _Button;

    void OnEnable()
    {
        // Requires a Button on the same GameObject; it is fetched on the first enable and reused
        // afterwards.
        if (_Button == null)
        { _Button = GetComponent<Button>(); }

        _Button.interactable = true;
        _Button.onClick.AddListener(OpenLink);
    }

    void OnDisable()
    {
        // Removes every runtime listener on the button, not only OpenLink, which keeps enable and
        // disable paired so the listener never stacks.
        _Button.onClick.RemoveAllListeners();
    }

    void OpenLink()
    {
        string url = "";

        var notificationTitle = "";

        switch (LinkToOpen)
        {
            case _Link.Discord:
                url = "https://chat.example/invite/overlay";
                notificationTitle = "Discord Link opened in Desktop Browser!";
                break;
            case _Link.Twitter:
                url = "https://social.example/overlaydev";
                notificationTitle = "Twitter Link opened in Desktop Browser!";
                break;
            case _Link.Github:
                url = "https://code.example/overlaydev/overlay-issue-tracker/issues/new/choose";
                notificationTitle = "Github Link opened in Desktop Browser!";
                break;
            case _Link.SteamCommunity:
                url = "https://community.example/app/overlay/discussions/";
                notificationTitle = "Steam Community opened in Desktop Browser!";
                break;
            case _Link.Documentation:
                url = "https://docs.example/overlay/#/";
                notificationTitle = "Documentation opened in Desktop Browser!";
                break;
        }

        // The button stays non-interactable after a click until the component is enabled again,
        // because only OnEnable sets interactable back to true.
        _Button.interactable = false;
        Application.OpenURL(url);

        NotificationObject msg = new NotificationObject();

        msg.messageType = 1;
        msg.title = notificationTitle;
        msg.timeout = 5;
        msg.sourceApp = "XSOverlay Help Button";
        msg.audioPath = "default";
        msg.volume = 0.5f;

        XSTools.log("RECEIVE_EVENT_TEST_NOTIFICATION_SMALL");
        XSOEventSystem.Current.EventQueueNotification(msg);
    }
}
