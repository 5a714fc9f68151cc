namespace EldaRix.Enums
{
    /*
     * How SaveManager writes what it saves.
     */
    public enum StorageMethod
    {
        JSON
    }
}
