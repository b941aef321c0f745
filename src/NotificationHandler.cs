/*
 * Handles notification display. Awake publishes the component as the static Instance, and Start
 * hides the notification overlay by zeroing its opacity. PackB64Icon turns a notification's icon
 * field into base64 PNG text, choosing among three built-in textures or an image file on disk.
 * LoadAudioFile fetches an OGG Vorbis clip and plays it once on the shared audio source. The two
 * test methods build randomized NotificationObject messages from the lists at the end of the class
 * and queue them on XSOEventSystem.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Mixpanel;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using XSOverlay;
using static XSOverlay.Websockets.API.Objects;
using XSOverlay.WebApp;


public class NotificationHandler : MonoBehaviour
{
    /// <summary>
    /// Set in Awake with no check, so if several handlers exist, the last one to wake is the one
    /// callers reach.
    /// </summary>
    public static NotificationHandler Instance;

    [SerializeField] GameObject PopupNotification;
    [SerializeField] Unity_Overlay NotificationOverlay;
    [SerializeField] Texture2D NotificationImageDEFAULT;
    [SerializeField] Texture2D NotificationImageERROR;
    [SerializeField] Texture2D NotificationImageWARNING;

    [SerializeField] AudioClip NotificationSoundDEFAULT;
    [SerializeField] AudioClip NotificationSoundERROR;
    [SerializeField] AudioClip NotificationSoundWARNING;

    [SerializeField] Vector2 OpenNotificationSmall;
    [SerializeField] Vector2 OpenNotificationLarge;
    [SerializeField] Vector2 ClosedNotification;

    [SerializeField] AudioSource NotificationAudioSource;

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        NotificationOverlay.opacity = 0;
    }

    /// <summary>
    /// A message already flagged as base64 is returned untouched. The names default, warning and
    /// error, in any case, pick built-in textures, with null or empty meaning default; anything
    /// else is treated as a file path. Failures end in a string rather than an exception: a missing
    /// file yields the default icon, while an encoding error yields an empty string.
    /// </summary>
    public string PackB64Icon(NotificationObject msg)
    {
        if (msg.useBase64Icon)
            return msg.icon;

        string retVal = "";

        try
        {
            Texture2D image;

            if (string.IsNullOrEmpty(msg.icon) || msg.icon.ToLower() == "default")
                image = NotificationImageDEFAULT;
            else if (msg.icon.ToLower() == "warning")
                image = NotificationImageWARNING;
            else if (msg.icon.ToLower() == "error")
                image = NotificationImageERROR;
            else
            {
                // The inner try keeps a disk read failure local, so an unreadable file still
                // produces the default icon instead of falling through to the empty result.
                try
                {
                    if (System.IO.File.Exists(msg.icon))
                        image = LoadImageFromDisk(msg.icon);
                    else
                        image = NotificationImageDEFAULT;
                }
                catch (Exception e)
                {
                    image = NotificationImageDEFAULT;
                    XSTools.log($"Failed to load image from disk at path '{msg.icon}'\n{e}");
                }
            }

            // A null image, such as an unassigned built-in texture field, leaves the result empty.
            if (image != null)
                retVal = Convert.ToBase64String(image.EncodeToPNG());
            // A texture loaded from disk is needed only for this encoding.
            if (image != null && image != NotificationImageDEFAULT && image != NotificationImageWARNING && image != NotificationImageERROR)
                Destroy(image);
        }
        catch (Exception e)
        {
            XSTools.log($"Failed to encode image to base64:\n{e}\n{msg.icon}");
        }
        

        return retVal;
    }

    /// <summary>
    /// Returns null when the path does not exist. The 2x2 size is only a placeholder that LoadImage
    /// replaces with the decoded image's size. The caller owns the returned texture and should
    /// Destroy it, as PackB64Icon does.
    /// </summary>
    public static Texture2D LoadImageFromDisk(string filePath)
    {
        Texture2D texture2D = null;

        if (System.IO.File.Exists(filePath))
        {
            byte[] fileData = System.IO.File.ReadAllBytes(filePath);
            texture2D = new Texture2D(2, 2);
            texture2D.LoadImage(fileData);
        }

        return texture2D;
    }

    /// <summary>
    /// Coroutine that plays the fetched clip once on NotificationAudioSource at the given volume;
    /// PlayOneShot lets it overlap sounds already playing on that source. Failures are only logged,
    /// and the using block disposes the request after the clip is taken.
    /// </summary>
    IEnumerator LoadAudioFile(string pathToFile, float volume)
    {
        using (UnityWebRequest www = UnityWebRequestMultimedia.GetAudioClip(pathToFile, AudioType.OGGVORBIS))
        {
            yield return www.SendWebRequest();

            if (www.isHttpError || www.isNetworkError)
            {
                XSTools.log(www.error); 
            }
            else if (www.isDone)
            {
                AudioClip clip = DownloadHandlerAudioClip.GetContent(www);

                if (clip != null)
                {
                    NotificationAudioSource.PlayOneShot(clip, volume);
                }
            }
        }
    }

    /// <summary>
    /// One index picks both title and content so matching entries stay together, which needs
    /// RandomTitle and RandomContent to keep equal lengths. With 18 entries each, Random.Range(0,
    /// 18) yields 0 to 17 because the integer overload excludes its upper bound; height likewise
    /// falls in 90 to 139.
    /// </summary>
    public void CreateLargeTestNotification()
    {
        int randomIndex = UnityEngine.Random.Range(0, RandomTitle.Count);
        var ev = new NotificationObject();
        ev.messageType = 1;
        ev.type = 0;
        ev.title = RandomTitle[randomIndex];
        ev.content = RandomContent[randomIndex];
        ev.height = UnityEngine.Random.Range(90, 140);
        ev.timeout = 5;
        ev.sourceApp = "XSOverlay Test";
        ev.audioPath = "default";
        ev.volume = 0.5f;
        ev.opacity = 1;
        int randIconIndex = UnityEngine.Random.Range(0, RandomIcon.Count);
        ev.icon = RandomIcon[randIconIndex];

        XSTools.log("RECEIVE_EVENT_TEST_NOTIFICATION_LARGE");
        XSOEventSystem.Current.EventQueueNotification(ev);
    }

    /// <summary>
    /// Uses a fixed rich-text title and sets no content or height; only the icon is random.
    /// </summary>
    public void CreateSmallTestNotification()
    {
        int randomIndex = UnityEngine.Random.Range(0, RandomTitle.Count);
        var ev = new NotificationObject();
        ev.messageType = 1;
        ev.type = 0;
        ev.title = "<b>SMALL</b> test <size=24>notification</size> <br>?";
        ev.timeout = 5;
        ev.sourceApp = "XSOverlay Test";
        ev.audioPath = "default";
        ev.volume = 0.5f;
        ev.opacity = 1;
        int randIconIndex = UnityEngine.Random.Range(0, RandomIcon.Count);
        ev.icon = RandomIcon[randIconIndex];

        XSTools.log("RECEIVE_EVENT_TEST_NOTIFICATION_SMALL");
        XSOEventSystem.Current.EventQueueNotification(ev);
    }


    List<string> RandomTitle = new List<string>()
    { "Hello?", "This is a test notification!", "All of your bases are belong to us!",
    "What's a title?", "Hey, you look pretty cute!", "Wanna go to Applebees?", "Pebble's favorite movie is Shrek",
    "Shaders are kind of neat", "Are you still there?", "Knock Knock", "What are you looking at?",
    "Nothing to see here", "Bees! Bees everywhere! Help!", "Work Work...", "This notification is way too long! Why is it so long?!",
    "Dedicated to Ripley...", "Dedicated to Weyland...", "I wonder what punch line ill get from copilot?"};

    List<string> RandomContent = new List<string>()
    { "Is this thing on? Who are you?", "... And this is some test content!", "Uh.. Actually, that's improper grammar, and, yes, that's how you spell grammar.",
    "What's a content?", "Awh, I can see you blushing from here.", "Did someone say bees? Oh.. No, not the type of bee I expected.", "あぁあぁあぁあぁあぁあぁあぁあぁあぁあぁ - His response, probably.",
    "Especially Geometry shaders. Those are exceptionally cool.", "No. Nobody is here. Pack up your bags, time to go home.", "This is where you say 'Who's there?'.. come on, I don't want to wait all day for this joke.",
    "Hopefully the notification that just popped up.. Otherwise it was kind of a pointless test.", "Nothing at all. Stop looking. I'm shy.", "According to all known laws of aviati... Ah.. forget it. This is a dead joke at this point.",
    "Me not that kind of notification.", "Seriously, why is this notification so long? Who even needs this much space for a notification?", 
    "My favorite cat... Don't tell Weyland, he might get jealous.", "Because he definitely got jealous when he found out about Ripley.", "I don't know, but I hope it's something clever. - Copilot"};


    /// <summary>
    /// Each entry is one of the names PackB64Icon maps to a built-in texture.
    /// </summary>
    List<string> RandomIcon = new List<string>()
    { "default", "warning", "error" };

    List<string> RandomNotificationColor = new List<string>()
    { "#ffffff", "#dbaa4f", "#cc5a52" };

    List<float> RandomHeight = new List<float>()
    { 100, 90, 130,
    90, 100, 90,
    90, 100, 100,
    90, 90, 140,
    140, 100, 140,
    90};
}
