namespace GARRETRA.WebParts.Utilities
{
    /// <summary>
    /// Hold web application information.
    /// </summary>
    class WebAppInfo
    {
        #region Properties
        /// <summary>
        /// web application name
        /// </summary>
        public string Name;

        /// <summary>
        ///  web application url
        /// </summary>
        public string Url;

        /// <summary>
        /// GARRETRA Metadata server for this web application
        /// </summary>
        public string MetadataServer;

        /// <summary>
        /// GARRETRA Metadata Port for this web application
        /// </summary>
        public int MetadataPort;
        #endregion
    }
}
