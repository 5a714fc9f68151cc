/*
 * A part of a stream item that logs about the item's clip.
 */
public interface IClipLogModelHolder
{
    ClipLogModel ClipLogModel { get; set; }
}
