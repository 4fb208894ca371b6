/*
 * Turns each log4net event into one compact JSON object followed by a newline. Each object holds a
 * UTC timestamp taken when the line is written, the level, machine name, process id, a session id
 * and the rendered message. It adds the active drawing's file path when AutoCAD has one open.
 * Exceptions are written as nested objects. The session id is static, so all layouts share it
 * until `RenewProcessSessionId` replaces it.
 */
using log4net.Layout;
using log4net.Core;
using System.Collections.Generic;
using System.Diagnostics;
using System;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Newtonsoft.Json;

namespace Civil3DConnect.Logging
{
    [ExcludeFromCodeCoverage]
    internal class JsonLayout : LayoutSkeleton
    {
        /// <summary>
        /// Static and shared by every layout instance. Each renewal changes the id written on all
        /// later lines.
        /// </summary>
        public static string ProcessSessionId { get; private set; } = Guid.NewGuid().ToString();
        private static readonly int s_processId = Process.GetCurrentProcess().Id;
        private static readonly string s_machineName = Environment.MachineName;

        public static void RenewProcessSessionId() => ProcessSessionId = Guid.NewGuid().ToString();

        /// <summary>
        /// Setting `IgnoresException` to false tells log4net that this layout writes the exception
        /// itself, so the exception text is not appended again as plain text.
        /// </summary>
        public JsonLayout() { IgnoresException = false; }

        public override void ActivateOptions() { }

        public override void Format(TextWriter writer, LoggingEvent e)
        {
            var logObject = new Dictionary<string, object>
            {
                ["date"] = $"{DateTime.UtcNow:o}",
                ["level"] = e.Level.DisplayName,
                ["machineName"] = s_machineName,
                ["sessionId"] = ProcessSessionId,
                ["processId"] = s_processId,
                ["message"] = e.RenderedMessage
            };

            // Check if Civil 3D is running and has an active document before accessing Filename
            var mdiActiveDocument = Autodesk.AutoCAD.ApplicationServices.Core.Application.DocumentManager?.MdiActiveDocument;
            // Each step is null-checked, so logging still works with no document manager, no open
            // document or an unsaved database. In those cases `dwgFile` is left out.
            if (mdiActiveDocument?.Database != null)
            {
                string fname = mdiActiveDocument.Database.Filename;
                if (fname != null)
                {
                    logObject["dwgFile"] = fname;
                }
            }

            if (e.ExceptionObject != null)
            {
                logObject.Add("exception", FormatException(e.ExceptionObject));
            }

            // JSON escapes newlines inside strings, so each event takes exactly one line.
            writer.Write(JsonConvert.SerializeObject(logObject) + Environment.NewLine);
        }
        /// <summary>
        /// Recurses through `InnerException` until it reaches null. For an `AggregateException` it
        /// also lists every inner exception. Because .NET reports the first of those as
        /// `InnerException`, that exception appears twice in the output.
        /// </summary>
        private static Dictionary<string, object> FormatException(Exception e)
        {
            if (e is AggregateException ae)
            {
                return new Dictionary<string, object>
                {
                    { "message", e.Message },
                    { "stackTrace", e.StackTrace },
                    { "innerException", e.InnerException != null ? FormatException(e.InnerException) : null },
                    { "innerExceptions", ae.InnerExceptions.Select(FormatException) },
                    { "type", e.GetType().Name }
                };
            }

            return new Dictionary<string, object>
            {
                { "message", e.Message },
                { "stackTrace", e.StackTrace },
                { "innerException", e.InnerException != null ? FormatException(e.InnerException) : null },
                { "type", e.GetType().Name }
            };
        }
    }
}
