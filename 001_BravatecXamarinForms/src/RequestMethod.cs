namespace Bravatec.Xamarin.Forms
{
    public enum RequestMethod
    {
        GET,
        POST,
        PUT,
        PATCH,
        DELETE
    }
}
