/*
 * Wraps one boolean that JSON maps to and from the property "d".
 */
using Newtonsoft.Json;
namespace Bravatec.Xamarin.Forms
{
    public class BooleanStatus
    {
       [JsonProperty("d")]
        public bool Value { get; set; }
    }
    

}
