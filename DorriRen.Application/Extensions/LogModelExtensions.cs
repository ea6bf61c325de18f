/*
 * Maps each log through its own Copy method. Select is deferred, so every enumeration of the
 * result calls Copy again.
 */
using DorriRen.Domain.Entities;
using System.Collections.Generic;
using System.Linq;

namespace DorriRen.Application.Extensions
{
    public static class LogModelExtensions
    {
        public static IEnumerable<LogModel> Copy(this IEnumerable<LogModel> logs)
        {
            return logs.Select(l => l.Copy(l));
        }
    }
}
