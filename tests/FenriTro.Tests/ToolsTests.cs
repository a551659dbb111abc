/*
 * Checks that the two EmailValidator classes, in namespaces differing only in letter case, give
 * identical verdicts, and that Decrypt undoes Encrypt.
 */
using Xunit;

public class ToolsTests
{
	[Theory]
	[InlineData("john.doe@example.com", true, true)]
	[InlineData("<  john.doe@example.co.uk >", true, true)]
	[InlineData("john.doe.example.com", true, false)]
	[InlineData("john@example.xyz", true, false)]
	[InlineData("john@localhost", false, true)]
	[InlineData("john@localhost", true, false)]
	public void EmailValidatorAcceptsOnlyWellFormedAddresses(string email, bool extensionRequired, bool expected)
	{
		Assert.Equal(expected, FenriTro.JMTools.EmailValidator.Valid(email, extensionRequired));
		Assert.Equal(expected, fenritro.JMTools.EmailValidator.Valid(email, extensionRequired));
	}

	[Fact]
	public void DecryptGivesBackWhatEncryptMade()
	{
		string encrypted = FenriTro.CryptoEncrypt.encrypt("some text;42");
		// Inequality rules out an identity transform passing the round trip.
		Assert.NotEqual("some text;42", encrypted);
		Assert.Equal("some text;42", FenriTro.CryptoDecrypt.Decrypt(encrypted));
	}
}
