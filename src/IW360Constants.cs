namespace Civil3DSample
{
    /// <summary>
    /// Simple class to store consumer key/secret and url
    /// </summary>
    class IW360Constants
    {
        /// <summary>
        /// The key and secret are placeholders that must be replaced with real application
        /// credentials before sign-in can succeed.
        /// </summary>
        public const string CONSUMER_KEY = "YOUR_CONSUMER_KEY";
        public const string CONSUMER_SECRET = "YOUR_CONSUMER_SECRET";
        public const string BASE_OAUTH_URL = "https://accounts.autodesk.com";
    }
}
