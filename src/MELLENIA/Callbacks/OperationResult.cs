/*
 * Success or failure results for callbacks, with an optional typed payload: a success carries a
 * non-null value or none, and a failure carries a non-null exception.
 */
using System;

namespace MELLENIA.Callbacks
{
	public class OperationResult : IOperationResult
	{
		private readonly bool _success;
		private readonly Exception _errorException;

		/// <summary>
		/// The parameterless form is a success with no value and no exception.
		/// </summary>
		public OperationResult()
		{
			_success = true;
		}

		public OperationResult(Exception errorException)
		{
			if (errorException == null)
			{
				throw new ArgumentNullException("errorException");
			}

			_errorException = errorException;
			_success = false;
		}

		public bool Success
		{
			get
			{
				return _success;
			}
		}

		public Exception ErrorException
		{
			get
			{
				return _errorException;
			}
		}
	}

	public class AbstractOperationResult : OperationResult, IAbstractOperationResult
	{
		private readonly object _result;

		public AbstractOperationResult(object result)
		{
			// A success carrying a value must have a non-null one, so OperationResult<T> given
			// null throws here.
			if (result == null)
			{
				throw new ArgumentNullException("result");
			}

			_result = result;
		}

		public AbstractOperationResult(Exception errorException) : base(errorException)
		{
		}

		public object Result
		{
			get
			{
				return _result;
			}
		}
	}

	public class OperationResult<T> : AbstractOperationResult, IOperationResult<T>
	{
		public OperationResult(T result) : base(result)
		{
		}

		public OperationResult(Exception errorException) : base(errorException)
		{
		}

		public new T Result
		{
			get
			{
				var result = base.Result;
				// A failed result holds no value, so Result gives default(T), such as null for a
				// class or 0 for int.
				if (result == null)
				{
					return default(T);
				}

				return (T)result;
			}
		}
	}


}
