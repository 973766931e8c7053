/// <summary>
/// A two-way string transform: Encrypt and Decrypt each take a string and return a string.
/// </summary>
public interface QualeniaEncrypter
{
	string Encrypt(string s);
	string Decrypt(string s);
}
