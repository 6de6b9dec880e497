/*
 * Lets a typed request be sent with a callback that also receives a caller-supplied state object.
 * Send wraps the request, callback and state in a private holder, and the holder's SendRequest
 * passes its own InnerCallback to the request's one-argument Send. When the response arrives,
 * InnerCallback hands it on to the caller's callback together with the stored state.
 */
using System;
using GameSparks.Api.Requests;
using GameSparks.Core;

namespace GameSparks.Api.Requests
{
    public static class GSTypedRequestExtensions
    {
        public static void Send<IN, OUT>(this IN request, Action<OUT, System.Object> callback, System.Object state) where IN : GSTypedRequest<IN, OUT> where OUT : GSTypedResponse
        {
            GSTypedRequestHolder<IN, OUT> holder = new GSTypedRequestHolder<IN, OUT>(request, callback, state);
            holder.SendRequest();
        }
        class GSTypedRequestHolder<IN, OUT> where IN : GSTypedRequest<IN, OUT> where OUT : GSTypedResponse
        {
            private readonly IN _request;
            private readonly Action<OUT, System.Object> _callback;
            private readonly System.Object _state;

            /// <summary>
            /// A null request or callback throws ArgumentNullException before anything is sent,
            /// while state may stay null and is passed through unchanged.
            /// </summary>
            public GSTypedRequestHolder(IN request, Action<OUT, System.Object> callback, System.Object state = null)
            {
                if (request == null)
                {
                    throw new ArgumentNullException("request");
                }
                if (callback == null)
                {
                    throw new ArgumentNullException("callback");
                }

                _request = request;
                _callback = callback;
                _state = state;
            }

            public void SendRequest()
            {
                _request.Send(InnerCallback);
            }

            private void InnerCallback(OUT response)
            {
                _callback(response, _state);
            }
        }
    }
}
