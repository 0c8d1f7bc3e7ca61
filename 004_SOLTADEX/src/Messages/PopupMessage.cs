using System.Drawing;

namespace Messages
{
    /// <summary>
    /// Plain holder with no validation; setters store whatever is passed, including null text or
    /// payload, and getters return those same references.
    /// </summary>
    internal class PopupMessage
    {
        private string text;
        private byte[] payload;
        private Size size;
        /// <summary>
        /// Null means no pointer position was given.
        /// </summary>
        private Point? anchor;

        public int MessageType { get; set; }

        public string GetText() => text;

        public void SetText(string value) => text = value;

        public byte[] GetPayload() => payload;

        /// <summary>
        /// The array is stored by reference, so later changes by the caller show through
        /// GetPayload.
        /// </summary>
        public void SetPayload(byte[] value) => payload = value;

        public Size GetSize() => size;

        public void SetSize(Size value) => size = value;

        public Point? GetAnchor() => anchor;

        public void SetAnchor(Point? value) => anchor = value;
    }
}
