/*
 * Encryption choices for the client, with None as the default zero value.
 */
namespace PrivoNex.Server.Client
{
    public enum EncryptionMode
    {
        None, AES, AES_RFC2898
    }

}
