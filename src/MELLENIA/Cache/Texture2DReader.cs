/*
 * Reads and writes Texture2D objects as bytes on a stream for a cache built on Jalrarex async
 * operations. A read copies the whole stream into a byte array on a worker thread. A continuation
 * then either builds an ASTC texture from the size and format in its header or decodes the bytes
 * with LoadImage; any failure destroys the partly built texture and yields an error result. A
 * write encodes on the calling thread, as PNG for non-ASTC formats and as raw ASTC data otherwise,
 * so encoding errors come back at once and only the stream write is threaded. Both paths check for
 * an abort request only after the blocking work is done.
 */
using System;
using System.IO;
using System.Threading;
using UnityEngine;
using Jalrarex.Async;
using Jalrarex.Unity.Caching;
using AsyncOperation = Jalrarex.Async.AsyncOperation;

namespace MELLENIA.Cache
{	
	public class Texture2DReader : IObjectReader, IObjectWriter
	{
		/// <summary>
		/// Type equality is used, so only this exact type is accepted.
		/// </summary>
		private static readonly Type SupportedType = typeof(Texture2D);

		public bool CanRead(Type type)
		{
			if(type == null) {
				throw new ArgumentNullException("type");
			}
			return type == SupportedType;
		}

		public bool CanWrite(Type type)
		{
			if(type == null) {
				throw new ArgumentNullException("type");
			}
			// Writing accepts exactly the types that reading accepts.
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

			
			var threadedWork = new ResultAsyncOperationWork<byte[]>(handle => {
				var bytes = stream.ReadToEnd();
				// The abort flag is checked only after the full read, so an abort still reads the
				// whole stream before failing.
				if(handle.IsAbortRequired) {
					throw new AbortedException();
				}
				handle.Complete(bytes);
			});
			var threaded = AsyncOperation.ExecuteThreaded(threadedWork, asyncState, SynchronizationContext.Current);

			return AsyncOperation.Then(threaded, asyncOperation => {
				Exception error = asyncOperation.ErrorException;
				// A failed read skips decoding and passes the same exception on with the original
				// async state.
				if(error != null) {
					return AsyncOperation.FromErrorResult<Texture2D>(error, asyncOperation.AsyncState);
				}

				byte[] bytes = asyncOperation.Result;

				ASTCImageData astcData = new ASTCImageData(bytes);

				Texture2D texture;
				// ASTC data is recognised from the bytes themselves, not from the requested type.
				if(astcData.IsValidASTCImage()){

					TextureFormat? format = astcData.GetASTCFormat();
					int[] dimensions = astcData.GetASTCDimensions();
					// The ASTC texture is created at its stored size without mipmaps; format.Value
					// requires GetASTCFormat to return a value for any image that passed the
					// validity check.
					texture = new Texture2D(dimensions[0], dimensions[1], format.Value, false, false);
					try {
						texture.LoadRawTextureData(astcData.GetRawPixelData());
						texture.Apply();
					} catch(Exception ex) {
						error = ex;
					}

				}else{
					// LoadImage replaces this texture's size with that of the decoded image, so
					// 128x128 only matters if decoding fails.
					texture = new Texture2D(128, 128, TextureFormat.ARGB32, false, false);
					try {
						// LoadImage reports bad data by returning false, so this turns that result
						// into an exception that the catch below records.
						if(!texture.LoadImage(bytes)) {
							throw new InvalidOperationException("Texture2D.LoadImage() failed");
						}
					} catch(Exception ex) {
						error = ex;
					}	
				}
				// Destroying the half-built texture on failure keeps an unused Unity object from
				// lingering, and the caller receives only the error.
				if(error != null && texture != null) {
					UnityEngine.Object.Destroy(texture);
					texture = null;
				}

				return error != null ?
					AsyncOperation.FromErrorResult<Texture2D>(error, asyncOperation.AsyncState) :
					AsyncOperation.FromResult(texture, asyncOperation.AsyncState);
			}, asyncState);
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

			// Simple operation that can fail early
			byte[] bytes = null;
			Exception error = null;
			try {
				Texture2D texture = (Texture2D)value;

				// Non-ASTC textures are re-encoded as PNG, while ASTC textures keep their
				// compressed bytes wrapped with the format and size by ASTCImageData.
				if(!ASTCImageData.IsASTCFormat(texture.format)){
					bytes = texture.EncodeToPNG();
				}else{
					ASTCImageData astcData = new ASTCImageData(texture.format, texture.width, texture.height, texture.GetRawTextureData());
					bytes = astcData.GetRawTextureData();
				}
			} catch(Exception ex) {
				error = ex;
			}
			// The encoding error is returned as a failed operation instead of being thrown, so
			// callers handle both kinds of failure the same way.
			if(error != null) {
				return AsyncOperation.FromError(error, asyncState);
			}

			var work = new AsyncOperationWork(handle => {
				stream.Write(bytes);
				if(handle.IsAbortRequired) {
					throw new AbortedException();
				}
				handle.Complete();
			});
			return AsyncOperation.ExecuteThreaded(work, asyncState, SynchronizationContext.Current);
		}
	}
}
