/*
 * Contract for encrypting and decrypting strings, each call given a key and an IV.
 */
namespace Linker.Classes
{
    public interface ICryptoService
    {
        string Encypt(string data, string key, string iv);
        string Decrypt(string data, string key, string iv);
    }
}
