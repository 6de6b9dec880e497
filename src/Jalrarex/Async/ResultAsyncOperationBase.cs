/*
 * Adds a result to the base operation: the untyped class stores it as object and sets it just
 * before completing, and the generic class casts it back to T on read.
 */
namespace Jalrarex.Async
{
	public abstract class ResultAsyncOperationBase : AsyncOperationBase, IResultAsyncOperation
	{
		public ResultAsyncOperationBase(object asyncState) : base(asyncState)
		{
		}

		public object Result
		{
			get
			{
				return _result;
			}
		}

		protected void Complete(object result)
		{
			_result = result;
			Complete();
		}

		private object _result;
	}

	public abstract class ResultAsyncOperationBase<T> : ResultAsyncOperationBase, IResultAsyncOperation<T>
	{
		public ResultAsyncOperationBase(object asyncState) : base(asyncState)
		{
		}

		T IResultAsyncOperation<T>.Result
		{
			get
			{
				var res = this.Result;
				// A null result reads as default(T), e.g. 0 for int, where the cast would throw.
				return Equals(res, null) ? default(T) : (T)res;
			}
		}

		protected void Complete(T result)
		{
			// ReSharper disable once IntroduceOptionalParameters.Global
			base.Complete(result);
		}
	}

}
