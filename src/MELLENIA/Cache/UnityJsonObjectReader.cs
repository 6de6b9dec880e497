/*
 * Reads and writes objects marked Serializable as JSON text on a stream with Unity's JsonUtility,
 * through the same reader and writer interfaces as the texture cache. Types derived from
 * UnityEngine.Object are refused, which leaves them to other readers. Both directions run the JSON
 * conversion and the stream access on a worker thread through AsyncOperation.ExecuteThreaded. They
 * check for an abort only after finishing. Each one disposes the stream along with its
 * StreamReader or StreamWriter.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using UnityEngine;
using Jalrarex.Async;
using Jalrarex.Unity.Caching;
using AsyncOperation = Jalrarex.Async.AsyncOperation;

namespace MELLENIA.Cache
{	
	public class UnityJsonObjectReader : IObjectReader, IObjectWriter
	{
		/// <summary>
		/// Only writing uses _pretty; reading parses either layout.
		/// </summary>
		private readonly bool _pretty;
		private readonly Encoding _encoding;
		private static readonly Type UnityBaseType = typeof(UnityEngine.Object);

		/// <summary>
		/// The encoding is required because it is used both to decode on read and to encode on
		/// write.
		/// </summary>
		public UnityJsonObjectReader(bool pretty, Encoding encoding)
		{
			if(encoding == null) {
				throw new ArgumentNullException("encoding");
			}
			_pretty = pretty;
			_encoding = encoding;
		}

		public UnityJsonObjectReader(bool pretty)
			: this(pretty, Encoding.UTF8)
		{ }

		/// <summary>
		/// The default is compact UTF-8 JSON.
		/// </summary>
		public UnityJsonObjectReader()
			: this(false)
		{ }

		private static bool IsSerializable(Type type)
		{
			if(type == null) {
				throw new ArgumentNullException("type");
			}
			// After the Unity object check, this attribute is the only test; fields and
			// constructors are not inspected.
			return type.GetCustomAttribute<SerializableAttribute>(true) != null;
		}

		public bool CanRead(Type type)
		{
			if(type == null) {
				throw new ArgumentNullException("type");
			}
			if(UnityBaseType.IsAssignableFrom(type)) {
				// Note: We don't want to handle Unity guys with custom serialization
				return false;
			}
			return IsSerializable(type);
		}

		public bool CanWrite(Type type)
		{
			if(type == null) {
				throw new ArgumentNullException("type");
			}
			return CanRead(type);
		}

		public IResultAsyncOperation ReadAsync(Stream stream, Type type, object asyncState)
		{
			if(stream == null) {
				throw new ArgumentNullException("stream");
			}
			if(type == null) {
				throw new ArgumentNullException("type");
			}
			if(!CanRead(type)) {
				throw new ArgumentException("Unsupported type: " + type.FullName);
			}
			var threadedWork = new ResultAsyncOperationWork(handle => {
				object value = null;
				// Disposing the reader also closes the stream that was passed in, so the caller
				// cannot reuse it after the read.
				using(var reader = new StreamReader(stream, _encoding)) {
					string json = reader.ReadToEnd();
					// The type argument decides which class is created, so the caller can cast the
					// result to that type.
					value = JsonUtility.FromJson(json, type);
				}
				// An abort is honoured only after the whole parse, and the parsed value is then
				// discarded.
				if(handle.IsAbortRequired) {
					throw new AbortedException();
				}
				handle.Complete(value);
			});
			return AsyncOperation.ExecuteThreaded(threadedWork, asyncState, SynchronizationContext.Current);
		}

		public IAsyncOperation WriteAsync(Stream stream, object value, object asyncState)
		{
			if(stream == null) {
				throw new ArgumentNullException("stream");
			}
			if(value == null) {
				throw new ArgumentNullException("value");
			}
			Type type = value.GetType();
			if(!CanWrite(type)) {
				throw new ArgumentException("Unsupported type: " + type.FullName);
			}

			var work = new AsyncOperationWork(handle => {
				// Disposing the writer flushes the JSON and closes the caller's stream.
				using(var writer = new StreamWriter(stream, _encoding)) {
					string json = JsonUtility.ToJson(value, _pretty);
					writer.Write(json);
				}
				if(handle.IsAbortRequired) {
					throw new AbortedException();
				}
				handle.Complete();
			});
			return AsyncOperation.ExecuteThreaded(work, asyncState, SynchronizationContext.Current);
		}
	}
}
