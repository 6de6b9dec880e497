// Stands in for the GameSparks client SDK's typed request/response base: a request is its fields as
// a GSRequest; Send queues a copy that the server stand-in answers on a later frame. Written from the
// game's callers, not from any vendor code.
using System;
using System.Collections.Generic;
using GameSparks.Core;

namespace GameSparks.Api.Requests
{
    public abstract class GSTypedRequest<IN, OUT> where IN : GSTypedRequest<IN, OUT> where OUT : GSTypedResponse
    {
        protected readonly GSRequest request;
        readonly Func<GSData, OUT> _answer;
        bool _durable;

        protected GSTypedRequest(string requestClass, Func<GSData, OUT> answer)
        {
            request = new GSRequest(requestClass);
            _answer = answer;
        }

        public string JSONString => request.JSON;

        protected IN Set(string key, object value) { request.Add(key, value); return (IN)this; }

        public IN SetDurable(bool durable) { _durable = durable; return (IN)this; }
        public IN SetScriptData(GSRequestData scriptData) => Set("scriptData", scriptData);

        public void Send(Action<OUT> callback)
        {
            var copy = new GSRequest((IDictionary<string, object>)GSData.Plain(request));
            copy.Durable = _durable;
            if (callback != null) copy.Callback = data => callback(_answer(data));
            GS.Send(copy);
        }

        /// <summary>Passes state through to the callback with the response.</summary>
        public void Send(Action<OUT, object> callback, object state) => Send(response => callback(response, state));
    }

    public class GSTypedResponse
    {
        protected readonly GSData response;

        public GSTypedResponse(GSData response) { this.response = response ?? new GSData(); }

        public string JSONString => response.JSON;
        public GSData Errors => response.GetGSData("error");
        public bool HasErrors => response.ContainsKey("error");
        public GSData ScriptData => response.GetGSData("scriptData");
    }
}
