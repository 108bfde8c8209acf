/*
 * Checks user input and throws ValidationException carrying the caller's message when a string is
 * null or empty, a key is missing, or an email address is rejected.
 */
using System;
using System.Collections.Generic;
using System.Net.Mail;

namespace Cymetra.Validation
{
	public class ValidationException : Exception
	{
		public ValidationException(string message)
			: base(message)
		{
		}
	}

	/// <summary>
	/// Input checks that throw a ValidationException with the given message.
	/// </summary>
	public static class Input
	{
		public static void ValidateStringNullOrNotEmpty(string value, string message)
		{
			if (string.IsNullOrEmpty(value))
				throw new ValidationException(message);
		}

		public static void ValidateDictionaryHasKey(Dictionary<string, string> values, string key, string messageFormat)
		{
			// A null dictionary fails too; the key fills {0} in messageFormat.
			if (values == null || !values.ContainsKey(key))
				throw new ValidationException(string.Format(messageFormat, key));
		}

		public static void ValidateStringAsEmail(string value, string message)
		{
			if (!EmailAddress.TryValidate(value))
				throw new ValidationException(message);
		}
	}

	public static class EmailAddress
	{
		public static bool TryValidate(string address)
		{
			MailAddress mail;
			// The parsed address must equal the trimmed input, so a form like "Name <address>" is
			// rejected while leading or trailing spaces are accepted.
			return !string.IsNullOrWhiteSpace(address) && MailAddress.TryCreate(address, out mail) && mail.Address == address.Trim();
		}
	}
}
