/*
 * Checks the registry for an installed Visual C++ 14.x runtime and runs a batch file elevated
 * through cmd.exe. Both methods return false on any exception instead of throwing.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;

namespace RALNOVIA.M3App.Helpers
{
    internal class RegistryHelper
    {
        /// <summary>
        /// 判断当前计算机Microsoft Visual C++ 2015-2022 Redistributable 是否安装
        /// </summary>
        /// <returns></returns>
        public static bool IsExistsVC2015To2022()
        {
            // Checks the x64 key, then the x86 key, and stops at the first whose Version value
            // contains "v14". The interpolation turns a missing value into "", which fails the
            // check.
            try
            {
                string subDir = @"SOFTWARE\Microsoft\VisualStudio\14.0\VC\Runtimes\";

                foreach (string architecture in new string[] { "x64", "x86" })
                {
                    using (RegistryKey runtimeKey = Registry.LocalMachine.OpenSubKey(subDir + architecture))
                    {
                        if (runtimeKey != null)
                        {
                            string versionKeyValue = $"{runtimeKey.GetValue("Version")}";

                            if (versionKeyValue.Contains("v14")) return true;
                        }
                    }
                }
            }
            catch (Exception)
            {
                return false;
            }            

            return false;
        }

        /// <summary>
        /// 安装vc++ 2015-2022
        /// </summary>
        /// <param name="batFilePath"></param>
        /// <returns></returns>
        public static bool RunBatByCmdAsAdmin(string batFilePath)
        {
            try
            {
                // The "runas" verb requires UseShellExecute = true. If the user declines the UAC
                // prompt, Process.Start throws, and the method returns false.
                ProcessStartInfo processStartInfo = new ProcessStartInfo
                {
                    FileName = "cmd.exe",
                    // cmd /c 去掉最外层的一对引号，路径仍带引号，含空格或括号时不被拆开
                    Arguments = $"/c \"\"{batFilePath}\"\"",
                    Verb = "runas",
                    UseShellExecute = true,
                    CreateNoWindow = false
                };

                // Blocks until cmd exits. True means the process ran, not that the batch file
                // succeeded, because the exit code is not checked.
                Process.Start(processStartInfo).WaitForExit();

                return true;
            }
            catch (Exception)
            {
            }

            return false;
        }
    }
}
