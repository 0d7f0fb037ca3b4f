/*
 * Declares a client for service calls. It exposes the client identity, whether user authorization
 * is present and the current session. Each Request returns an IEnumerator for the caller to step
 * through, and hands back the reply through a Ref holder, either as a dictionary or as a string.
 */
using Wellezo.Core.Net;
using Wellezo.Core.UnityUtil;
using System.Collections;
using System.Collections.Generic;

namespace Wellezo.Dravalin.Services.Common
{
    public interface IServiceClient
    {
        ClientId ClientId { get; }
        bool HasUserAuth { get; }
        ServiceSession Session { get; }

        IEnumerator Request (string uri, WebMethod method, Dictionary<string, object> requestParams, Ref<Dictionary<string, object>> contentRef);
        /// <summary>
        /// Same as the overload above, but takes a ServiceSession to use for this one call instead
        /// of Session.
        /// </summary>
        IEnumerator Request (string uri, WebMethod method, Dictionary<string, object> requestParams, Ref<Dictionary<string, object>> contentRef, ServiceSession overrideSession);
        IEnumerator Request (string uri, WebMethod method, Dictionary<string, object> requestParams, Ref<string> contentRef);
        IEnumerator Request (string uri, WebMethod method, Dictionary<string, object> requestParams, Ref<string> contentRef, ServiceSession overrideSession);

        void SetSession(ServiceSession session);
    }
}
