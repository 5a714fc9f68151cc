/// <summary>
/// Carries an error for request callbacks: a raw message, an HTTP-error flag, an optional network
/// error and a localized key with a comment, all filled in by callers.
/// </summary>
public class Error {
	public LocalizedString localizedString {
		get;
		set;
	}

	public struct LocalizedString {
		public string key;
		public string comment;
		public LocalizedString (string key, string comment)
		{
			this.key = key;
			this.comment = comment;
		}
	}

    public bool IsHTTPError;

    string error;
	public string RawError {
		get {
			return error;
		}
		set {
			this.error = value;
		}
	}

    public CTVNetworkError networkError;

	public Error () {
	}

	public Error (string error) {
		this.error = error;
	}

	LocalizedString GetMessage (string error) {
		return new LocalizedString ();
	}
}
