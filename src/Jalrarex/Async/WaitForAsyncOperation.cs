using System;
using UnityEngine;

namespace Jalrarex.Async
{
    /// <summary>
    /// Ожидает переключения <paramref name="asyncOperation"/> в состояние <see cref="IAsyncOperation.IsCompleted"/> <c>== <see langword="true"/></c>.
    /// </summary>
    public sealed class WaitForAsyncOperation : CustomYieldInstruction
    {
        private readonly IAsyncOperation _asyncOperation;

        /// <summary>
        /// Инициализирует новый экземпляр класса.
        /// </summary>
        /// 
        /// <param name="asyncOperation">Отслеживаемая асинхронная операция.</param>
        public WaitForAsyncOperation(IAsyncOperation asyncOperation)
        {
            if (asyncOperation == null)
            {
                throw (new ArgumentNullException("asyncOperation"));
            }

            _asyncOperation = asyncOperation;
        }

        /// <summary>
        /// Polled by Unity once per frame; the coroutine resumes on the frame the operation reports
        /// completion.
        /// </summary>
        public override bool keepWaiting
        {
            get { return !_asyncOperation.IsCompleted; }
        }
    }
}
