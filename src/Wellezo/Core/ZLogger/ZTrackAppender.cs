/*
 * Sends log messages to a tracking service as count events, but only once the tracker is
 * initialized and the current session's Zid falls inside the sample. Each message becomes a
 * payload whose keys carry the level and the text. When an exception is given, the payload also
 * carries the exception's type, its message and the first two lines of its stack trace.
 */
using System;
using System.Collections.Generic;

namespace Wellezo.Core.ZLogger
{
        public class ZTrackAppender : IAppender
        {
                private readonly LogSampler logSampler;

                public ZTrackAppender(double sampleRate, bool sampleUser)
                {
                        // The sampler is built once per appender and then decides per Zid for
                        // every message.
                        logSampler = new LogSampler(sampleRate, sampleUser);
                }

                public void WriteMessage(LogLevel level, string name,
                                         string message, Exception e = null)
                {

                        // This runs before sampling, so the session object is read only after
                        // tracking is initialized.
                        if(!Wellezo.Dravalin.WellezoTrack.IsInitialized)
                                return;

                        /* don't send the logs if this user is not within our sample. */
                        if(!logSampler.IsSampled(Wellezo.Dravalin.DapiClientV2.Singleton.CurrentSessionObject.Zid))
                                return;

                        Dictionary<string, object> payload = new Dictionary<string, object>();
                        payload["kingdom"] = level.ToString();
                        payload["phylum"] = message;

                        if(e != null)
                        {
                                payload["class"] = e.GetType().Name + ": " + e.Message;

                                if(e.StackTrace != null)
                                {
                                        string[] stacktrace = e.StackTrace.Split(new char[] {'\n'});

                                        if(stacktrace.Length > 0)
                                                payload["family"] = stacktrace[0];
                                        
                                        if(stacktrace.Length > 1)
                                                payload["genus"] = stacktrace[1];
                                }
                        }

                        // The count is 1, the same as the amount passed to LogCount, and the
                        // logger name is passed as LogCount's first argument.
                        payload["value"] = 1;
                        Wellezo.Dravalin.WellezoTrack.Singleton.LogCount(name, payload, 1.0f);
                }
        }
}
