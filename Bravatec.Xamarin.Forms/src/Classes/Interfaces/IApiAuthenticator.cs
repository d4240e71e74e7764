/*
 * Contract that exchanges a username, a password and an optional expired token for an
 * AuthenticationToken.
 */
using Bravatec.Core.Models.Api;

namespace Bravatec.Xamarin.Forms.Classes.Interfaces
{
    public interface IApiAuthenticator
    {
        AuthenticationToken Authenticate(string username, string password, string expiredToken = null);
    }
}
