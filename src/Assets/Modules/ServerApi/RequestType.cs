namespace Assets.modules.ServerApi
{
    /// <summary>
    /// The HTTP verb of a server API call; it travels as the "_method" form field.
    /// </summary>
    public enum RequestType
    {
        GET,
        POST,
        PUT,
        DELETE
    }
}
