/*
 * Lists HTTP verbs; Get, Post and Put are aliases equal to GET, POST and PUT.
 */
namespace Bravatec.Xamarin.Forms
{
    public enum RequestMethod
    {
        GET,
        POST,
        PUT,
        PATCH,
        DELETE,
        Get = GET,
        Post = POST,
        Put = PUT
    }
}
