/*
 * Groups the optional prompt (title, subtitle) and info bar (subtitle, icon) shown over a clip;
 * both are nullable, so either may be absent.
 */
using System.Runtime.Serialization;

public struct ClipOverlay : ISerializable
{
        public struct InfoBar
        {
                public string subtitle;
                public string icon;
        }

        public struct Prompt
        {
                public string title;
                public string subtitle;
        }

        public Prompt? prompt;

        public InfoBar? infobar;

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
        }
}
