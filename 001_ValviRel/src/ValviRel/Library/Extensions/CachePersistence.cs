/*
 * Persists a single object of type T to disk as JSON, wrapped with a signature of T's type so data
 * saved under another shape can be refused. WriteCacheState clears the directory, sanitises and
 * serialises the item, wraps it with the signature and version, and writes the file.
 * LoadCacheState reads the latest file, lets the subclass migrate the wrapper and judge the
 * signature, then deserialises, validates and sanitises the item. Subclasses supply migration,
 * signature checks, validation, sanitising, serialisation and logging.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using Valvirel.Library.Extensions.Interfaces;
using Newtonsoft.Json;
using Serilog;

namespace Valvirel.Library.Extensions
{
	public abstract class CachePersistence<T> : ICachePersistence<T> where T : class
	{
		/// <summary>
		/// Stored in every wrapper and passed to _MigrateCacheState together with the wrapper's own
		/// stored version.
		/// </summary>
		private const int _typeSignatureVersion = 1;

		readonly IFileContentManager _contentManager;

		readonly Lazy<string> _typeSignature;

		protected CachePersistence(ISystemCalls systemCalls, IFileContentManagerFactory fileContentManagerFactory, string directoryName)
		{
			_contentManager = fileContentManagerFactory.Create(
				directoryName,
				$"{directoryName}_",
				"json"
			);

			// Deferred behind Lazy and serialised compactly with reference preservation, so load
			// and write compare the same string form.
			_typeSignature = LazyHelper.Create(() => CacheJsonHelpers.SerializeWithReferences(systemCalls.GenerateTypeSignature<T>(), false), true);
		}

		public WrappedResult<T> LoadCacheState()
		{
			var loadedFile = _contentManager.GetLatestContentFromDownloadDirectory();

			if (loadedFile == null)
			{
				return _Fail("No file to load");
			}

			// TypeNameHandling.None reads the wrapper as plain data; type names are honoured only
			// later, when the inner item is read.
			var cacheState = PerformSafe.PerformNoLog(() => JsonConvert.DeserializeObject<CacheState>(loadedFile.Content, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.None }));

			if (cacheState == null)
			{
				return _LogErrorReturn($"{_Error}: Could not deserialise cache state");
			}

			// Migration runs before any check, so an older wrapper can be brought to the current
			// form. A null result ends up as the missing-Item error below.
			var migratedCacheState = _MigrateCacheState(cacheState: cacheState, currentTypeSignatureVersion: _typeSignatureVersion, currentTypeSignature: _typeSignature.Value);
			var json = migratedCacheState?.Item;

			if (json == null)
			{
				return _LogErrorReturn($"{_Error}: Missing Item from loaded cache state");
			}

			// The subclass decides whether the stored signature matches. Its error and helper text
			// are returned as they are, without going through _LogError.
			var signatureValidity = _GetLogCacheSignatureValidity(currentTypeSignature: _typeSignature.Value, loadedTypeSignature: migratedCacheState.TypeSignature);

			if (!signatureValidity.Success)
			{
				return WrappedResult.Fail<T>(signatureValidity.Error, signatureValidity.HelperText);
			}

			// The item is read with TypeNameHandling.Objects, so any $type hints in it pick
			// concrete types for polymorphic members.
			var loadedData = PerformSafe.PerformNoLog(() => CacheJsonHelpers.Deserialize<T>(json));

			if (loadedData == null)
			{
				return _LogErrorReturn($"{_Error}: Could not deserialise item");
			}

			if (!_IsStateValid(loadedData))
			{
				return _LogErrorReturn($"{_Error}: Loaded item is not valid");
			}

			// Sanitising runs on write and again here on load.
			return WrappedResult.Create(_SanitiseState(loadedData));
		}

		public void WriteCacheState(T state)
		{
			if (state == null)
			{
				return;
			}

			// Clearing comes before validation, so an invalid state returns only after the old
			// content has been cleared.
			_contentManager.ClearDownloadDirectoryContentExceptFile(null);

			if (!_IsStateValid(state))
			{
				return;
			}

			// The item is serialised to text first and nested as a string, so Item is JSON held
			// inside the outer JSON.
			var cacheState = new CacheState
			{
				TypeSignature = _typeSignature.Value,
				TypeSignatureVersion = _typeSignatureVersion,
				Item = _SerializeState(_SanitiseState(state)),
			};

			var stateJson = _SerializeState(cacheState);

			// A blank result writes nothing, leaving the directory cleared.
			if (string.IsNullOrWhiteSpace(stateJson))
			{
				return;
			}

			_contentManager.WriteTextToFile(stateJson);
		}

		protected abstract CacheState _MigrateCacheState(CacheState cacheState, int currentTypeSignatureVersion, string currentTypeSignature);

		protected abstract Result _GetLogCacheSignatureValidity(string currentTypeSignature, string loadedTypeSignature);

		protected abstract bool _IsStateValid(T state);

		protected abstract T _SanitiseState(T state);

		protected abstract void _LogError(string message);

		protected abstract string _Error { get; }

		protected abstract string _SerializeState<U>(U item);

		protected static WrappedResult<T> _Fail(string message)
		{
			return WrappedResult.Fail<T>(message);
		}

		/// <summary>
		/// Builds a multi-line message listing the persisted signature, then the current one, for
		/// subclasses reporting a mismatch.
		/// </summary>
		protected static string _GenerateTypeSignatureLogMsg(
			string initialMessage,
			string currentTypeSignature,
			string loadedSignature
		)
		{
			return $"{initialMessage}\nPersisted Signature:\n{loadedSignature}\nCurrent Signature:\n{currentTypeSignature}";
		}

		protected WrappedResult<T> _LogErrorReturn(string message)
		{
			_LogError(message);

			return _Fail(message);
		}


		static class CacheJsonHelpers
		{
			/// <summary>
			/// PreserveReferencesHandling.Objects writes $id and $ref, so shared or cyclic objects
			/// are written once.
			/// </summary>
			public static string SerializeWithReferences<TData>(TData data, bool indent = true)
			{
				var settings = new JsonSerializerSettings
				{
					PreserveReferencesHandling = PreserveReferencesHandling.Objects
				};

				var formatting = indent ? Formatting.Indented : Formatting.None;

				return JsonConvert.SerializeObject(data, formatting, settings);
			}

			public static TData Deserialize<TData>(string jsonData)
			{
				return JsonConvert.DeserializeObject<TData>(
					jsonData,
					new JsonSerializerSettings
					{
						// For polymorphic serialization
						TypeNameHandling = TypeNameHandling.Objects,
						PreserveReferencesHandling = PreserveReferencesHandling.Objects,
					}
				);
			}

		}


		/// <summary>
		/// With DataContract present, Newtonsoft serialises only members marked DataMember, which
		/// here are all three.
		/// </summary>
		[DataContract]
		protected class CacheState
		{
			[DataMember]
			public string TypeSignature { get; set; }

			[DataMember]
			public int TypeSignatureVersion { get; set; }

			[DataMember]
			public string Item { get; set; }
		}
	}
}
