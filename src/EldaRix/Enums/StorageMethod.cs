/*
 * How SaveManager writes what it saves.
 */
namespace EldaRix.Enums
{
    public enum StorageMethod
    {
        JSON
    }
}
