/*
 * Finds the direct child processes of a running process. It asks WMI for every Win32_Process whose
 * parent ID equals the process's Id and opens a Process for each match. The list is filled while
 * the searcher and its results are still open, then returned.
 */
using DogaRec.Common;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;
using System.Web;

namespace DogaRec.Common {
    public static class ProcessExtensions {
        /// <summary>
        /// プロセスの子プロセスを取得する
        /// </summary>
        /// <param name="process">取得するプロセス</param>
        /// <returns>対象の子プロセス</returns>
        public static IEnumerable<Process> GetChildProcesses(this Process process) {
            var children = new List<Process>();
            using (var searcher = new ManagementObjectSearcher(string.Format("Select * From Win32_Process Where ParentProcessID={0}", process.Id)))
            using (var results = searcher.Get()) {
                foreach (ManagementObject mo in results) {
                    // Only direct children match; reaching grandchildren takes another call on
                    // each returned child.
                    children.Add(Process.GetProcessById(Convert.ToInt32(mo["ProcessID"])));
                }
            }
            return children;
        }
    }
}
