using System;
using System.Collections.Generic;
using System.Formats.Tar;
using System.IO;
using System.Text.Json;
using System.Threading;

namespace LORRAVIA.DataSharing
{
	/// <summary>
	/// Saves a shared-data package to a tar file and loads it back. A package type is registered
	/// first; the object is written as one JSON entry named after its type, with public fields and
	/// properties.
	/// </summary>
	public static class DataSharingModule
	{
		private static readonly HashSet<Type> registeredTypes = new();
		private static readonly object registrationLock = new();

		private static readonly JsonSerializerOptions jsonOptions = new()
		{
			IncludeFields = true,
			WriteIndented = true,
		};

		/// <summary>Starts the registration of a package type; <see cref="Registration.Register"/> completes it.</summary>
		public static Registration Register<T>() => new Registration(typeof(T));

		/// <summary>
		/// Writes the object to a new tar file at the path, replacing any file there. The object's
		/// type must have been registered. A cancelled token stops the save before the file is made.
		/// </summary>
		public static void SaveObject(object obj, string tarFilePath, CancellationToken? cancellationToken)
		{
			ArgumentNullException.ThrowIfNull(obj);
			var type = obj.GetType();
			if (!IsRegistered(type))
				throw new InvalidOperationException($"The type {type.FullName} is not registered for data sharing.");

			cancellationToken?.ThrowIfCancellationRequested();
			var json = JsonSerializer.SerializeToUtf8Bytes(obj, type, jsonOptions);

			using var file = File.Create(tarFilePath);
			using var writer = new TarWriter(file, TarEntryFormat.Pax, leaveOpen: false);
			var entry = new PaxTarEntry(TarEntryType.RegularFile, EntryName(type))
			{
				DataStream = new MemoryStream(json),
			};
			writer.WriteEntry(entry);
		}

		/// <summary>
		/// Reads the entry of the given type from the tar file. A file without such an entry
		/// throws, and so does a type that was never registered.
		/// </summary>
		public static object LoadObject(string tarFilePath, Type type)
		{
			if (!IsRegistered(type))
				throw new InvalidOperationException($"The type {type.FullName} is not registered for data sharing.");

			var name = EntryName(type);
			using var file = File.OpenRead(tarFilePath);
			using var reader = new TarReader(file);
			TarEntry? entry;
			while ((entry = reader.GetNextEntry()) != null)
			{
				if (entry.Name == name && entry.DataStream != null)
					return JsonSerializer.Deserialize(entry.DataStream, type, jsonOptions)
						?? throw new InvalidDataException($"The entry {name} of {tarFilePath} is empty.");
			}
			throw new InvalidDataException($"{tarFilePath} holds no {type.Name} package.");
		}

		private static bool IsRegistered(Type type)
		{
			lock (registrationLock)
				return registeredTypes.Contains(type);
		}

		private static string EntryName(Type type) => type.FullName + ".json";

		/// <summary>A pending registration of one package type.</summary>
		public sealed class Registration
		{
			private readonly Type type;

			internal Registration(Type type) => this.type = type;

			/// <summary>Completes the registration; registering a type twice is harmless.</summary>
			public Type Register()
			{
				lock (registrationLock)
					registeredTypes.Add(type);
				return type;
			}
		}
	}
}
