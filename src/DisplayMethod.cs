/*
 * When a remark is shown, by the names the server sends; none when it sends nothing.
 */
public enum DisplayMethod
{
    none = 0,
    preroll,
    postroll,
}
