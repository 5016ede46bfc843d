/*
 * Checks that encrypting changes the text, that decrypting restores it, and that non-Base64 input
 * decrypts to an empty string.
 */
using ServerCheck.Utility;
using Xunit;

public class EncryptTests
{
    [Fact]
    public void EncryptThenDecryptGivesTheTextBack()
    {
        string cipher = Encrypt.EncryptString("admin password");
        Assert.NotEqual("admin password", cipher);
        Assert.Equal("admin password", Encrypt.DecryptString(cipher));
    }

    [Fact]
    public void DecryptOfBadInputGivesEmpty()
    {
        Assert.Equal("", Encrypt.DecryptString("not base64!"));
    }
}
