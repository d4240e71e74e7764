/*
 * Declares a contract that groups platform services: saving and loading text by file name,
 * password storage per user, photo and video media pickers, connection status, sleep mode, the
 * current map Position, external storage paths, and encrypting or decrypting a token with a
 * password.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace Bravatec.Xamarin.Forms
{
    public interface ISettingsManager
    {
        bool Save(string filename, string text);
        string Load(string filename);
        MediaPicker InitMediaPicker();
        MediaPicker InitMediaPicker_video();
        bool SavePassword(string Username, string Password);
        string LoadPassword(string Username);
        string InternetConnectionStatus();
        void SetSleepMode(bool On);
        Position GetCurrentLocation();
        List<string> GetExternalStorage();
        byte[] SaveFiles(string filename);
        string EncryptToken(string Token, string Password);
        string DecryptToken(string Token, string Password);
    }
}
