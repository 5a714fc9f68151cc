/*
 * An account call's error as the profile screens take it: the translated server error.
 */
namespace Welratra.Errors
{
    public class Error : global::Error
    {
        public Error(global::Error source) : base(source.RawError)
        {
            localizedString = source.localizedString;
            IsHTTPError = source.IsHTTPError;
            networkError = source.networkError;
        }
    }
}
