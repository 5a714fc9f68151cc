namespace Welratra.Errors
{
    // An account call's error as the profile screens take it: the translated server error.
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
