/*
 * Checks shared rules with plain xUnit tests that need no running app or fixture: each test builds
 * its serializer, hasher, helper or validator itself and asserts on what comes back, so the tests
 * share no state and can run in any order.
 */
using Lightning.MAUI.Core.Helpers;
using Lightning.MAUI.Core.Plugins.Validation.Validators;
using Lightning.MAUI.Core.Shared.Cryptography;
using Lightning.MAUI.Core.Shared.Serialization;
using SharedWorkCode = Lightning.MAUI.Core.Shared.Models.TimeNotesExpenses.WorkCode;
using Lightning.MAUI.Core.Shared.Models.TimeNotesExpenses;
using Xunit;

namespace Lightning.MAUI.Tests;

/// <summary>
/// The rules under the jobs that need no running app: the wire format of work codes, the
/// HTML rejection, the offline password hash, phone/e-mail checks and the validators.
/// </summary>
public class SharedRulesTests
{
	[Fact]
	public void WorkCodeReadsTheServersCodedKeysAndFlags()
	{
		// The server's keys are coded: CODE fills Id, COD_TYP the type, DESC_FLG the description
		// flag and MAX_AMT the maximum, so a MAX_AMT of 12 reads as 12m. Serializing back must
		// write the same keys and values again.
		var json = "{\"CODE\":\"INSP\",\"COD_DES\":\"Inspection\",\"COD_TYP\":\"HRS\",\"DESC_FLG\":\"Y\",\"MIN_AMT\":0.25,\"MAX_AMT\":12}";

		var workCode = Serializer.Deserialize<SharedWorkCode>(json);

		Assert.Equal("INSP", workCode.Id);
		Assert.Equal(WorkCodeType.Hours, workCode.WorkCodeType);
		Assert.True(workCode.IsDescriptionRequired);
		Assert.Equal(12m, workCode.MaximumValue);
		var back = new JsonGenericSerializer().Serialize(workCode);
		Assert.Contains("\"COD_TYP\":\"HRS\"", back);
		Assert.Contains("\"DESC_FLG\":\"Y\"", back);
		// The flag is case-sensitive: this replacement changes only the DESC_FLG value, and a
		// lower-case y reads as false. A COD_TYP of Exp reads as the expense type.
		Assert.False(Serializer.Deserialize<SharedWorkCode>(json.Replace("\"Y\"", "\"y\"")).IsDescriptionRequired);
		Assert.Equal(WorkCodeType.Expense, Serializer.Deserialize<SharedWorkCode>(json.Replace("HRS", "Exp")).WorkCodeType);
	}

	[Fact]
	public void AnHtmlPageIsRefusedInsteadOfParsed()
	{
		// Both the generic and the Type overloads throw ArgumentException on an HTML page instead
		// of parsing it.
		Assert.Throws<ArgumentException>(() => Serializer.Deserialize<SharedWorkCode>("<!DOCTYPE html><html></html>"));
		Assert.Throws<ArgumentException>(() => Serializer.Deserialize(typeof(SharedWorkCode), "<!DOCTYPE html>"));
	}

	[Fact]
	public void XmlSerializerRoundTrips()
	{
		var serializer = new XmlGenericSerializer();
		var workCode = new SharedWorkCode { Id = "EXP", Description = "Mileage", MaximumValue = 3 };

		var copy = serializer.Deserialize<SharedWorkCode>(serializer.Serialize(workCode));

		Assert.Equal("Mileage", copy.Description);
		Assert.Equal(3m, copy.MaximumValue);
	}

	[Fact]
	public void StoredPasswordHashMatchesOnlyItsPassword()
	{
		var hasher = new DataHasher();
		var stored = Convert.ToBase64String(hasher.GetHashForInput("Secret#123"));

		Assert.True(hasher.IsInputMatchForHashedValue("Secret#123", stored));
		Assert.False(hasher.IsInputMatchForHashedValue("secret#123", stored));
		Assert.False(hasher.IsInputMatchForHashedValue("", stored));
		// Two hashes of one password differ, so matching cannot compare the stored text with a
		// fresh hash.
		Assert.NotEqual(stored, Convert.ToBase64String(hasher.GetHashForInput("Secret#123")));
	}

	/// <summary>
	/// The first row has ten digits. The second has eleven with the country code and the third has
	/// seven, so both fail. The strip check repeats on every row.
	/// </summary>
	[Theory]
	[InlineData("(555) 123-4567", true)]
	[InlineData("+1 555 123 4567", false)]
	[InlineData("555-1234", false)]
	public void PhoneNumbersNeedExactlyTenDigits(string number, bool valid)
	{
		Assert.Equal(valid, PhoneNumberHelper.IsPhoneNumberValid(number));
		Assert.Equal("5551234567", PhoneNumberHelper.StripPhoneNumberFormatting("(555) 123-4567"));
	}

	[Theory]
	[InlineData("adjuster@lightning.com", true)]
	[InlineData("first.last+tag@mail.co.uk", true)]
	[InlineData("adjuster@lightning", false)]
	[InlineData(null, false)]
	public void EmailAddressesAreChecked(string? email, bool valid)
	{
		Assert.Equal(valid, EmailHelper.IsEmailValid(email!));
	}

	[Fact]
	public void ValidatorsApplyTheirBounds()
	{
		// The bounds as the test pins them: even a zero minimum rejects an empty string, and the
		// maximum is exclusive, so 10 fails and 9 passes. A 9 passed as a long fails where the int
		// 9 passes.
		Assert.True(new MinLengthValidator(3).IsValid("abc"));
		Assert.False(new MinLengthValidator(0).IsValid(""));
		Assert.False(new MaxValueValidator(10).IsValid(10));
		Assert.True(new MaxValueValidator(10).IsValid(9));
		Assert.False(new MaxValueValidator(10).IsValid(9L));
		// The password pattern fails once the capital letter or the # is dropped.
		var password = new RegularExpressionValidator { Pattern = RegularExpressionValidator.PASSWORD_REGEX };
		Assert.True(password.IsValid("Adjuster#2024"));
		Assert.False(password.IsValid("adjuster#2024"));
		Assert.False(password.IsValid("Adjuster2024"));
		// With Required false, a null value passes without being matched.
		Assert.True(new RegularExpressionValidator { Pattern = RegularExpressionValidator.EMAIL_REGEX, Required = false }.IsValid(null!));
	}
}
