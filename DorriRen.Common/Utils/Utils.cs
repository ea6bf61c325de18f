/*
 * Gives the executing assembly's name cut before its last dot, so A.B.C becomes A.B; a name with
 * no dot makes Substring(0, -1) throw.
 */
using System;
using System.Reflection;

namespace DorriRen.Common.Utils
{
    public static class Utils
    {
        public static string ExecutingAssemblyName => Assembly.GetExecutingAssembly().GetName().Name.Substring(0, Assembly.GetExecutingAssembly().GetName().Name.LastIndexOf("."));
    }
}
