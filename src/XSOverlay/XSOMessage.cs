namespace XSOverlay
{
	/// <summary>
	/// This class is used to send initial data over to the overlay.
	/// </summary>
	public class XSOMessage
	{
		/// <summary>
		/// Read as NotificationType when it arrives over UDP.
		/// </summary>
		public int messageType { get; set; }
		public int index { get; set; }
		public float volume { get; set; }
		public string audioPath { get; set; }
		public float timeout { get; set; }
		public float opacity { get; set; }
		public float height { get; set; }
		public string title { get; set; }
		public string content { get; set; }
		public string icon { get; set; }
		/// <summary>
		/// Tells the receiver whether icon holds base64 image data instead of a name.
		/// </summary>
		public bool useBase64Icon { get; set; }
		public string sourceApp { get; set; }
	}
}
