/*
 * Wraps a DataAccess so callers can reach the API without passing a logout callback on every call.
 * The constructor takes the DataAccess from the given DataManager, or creates a new one when there
 * is none, and fixes a default logout action. Each method forwards to DataAccess and uses the
 * caller's logout when one is given, otherwise this default.
 */
using System;
using System.Threading.Tasks;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Enums;
namespace Bravatec.Xamarin.Shell.Classes
{
    public class Api
    {
        private readonly DataManager DataManager;
        private readonly DataAccess DataAccess;
        private readonly Action Logout;
        public Api(DataManager dataManager = null, Action LogoutMethod = null)
        {
            DataManager = dataManager;
            DataAccess = dataManager?.DataAccess ?? new DataAccess();
            // The default lambda reads DataManager.Options only when it is invoked, not while the
            // Api is being constructed.
            Logout = LogoutMethod ?? (() => Menu.BaseMenuData.Logout(DataManager.Options, false));
        }
        public Task<(bool success, T data)> CallApiAsync<T>(string path, RequestMethod requestMethod, object payload = null, Action logout = null, bool throwExceptions = false, bool addToken = true) => DataAccess.CallApiAsync<T>(path, requestMethod, payload, logout ?? Logout, throwExceptions);
        public Task<bool> CallApiNoContentAsync(string path, RequestMethod requestMethod, object payload = null, Action logout = null, bool throwExceptions = false) => DataAccess.CallApiNoContentAsync(path, requestMethod, payload, logout ?? Logout, throwExceptions);
        /// <summary>
        /// Unlike the other calls, this one always forwards the default logout action.
        /// </summary>
        public Task<bool> IsApiEnabled() => DataAccess.IsApiEnabled(Logout);
        public Task<(bool success, string serverPath)> UploadFile(string path, RequestMethod requestMethod, byte[] payload, string name, string filename, Action logout = null, bool throwExceptions = false) => DataAccess.ApiUploadFile(path, requestMethod, payload, name, filename, logout ?? Logout, throwExceptions);
    }
}
