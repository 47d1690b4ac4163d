using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Belvinix.Common.PlaceSelection
{
	/// <summary>
	/// Defines the <see cref="DeepCopyExtensions" />
	/// </summary>
	public static class DeepCopyExtensions
	{
		/// <summary>
		/// The DeepCopy
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="self">The self<see cref="T"/></param>
		/// <returns>The <see cref="T"/></returns>
		[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2202:Do not dispose objects multiple times", Justification = "<Ожидание>")]
		public static T DeepCopy<T>(this T self)
		{
			// The check runs on the static type T, not the runtime type. A serializable field that
			// holds a non-serializable object still fails later, inside Serialize.
			if (!typeof(T).IsSerializable)
			{
				throw new ArgumentException("Type must be serializable");
			}

			// Null in gives null out, but only after the serializable check has passed.
			if (ReferenceEquals(self, null))
			{
				return default(T);
			}

			var formatter = new BinaryFormatter();
			using (var stream = new MemoryStream())
			{
				formatter.Serialize(stream, self);
				// The stream must be rewound before reading, otherwise Deserialize would start at
				// the end.
				stream.Seek(0, SeekOrigin.Begin);
				return (T)formatter.Deserialize(stream);
			}
		}
	}
}
