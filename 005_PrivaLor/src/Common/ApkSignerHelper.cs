/*
 * Checks Android packages with bundled command-line tools, each run as a child process from the
 * application's tool folder. One method reads the package name from the APK manifest with aapt
 * under PowerShell and matches it against an expected id. The other runs apksigner through the
 * bundled JDK and compares the signer certificate's SHA-256 digest with a fixed value. Both read
 * the tool's standard output to the end before waiting for exit, and both turn any exception into
 * false.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace PrivaLor.Common
{
    public class ApkSignerHelper
    {
        /// <summary>
        /// Returns true when applicationId is null or empty, or when it appears in the package name
        /// aapt prints; any exception is logged through LogWrite and gives false.
        /// </summary>
        public static bool ExecuteCommandInDirectory(string apkPath, string applicationId)
        {

            string tempPath = "";
            string currentPath = apkPath;
            try
            {
                //用于判断apk文件路径是否为中文  false否 true是
                bool hasNonAscii = apkPath.Any(c => c > 127);
                // A path with any character above 127 is first copied to ApkTemp under the system
                // temp folder, keeping its file name, and aapt reads that copy; the finally block
                // deletes it again.
                if (hasNonAscii)
                {
                    //复制apk到临时文件夹
                    string tempDirectory = Path.Combine(Path.GetTempPath(), "ApkTemp");
                    Directory.CreateDirectory(tempDirectory);
                    tempPath = Path.Combine(tempDirectory, Path.GetFileName(apkPath));
                    File.Copy(apkPath, tempPath, true);
                    currentPath = tempPath;
                }

                string workingDirectory = AppDomain.CurrentDomain.BaseDirectory + "tool\\ApkSigner";
                // Doubles every straight or typographic single quote, because the path sits inside
                // a PowerShell single-quoted string, where a doubled quote stands for one literal
                // quote.
                string quotedPath = Regex.Replace(currentPath, "['\u2018\u2019\u201A\u201B]", "$0$0");
                // aapt dumps the manifest tree, Select-String captures the value of the "A:
                // package=" attribute, and the ForEach prints only the captured group, one line
                // per match.
                string command = $".\\aapt dump xmltree '{quotedPath}' AndroidManifest.xml | Select-String 'A: package=\\\"([^\\\"]+)\\\"' | % {{ $_.Matches.Groups[1].Value }}";

                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    FileName = "powershell.exe",
                    Arguments = $"-NoProfile -Command \"{command}\"",
                    WorkingDirectory = workingDirectory,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true
                };

                Process process = Process.Start(startInfo);
                string output = process.StandardOutput.ReadToEnd();
                string error = process.StandardError.ReadToEnd();
                process.WaitForExit();

                // This is a substring match, so an applicationId of "com.example" also matches a
                // package named "com.example.app".
                if (string.IsNullOrEmpty(applicationId) || output.Contains(applicationId))
                    return true;
                return false;

            }
            catch (Exception ex)
            {
                LogWrite.Add_log_unusual(ex.ToString());
                return false;
            }
            finally
            {
                // tempPath stays empty when no copy was made, and File.Exists is false for it, so
                // only a real copy is deleted; any error while deleting is ignored.
                if (tempPath != null && File.Exists(tempPath))
                {
                    try
                    {
                        File.Delete(tempPath);
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Returns true only when apksigner's output has a "SHA-256 digest:" line whose hex, with
        /// the colons removed, equals the fixed lowercase constant; no match, a different digest or
        /// any exception gives false.
        /// </summary>
        public static bool GetApkSignature(string apkPath)
        {
            try
            {
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                string javaPath = dir + "tool\\Jdk\\bin\\java.exe";
                string apksignerPath = dir + "tool\\ApkSigner\\lib\\apksigner.jar";


                ProcessStartInfo startInfo = new ProcessStartInfo
                {
                    FileName = javaPath,
                    Arguments = $"-jar \"{apksignerPath}\" verify --print-certs \"{apkPath}\"",
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = true
                };
                using (Process process = new Process())
                {
                    process.StartInfo = startInfo;
                    process.Start();
                    string output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();

                    // Only the first digest line in the output is taken.
                    var match = Regex.Match(output, @"SHA-256 digest:\s*([0-9A-Fa-f:]+)");
                    if (match.Success)
                    {
                        string signer = match.Groups[1].Value.Replace(":", "");
                        Console.WriteLine("SHA-256:" + signer);

                        // This is a plain ordinal comparison, so an uppercase digest would not
                        // match.
                        if (signer == "5b04f620cca29970c2daa7934d655a2f7c377ebcb9cafcc380efd0d6adc8099d")
                            return true;
                    }
                    return false;
                }
            }
            catch (Exception ex)
            {
                return false;
            }


        }

    }
}
