/*
 * Serializable description of one camera capture mode: frame size, maximum frame rate and media
 * subtype GUID, each settable after construction. FormatName looks up a readable name for the
 * subtype through GuidNames.GuidNameResolver on every read, and ToString combines all three into
 * one line.
 */
using System;
using System.Drawing;

namespace SOLTADEX.Passive
{
    [Serializable]
    public class CameraCapability
    {      
        private System.Drawing.Size _videoSize;
        private int _maxFrameRate;
        private Guid _mediaSubType;

        public CameraCapability(System.Drawing.Size videoSize, int maxFrameRate, Guid mediaSubType)
        {
            this._videoSize = videoSize;
            this._maxFrameRate = maxFrameRate;
            this._mediaSubType = mediaSubType;
        }

        public System.Drawing.Size VideoSize
        {
            get
            {
                return _videoSize;
            }
            set
            {
                _videoSize = value;
            }
        }
        public int MaxFrameRate
        {
            get
            {
                return _maxFrameRate;
            }
            set
            {
                _maxFrameRate = value;
            }
        }
        public Guid MediaSubType
        {
            get
            {
                return _mediaSubType;
            }
            set
            {
                _mediaSubType = value;
            }
        }

        /// <summary>
        /// Nothing is cached: the name is resolved again on every read, so it always follows the
        /// current MediaSubType.
        /// </summary>
        public string FormatName
        {
            get
            {
                return GuidNames.GuidNameResolver.NameFromGuid(_mediaSubType);
            }
        }

        public override string ToString()
        {
            // For a 640x480 size and a rate of 30 the text is "640x480 " then FormatName, then "
            // 30fps".
            return $"{_videoSize.Width}x{_videoSize.Height} {this.FormatName} {_maxFrameRate}fps";
        }
    }


}
