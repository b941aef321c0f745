/*
 * Enumerations shared by the websocket API: per-connection command level, message targets,
 * notification types and subscription tags.
 */
namespace XSOverlay.Websockets.API
{
    public class Enums
    {
        /// <summary>
        /// WebSocketServer assigns one level per connection, and ParseServerMessage acts only on
        /// Limited and Full.
        /// </summary>
        public enum CommandLevel
        {
            None,
            Limited,
            Full
        }

        public enum MessageTarget
        {
            All,
            SystemUI,
            GlobalToolbar,
            WindowToolbar,
            WindowSettings,
            Tooltip
        }

        public enum NotificationType
        {
            None,
            Notifcation,
            Media,
            Persistent
        }

        public enum SubscriptionTag
        {
            DateAndTime,
            DeviceInformation,
            Theme,
            LayoutMode,
            MediaPlayer,
            Languages,
            LanguageMap,
            WindowList,
            ActiveOverlay,
            Settings,
            Performance,
            Notifications
        }
    }
}
