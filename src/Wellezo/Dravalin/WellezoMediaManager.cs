/*
 * Uploads media through the shared DAPI client under the auth session tied to a social network id
 * and reports the outcome through a callback. Upload looks up that session and builds an "image"
 * dictionary from whichever inputs are non-empty. It then switches DapiClientV2 to the looked-up
 * session, issues "Media.upload" through CommonDapiCall, and switches straight back to the session
 * that was current before. CommonDapiCall turns each DapiResponse into an error message or a data
 * dictionary for the callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Wellezo.Dravalin
{
    public static class WellezoMediaManager
    {
        /// <summary>
        /// On error, data is null and errorMessage is set. On success, errorMessage is null.
        /// </summary>
        public delegate void WellezoMediaCallback(Dictionary<string, object> data,
                                                string errorMessage);

        private static void CommonDapiCall(string method,
                                           Dictionary<string, object> arguments,
                                           WellezoMediaCallback callback)
        {
            DapiClientV2.Singleton.CallImmediate(method,
                                                 arguments,
                                                 delegate(DapiResponse response)
                                                 {
                                                     // Errors are logged to the Unity console whether or
                                                     // not a callback was given.
                                                     if (response.Error)
                                                     {
                                                         Debug.LogError(
                                                             String.Format(
                                                                 "Dapi Error: {0} type: {1}",
                                                                 response.
                                                                     ErrorMessage,
                                                                 response.
                                                                     ErrorType));

                                                         if (callback != null)
                                                         {
                                                             callback(null,
                                                                      response.
                                                                          ErrorMessage);
                                                         }
                                                     }
                                                     else
                                                     {
                                                         // This is a direct cast, so a null Data passes
                                                         // through as null, but Data of any other type throws
                                                         // InvalidCastException.
                                                         var data =
                                                             (Dictionary<String,
                                                                         object>
                                                              )response.Data;

                                                         if (callback != null)
                                                         {
                                                             callback(data,
                                                                      null);
                                                         }
                                                     }
                                                 });
        }

        public static void Upload(string encodedString,
                                  string fileName,
                                  string type,
                                  string zid,
                                  ZDKSNID snid,
                                  WellezoMediaCallback callback)
        {
            WellezoUsersessionManager um = WellezoUsersessionManager.Singleton;

            // The session current before the switch is saved here so that it can be restored after
            // the upload call.
            WellezoUsersession usesessprev = DapiClientV2.Singleton.
                                               CurrentSessionObject;

            //Cache current DAPI context session

            WellezoUsersession userSession = um.GetSession(snid, false);

            // With no session and a callback, the error is reported once here and the method
            // returns before any request is built.
            if (userSession == null && callback != null)
            {
                callback(null,
                         "Media Service requires an auth context to upload");
                return;
            }

            if (userSession != null)
            {
                // "zid" is added only when non-empty, but "image" is always added, even when
                // empty. For example, with only fileName "a.png" given, image holds just {"name":
                // "a.png"}.
                Dictionary<string, object> arguments = new Dictionary
                    <string, object>();

                Dictionary<string, object> image = new Dictionary<string, object>
                                                   ();

                if (!String.IsNullOrEmpty(zid))
                {
                    arguments.Add("zid", zid);
                }

                if (!String.IsNullOrEmpty(encodedString))
                {
                    image["content"] = encodedString;
                }

                if (!String.IsNullOrEmpty(fileName))
                {
                    image["name"] = fileName;
                }

                if (!String.IsNullOrEmpty(type))
                {
                    image["type"] = type;
                }

                arguments.Add("image", image);

                // This writes the entire encoded content to the Unity log.
                Debug.Log(encodedString);

                //Tell DAPI to switch session
                DapiClientV2.Singleton.SetToUserContext(userSession);

                // The call sits between the two context switches. The restore runs as soon as
                // CommonDapiCall returns, whatever the response turns out to be.
                CommonDapiCall("Media.upload",
                               arguments,
                               callback);

                //Tell DAPI to switch back session
                DapiClientV2.Singleton.SetToUserContext(usesessprev);
            }
            else
                if (callback != null)
                {
                    callback(null,
                             String.Format(
                                 "The provided SNID, {0}, has no valid auth context",
                                 snid));
                }
        }
    }
}
