/*
 * JSON converter that writes a SecureString as plain text by having DecryptSecureString feed
 * writer.WriteValue; a value of any other type writes nothing.
 */
using Torsalor.Utilities;
using Newtonsoft.Json;
using System;
using System.Security;

namespace Torsalor.Serialization
{
	public sealed class SecurePasswordSerializer : JsonConverter
	{
		/// <summary>
		/// NOT RECOMMENDED! It will expose the password to memory !!!
		/// </summary>
		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			if (value is SecureString password)
			{
				password.DecryptSecureString(writer.WriteValue);
			}
		}

		/// <summary>
		/// Any attempt to deserialize through this converter throws, so it is for output only.
		/// </summary>
		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			throw new NotSupportedException("This operation is not supported.");
		}

		public override bool CanConvert(Type objectType)
		{
			return typeof(SecureString).IsAssignableFrom(objectType);
		}
	}
}
