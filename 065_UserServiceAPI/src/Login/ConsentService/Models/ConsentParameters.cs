/*
 * Internal model that holds only an integer age, which defaults to 0 when unset.
 */
namespace UserService.API.Login.ConsentService.Models
{
    // ReSharper disable InconsistentNaming
#pragma warning disable IDE1006, CC0091 // Deserialized by server
    internal class ConsentParameters 
    {
        public int age;
    }
}
