/*
 * Offers static timing hooks keyed by group and mark, but every method body is empty, so each call
 * returns at once with no effect.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace PrivateCamera
{
    public class Profiler
    {
        private static Dictionary<string, DateTime> t;

        public static void Start(string group = "")
        {
        }

        public static void Stop(string mark = "", string group = "")
        {
        }

       

        public static void Measure(string mark = "", string group = "")
        {
        }

        public static void MeasureFromStart(string mark = "", string group = "")
        {
        }
    }
}
